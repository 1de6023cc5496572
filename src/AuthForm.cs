/*
 * Shows a borderless, rounded sign-in dialog with two modes, login and registration, selected by
 * the register flag. SetMode changes the flag, Relayout stacks the visible fields from top to
 * bottom, and the paint handler underlines the active tab. Submit calls Storage.Register or
 * Storage.Login. A returned message is shown in err and the form shakes; otherwise Result is set
 * and DialogResult OK ends a ShowDialog call. ApplyScale sets every size and left edge in device
 * pixels and has to run before Relayout, which only sets the Top values of the fields.
 */
namespace CineBook;

using System.Drawing.Drawing2D;

internal class AuthForm : Form
{
    /// <summary>
    /// Stays null until Submit succeeds, and is assigned just before DialogResult is set to OK.
    /// </summary>
    public User? Result { get; private set; }
    private readonly AnimatedPanel left = new() { Dock = DockStyle.Left, Width = 400 };
    private readonly BufPanel right = new() { Dock = DockStyle.Fill, BackColor = Theme.Panel };
    private readonly Label title, sub, tabLogin, tabReg, err, foot, closeBtn;
    private readonly RoundedInput inLogin = new() { Width = 400, Placeholder = "Логин" };
    private readonly RoundedInput inEmail = new() { Width = 400, Placeholder = "Email" };
    private readonly RoundedInput inPass = new() { Width = 400, Placeholder = "Пароль", Password = true };
    private readonly RoundedInput inPass2 = new() { Width = 400, Placeholder = "Повторите пароль", Password = true };
    private readonly StrengthBar bar = new() { Width = 400 };
    private readonly RoundedButton btn = new() { Width = 400, Height = 52, Font = Theme.F(12, FontStyle.Bold) };
    /// <summary>
    /// True means registration mode; it is read by Relayout, Submit and the tab underline, and
    /// changed only through SetMode.
    /// </summary>
    private bool register;
    private bool shaking;
    /// <summary>
    /// Screen coordinates recorded on a left-button press, which Location is computed from while
    /// dragging.
    /// </summary>
    private Point dragStart, formStart;

    public AuthForm()
    {
        Text = "CineBook";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        // Autoscaling is off because every size goes through S() and Theme.Dpi. Letting WinForms
        // scale as well would scale everything twice.
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Theme.Panel;
        KeyPreview = true;
        DoubleBuffered = true;

        title = Theme.Lbl("", 24, Theme.Text, FontStyle.Bold, Rectangle.Empty);
        sub = Theme.Lbl("", 10.5f, Theme.Muted);
        tabLogin = Theme.Lbl("Вход", 12, Theme.Text, FontStyle.Bold, Rectangle.Empty, ContentAlignment.MiddleLeft);
        tabReg = Theme.Lbl("Регистрация", 12, Theme.Muted, FontStyle.Bold, Rectangle.Empty, ContentAlignment.MiddleLeft);
        tabLogin.Cursor = tabReg.Cursor = Cursors.Hand;
        tabLogin.Click += (_, _) => SetMode(false);
        tabReg.Click += (_, _) => SetMode(true);
        err = Theme.Lbl("", 9.5f, Theme.Accent, FontStyle.Regular, Rectangle.Empty, ContentAlignment.MiddleLeft);
        foot = Theme.Lbl("Пароли хранятся только в виде защищённых хэшей на вашем компьютере", 8.5f, Theme.Muted);
        closeBtn = Theme.Lbl("×", 20, Theme.Muted, FontStyle.Regular, Rectangle.Empty, ContentAlignment.MiddleCenter);
        closeBtn.Cursor = Cursors.Hand;
        closeBtn.Click += (_, _) => DialogResult = DialogResult.Cancel;
        closeBtn.MouseEnter += (_, _) => closeBtn.ForeColor = Theme.Accent;
        closeBtn.MouseLeave += (_, _) => closeBtn.ForeColor = Theme.Muted;

        // The strength score is recomputed on every edit of the first password field, even in
        // login mode where the bar is hidden.
        inPass.Box.TextChanged += (_, _) => bar.Score = Storage.PasswordScore(inPass.Value);
        btn.Click += (_, _) => Submit();

        right.Controls.AddRange([title, sub, tabLogin, tabReg, inLogin, inEmail, inPass, bar, inPass2, err, btn, foot, closeBtn]);
        right.Paint += (_, e) =>
        {
            // линия под вкладками и градиентная полоса под активной
            var a = register ? tabReg : tabLogin;
            using var p = new Pen(Theme.Border, 1.5f);
            // The line runs from S(60) to S(460), matching the 400-unit input column that starts
            // at x = S(60).
            e.Graphics.DrawLine(p, S(60), a.Bottom + S(4), S(460), a.Bottom + S(4));
            using var g = new LinearGradientBrush(new Rectangle(a.Left, a.Bottom + S(2), a.Width, S(4)), Theme.Accent, Theme.Accent2, 0f);
            e.Graphics.FillRectangle(g, a.Left, a.Bottom + S(2), a.Width, S(4));
        };

        Controls.Add(right);
        Controls.Add(left);

        // Only the two panels and the three static labels start a drag, so the inputs, the button
        // and the tabs keep their own mouse handling.
        foreach (Control c in (Control[])[left, right, title, sub, foot])
        {
            // Cursor.Position is used instead of e.Location because e.Location is relative to a
            // control that moves along with the form.
            c.MouseDown += (_, e) => { if (e.Button == MouseButtons.Left) { dragStart = Cursor.Position; formStart = Location; } };
            c.MouseMove += (_, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                var p = Cursor.Position;
                // For example, a press at (500, 300) with the form at (100, 100), followed by the
                // cursor moving to (520, 310), puts the form at (120, 110).
                Location = new Point(formStart.X + p.X - dragStart.X, formStart.Y + p.Y - dragStart.Y);
            };
        }

        KeyDown += (_, e) =>
        {
            // KeyPreview lets the form see Enter before the focused input, and SuppressKeyPress
            // keeps the key from reaching that control.
            if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; Submit(); }
            else if (e.KeyCode == Keys.Escape) DialogResult = DialogResult.Cancel;
        };

