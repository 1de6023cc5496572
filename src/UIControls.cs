/*
 * Custom-drawn WinForms controls for a dark themed UI: double-buffered containers, a rounded
 * gradient button, a rounded text input, a text box that shows a hint and a four-segment strength
 * bar. Each painted control sets the user-paint and double-buffer styles. Each calls Invalidate
 * whenever a state field that its OnPaint reads changes. RoundedInput hosts a borderless
 * HintTextBox and paints the rounded frame around it, using the inner box's focus to choose the
 * border pen. Colours, fonts and path helpers come from Theme.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CineBook;

// Double-buffered containers (no flicker during scroll/fade).
internal class BufPanel : Panel { public BufPanel() { DoubleBuffered = true; ResizeRedraw = true; } }
internal class BufFlow : FlowLayoutPanel { public BufFlow() { DoubleBuffered = true; } }

// Gradient button with rounded corners and hover/press.
internal class RoundedButton : Control
{
    /// <summary>
    /// Only the mouse handlers set these, and only OnPaint reads them.
    /// </summary>
    private bool hover, down;
    public bool Outline { get => outline; set { outline = value; Invalidate(); } }
    private bool outline;
    public Color C1 { get; set; } = Theme.Accent;
    public Color C2 { get; set; } = Theme.Accent2;

    public RoundedButton()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
            | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Cursor = Cursors.Hand;
        Size = new Size(160, 46);
        Font = Theme.F(11, FontStyle.Bold);
        BackColor = Color.Transparent;
    }
    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    /// <summary>
    /// Leaving also clears down, so a press dragged off the button doesn't keep the dark shade
    /// after release elsewhere.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) { hover = false; down = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) { down = true; Invalidate(); base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { down = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
    protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        // The 1px inset and 3px shrink keep the 1.5px outline stroke inside the client area, so it
        // isn't clipped at the right and bottom edges.
        var rect = new RectangleF(1, 1, Width - 3, Height - 3);
        using var path = Theme.Round(rect, 12);
        if (!Enabled)
        {
            using var b = new SolidBrush(Color.FromArgb(46, 46, 66));
            g.FillPath(b, path);
        }
        else if (outline)
        {
            using var b = new SolidBrush(hover ? Color.FromArgb(44, 44, 70) : Theme.Card);
            g.FillPath(b, path);
            using var pen = new Pen(hover ? Theme.Accent2 : Theme.Border, 1.5f);
            g.DrawPath(pen, path);
        }
        else
        {
            using var b = new LinearGradientBrush(rect, C1, C2, 0f);
            g.FillPath(b, path);
            // The overlays stack on the gradient: hover adds a faint white wash, and a press while
            // hovering adds a dark wash on top of it.
            if (hover) { using var w = new SolidBrush(Color.FromArgb(30, 255, 255, 255)); g.FillPath(w, path); }
            if (down) { using var w = new SolidBrush(Color.FromArgb(50, 0, 0, 0)); g.FillPath(w, path); }
        }
        // Disabled takes precedence; the outline style switches between Text on hover and Muted,
        // and the filled style always uses white.
        var textColor = !Enabled ? Theme.Muted : outline ? (hover ? Theme.Text : Theme.Muted) : Color.White;
        Theme.Draw(g, Text, Font, textColor, new RectangleF(0, 0, Width, Height), StringAlignment.Center, StringAlignment.Center);
    }
}

// Rounded text box (text box itself with no border).
internal class RoundedInput : Control
{
    private bool focused;
    public string Placeholder { get => Box.PlaceholderText; set => Box.PlaceholderText = value; }
    public bool Password { set => Box.UseSystemPasswordChar = value; }
    public string Value => Box.Text;
    /// <summary>
    /// The inner box's back colour matches the Card fill painted in OnPaint, so only the rounded
    /// frame is visible.
    /// </summary>
    public readonly HintTextBox Box = new HintTextBox();

    public RoundedInput()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
            | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Size = new Size(400, 46);
        Box.BorderStyle = BorderStyle.None;
        Box.BackColor = Theme.Card;
        Box.ForeColor = Theme.Text;
        Box.Font = Theme.F(11);
        // Focus is tracked on the inner box because it receives keyboard focus, not this control;
        // OnPaint uses the flag to pick the thicker accent border.
        Box.GotFocus += (_, _) => { focused = true; Invalidate(); };
        Box.LostFocus += (_, _) => { focused = false; Invalidate(); };
        Controls.Add(Box);
    }
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Centres the box vertically with 16px margins on each side; Math.Max keeps its width at
        // least 10 when the control is narrower than 42px.
        Box.SetBounds(16, (Height - Box.Height) / 2, Math.Max(10, Width - 32), Box.Height);
    }
    protected override void OnMouseDown(MouseEventArgs e) { Box.Focus(); base.OnMouseDown(e); }
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        using var path = Theme.Round(new RectangleF(1, 1, Width - 3, Height - 3), 12);
        using var b = new SolidBrush(Theme.Card);
        g.FillPath(b, path);
        using var pen = new Pen(focused ? Theme.Accent2 : Theme.Border, focused ? 2f : 1.2f);
        g.DrawPath(pen, path);
    }
}

// Text box that draws a grey hint while it is empty (TextBox.PlaceholderText is missing on net48 and Mono).
internal class HintTextBox : TextBox
{
    private string hint = "";
    /// <summary>
    /// Null becomes empty, so the Length check in WndProc never meets null.
    /// </summary>
    public string PlaceholderText { get => hint; set { hint = value ?? ""; Invalidate(); } }
    /// <summary>
    /// Repaints on every edit, so the hint disappears at the first character and comes back when
    /// the box is emptied.
    /// </summary>
    protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);
        // WM_PAINT: the hint goes on top of what the box has just painted.
        if (m.Msg != 0x000F || Text.Length > 0 || hint.Length == 0) return;
        using var g = CreateGraphics();
        TextRenderer.DrawText(g, hint, Font, ClientRectangle, Theme.Muted, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
}

// Password strength bar (0..4).
internal class StrengthBar : Control
{
    private int score;
    /// <summary>
    /// The value is the number of filled segments; 0 leaves all four in the Border colour.
    /// </summary>
    public int Score { get => score; set { score = value; Invalidate(); } }
    public StrengthBar()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
            | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Size = new Size(400, 6);
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        Color[] c = { Theme.Accent, Color.FromArgb(255, 140, 60), Theme.Gold, Color.FromArgb(70, 210, 150) };
        // Four segments share the width left after three 3px gaps (9px); at Width 400 each segment
        // is 97.75px wide and segment i starts at i * 100.75.
        float w = (Width - 9f) / 4f;
        for (int i = 0; i < 4; i++)
        {
            using var path = Theme.Round(new RectangleF(i * (w + 3), 0, w, Height), 3);
            // Every filled segment takes the colour for the current score, not for its own index:
            // Score 3 fills segments 0 to 2 with c[2] (Gold) and leaves segment 3 as Border.
            using var b = new SolidBrush(i < score ? c[Math.Max(0, score - 1)] : Theme.Border);
            g.FillPath(b, path);
        }
    }
}