        // Scaling and layout run again on Load because the handle now exists. The rounded Region is only
        // built once the handle exists.
        Load += (_, _) => { ApplyScale(); Relayout(); inLogin.Box.Select(); };
        // These first calls size the form before it is shown; the Region is skipped here because
        // no handle exists yet.
        ApplyScale();
        Relayout();
    }

    // масштабирование под DPI: всё задаётся в «железных» пикселях
    private int S(int v) => (int)Math.Round(v * (Theme.Dpi / 96.0));

    private void ApplyScale()
    {
        ClientSize = new Size(S(920), S(600));
        left.Width = S(400);
        int x = S(60), w = S(400);
        title.SetBounds(x, S(36), S(430), S(48));
        sub.SetBounds(x, S(86), S(430), S(26));
        tabLogin.SetBounds(x, S(122), S(80), S(32));
        tabReg.SetBounds(S(150), S(122), S(150), S(32));
        closeBtn.SetBounds(S(468), S(10), S(40), S(38));
        foot.SetBounds(x, S(600) - S(54), w, S(40));
        // err gets only its left edge, width and height here; its Top depends on the mode and is
        // set by Relayout.
        err.SetBounds(x, 0, w, S(26));
        foreach (var c in (Control[])[inLogin, inEmail, inPass, inPass2])
        {
            c.Left = x;
            c.Size = new Size(w, S(46));
        }
        bar.Left = x;
        bar.Size = new Size(w, S(6));
        btn.Left = x;
        btn.Size = new Size(w, S(52));
        if (IsHandleCreated)
        {
            // Each call builds a new Region, so the old one is disposed before it is replaced.
            Region?.Dispose();
            using var outline = Theme.Round(new RectangleF(0, 0, Width, Height), S(22));
            Region = new Region(outline);
        }
        right.Invalidate();
        left.Invalidate();
    }

    private void SetMode(bool reg)
    {
        register = reg;
        Relayout();
    }

    private void Relayout()
    {
        title.Text = register ? "Создать аккаунт" : "С возвращением!";
        sub.Text = register ? "Зарегистрируйтесь, чтобы покупать билеты" : "Войдите, чтобы выбрать фильм и места";
        btn.Text = register ? "Зарегистрироваться" : "Войти";
        tabLogin.ForeColor = register ? Theme.Muted : Theme.Text;
        tabReg.ForeColor = register ? Theme.Text : Theme.Muted;
        // At 96 DPI, login mode places the login field at 184, the password at 246, err at 308 and
        // the button at 338. Registration places login at 184, email at 246, password at 308, bar
        // at 362, repeat password at 382, err at 444 and the button at 474, ending at 526, just
        // above the footer at 546.
        int y = S(184);
        inLogin.Top = y; y += S(62);
        inEmail.Visible = register; if (register) { inEmail.Top = y; y += S(62); }
        inPass.Top = y; y += S(54);
        bar.Visible = register;
        inPass2.Visible = register;
        if (register) { bar.Top = y; y += S(20); inPass2.Top = y; y += S(62); }
        else y += S(8);
        err.Top = y; y += S(30);
        btn.Top = y;
        // Switching tabs clears any error left over from the other mode.
        err.Text = "";
        right.Invalidate();
    }

    private void Submit()
    {
        // Both Storage calls return null on success, with the user in u; any non-null string is
        // treated as an error to display.
        string? msg = register
            ? Storage.Register(inLogin.Value, inEmail.Value, inPass.Value, inPass2.Value, out var u)
            : Storage.Login(inLogin.Value, inPass.Value, out u);
        if (msg != null)
        {
            err.Text = msg;
            Shake();
            return;
        }
        Result = u;
        DialogResult = DialogResult.OK;
    }

    private void Shake()
    {
        // Nine ticks alternate the form 8 px left and right every 25 ms. On the tenth tick it goes
        // back to x0 and the timer disposes itself, so it shakes for about a quarter second. A
        // shake that comes during one is dropped, so x0 is always the resting place.
        if (shaking) return;
        shaking = true;
        // The resting position is captured once, so every tick offsets from it rather than from
        // where the previous tick left the form.
        int x0 = Left, n = 0;
        var t = new System.Windows.Forms.Timer { Interval = 25 };
        t.Tick += (_, _) =>
        {
            if (++n >= 10) { Left = x0; shaking = false; t.Stop(); t.Dispose(); return; }
            // Odd ticks move right and even ticks move left, so ticks 1 through 9 go +8, -8, and
            // so on, ending at +8 before tick 10 restores x0.
            Left = x0 + (n % 2 == 0 ? -8 : 8);
        };
        t.Start();
    }
}
