namespace CineBook;

/// <summary>
/// Главное окно: боковое меню и страница выбранного раздела. Афиша и панель администратора
/// строятся один раз, «Мои билеты» и «Кабинет» — заново при каждом показе.
/// </summary>
internal class MainForm : Form
{
    private readonly User user;
    private readonly BufPanel side = new() { Dock = DockStyle.Left, Width = 240, BackColor = Theme.Panel };
    private readonly Panel content = new() { Dock = DockStyle.Fill, BackColor = Theme.Bg };
    private readonly List<NavItem> nav = new();
    private readonly BufFlow catalog = new() { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Theme.Bg, Padding = new Padding(24, 0, 24, 24) };
    private readonly Label catalogCount;
    private readonly Panel catalogPage;
    private readonly ContextMenuStrip cardMenu = new() { Font = Theme.F(10) };
    private AdminPage? admin;
    private Control? page;
    private int current;

    public MainForm(User u)
    {
        user = u;
        Text = "CineBook";
        ClientSize = new Size(1280, 800);
        MinimumSize = new Size(1000, 640);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Theme.Bg;
        DoubleBuffered = true;

        side.Controls.Add(Theme.Lbl("CineBook", 20, Theme.Text, FontStyle.Bold, new Rectangle(24, 24, 200, 40)));
        side.Controls.Add(Theme.Lbl(u.Login, 10, Theme.Muted, bounds: new Rectangle(26, 66, 200, 22)));
        string[] names = ["Афиша", "Мои билеты", "Кабинет", "Администратор"];
        // Раздел администратора виден только администраторам.
        for (int i = 0; i < (u.IsAdmin ? 4 : 3); i++)
        {
            int kind = i;
            var item = new NavItem { Kind = i, Text = names[i], Bounds = new Rectangle(16, 112 + i * 56, 208, 48) };
            item.Click += (_, _) => ShowPage(kind);
            nav.Add(item);
            side.Controls.Add(item);
        }

        catalogCount = Sub("");
        catalogPage = Page("Афиша", catalogCount, catalog);
        BuildCardMenu();
        FillCatalog();

        Controls.Add(content);
        Controls.Add(side);
        ShowPage(0);
        var wheel = new WheelFilter(this);
        Application.AddMessageFilter(wheel);
        FormClosed += (_, _) => Application.RemoveMessageFilter(wheel);
        // Скрытые сейчас афиша и панель администратора не входят в Controls окна.
        Disposed += (_, _) => { catalogPage.Dispose(); admin?.Dispose(); };
    }

    /// <summary>0 афиша, 1 мои билеты, 2 кабинет, 3 администратор.</summary>
    private void ShowPage(int k)
    {
        current = k;
        foreach (var n in nav) n.Active = n.Kind == k;
        Control next;
        switch (k)
        {
            case 0: next = catalogPage; break;
            case 1: next = TicketsPage(); break;
            case 2: next = CabinetPage(); break;
            default:
                admin ??= new AdminPage(user, FillCatalog) { Dock = DockStyle.Fill };
                // Продажи и пользователи могли измениться, пока страница была скрыта.
                admin.Reload();
                next = admin;
                break;
        }
        if (next == page) return;
        if (page != null)
        {
            content.Controls.Remove(page);
            // Кэшируются только афиша и панель администратора.
            if (page != catalogPage && page != admin) page.Dispose();
        }
        content.Controls.Add(next);
        page = next;
    }

    // Mono отдаёт колесо мыши элементу с фокусом, поэтому прокручивается страница под курсором.
    private class WheelFilter(MainForm form) : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != 0x020A || Control.FromHandle(m.HWnd)?.FindForm() != form) return false;
            ScrollableControl? target = null;
            for (Control? c = form; c != null; c = c.GetChildAtPoint(c.PointToClient(Cursor.Position)))
                if (c is ScrollableControl { AutoScroll: true } s) target = s;
            if (target == null) return false;
            int delta = (short)((long)m.WParam >> 16);
            target.AutoScrollPosition = new Point(-target.AutoScrollPosition.X, -target.AutoScrollPosition.Y - delta);
            return true;
        }
    }

    // Страница раздела: заголовок, подпись и содержимое под ними.
    private static Panel Page(string title, Control subtitle, Control body)
    {
        var p = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var head = new Panel { Dock = DockStyle.Top, Height = 100, BackColor = Theme.Bg };
        head.Controls.Add(Theme.Lbl(title, 22, Theme.Text, FontStyle.Bold, new Rectangle(32, 18, 520, 44)));
        head.Controls.Add(subtitle);
        body.Dock = DockStyle.Fill;
        p.Controls.Add(body);
        p.Controls.Add(head);
        return p;
    }

    private static Label Sub(string text) => Theme.Lbl(text, 10.5f, Theme.Muted, bounds: new Rectangle(34, 62, 700, 26));

    /* ---------- Афиша ---------- */
    private void FillCatalog()
    {
        catalog.SuspendLayout();
        foreach (var c in catalog.Controls.Cast<Control>().ToList()) c.Dispose();
        foreach (Movie m in Movie.All)
        {
            var card = new MovieCard(m) { Margin = new Padding(8), ContextMenuStrip = cardMenu };
            // Правая кнопка открывает меню карточки, а не выбор мест.
            card.Click += (_, e) => { if (e is not MouseEventArgs { Button: not MouseButtons.Left }) OpenSeats(m); };
            card.TrailerRequested += () => { using var t = new TrailerForm(m); t.ShowDialog(this); };
            catalog.Controls.Add(card);
        }
        catalog.ResumeLayout();
        catalogCount.Text = $"Фильмов в прокате: {Movie.All.Count}. Правая кнопка на карточке — избранное и отзывы.";
    }

    private void BuildCardMenu()
    {
        var fav = new ToolStripMenuItem("В избранное");
        var later = new ToolStripMenuItem("Смотреть позже");
        var reviews = new ToolStripMenuItem("Отзывы…");
        Movie? Film() => (cardMenu.SourceControl as MovieCard)?.Item;
        cardMenu.Opening += (_, e) =>
        {
            if (Film() is not Movie m) { e.Cancel = true; return; }
            fav.Checked = user.Favorites.Contains(m.Title);
            later.Checked = user.WatchLater.Contains(m.Title);
        };
        fav.Click += (_, _) => { if (Film() is Movie m) Storage.ToggleFavorite(user, m.Title); };
        later.Click += (_, _) => { if (Film() is Movie m) Storage.ToggleWatchLater(user, m.Title); };
        reviews.Click += (_, _) => { if (Film() is Movie m) { using var f = new ReviewForm(user, m); f.ShowDialog(this); } };
        cardMenu.Items.AddRange(new ToolStripItem[] { fav, later, new ToolStripSeparator(), reviews });
    }

    private void OpenSeats(Movie m)
    {
        using var f = new SeatForm(user, m);
        // После покупки открытый раздел (кабинет) строится заново; из обработчика его кнопки —
        // уже после выхода из него.
        if (f.ShowDialog(this) == DialogResult.OK && current != 0) BeginInvoke(new Action(() => ShowPage(current)));
    }

    /* ---------- Мои билеты ---------- */
    private Control TicketsPage()
    {
        var flow = new BufFlow { AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Theme.Bg, Padding = new Padding(24, 0, 24, 24) };
        var list = Storage.TicketsOf(user.Login).OrderByDescending(t => t.Purchased).ToList();
        if (list.Count == 0)
            flow.Controls.Add(Theme.Lbl("Билетов пока нет. Выберите фильм в афише.", 11, Theme.Muted, bounds: new Rectangle(0, 0, 600, 30)));
        foreach (Ticket t in list)
        {
            var row = new Panel { Size = new Size(820, 172), BackColor = Theme.Bg };
            row.Controls.Add(new TicketCard(t));
            if (t.Status == "Возвращён")
                row.Controls.Add(Theme.Lbl(t.Status, 11, Theme.Muted, FontStyle.Bold, new Rectangle(644, 58, 170, 44), ContentAlignment.MiddleLeft));
            else
            {
                var ret = new RoundedButton { Text = "Вернуть", Outline = true, Bounds = new Rectangle(644, 58, 150, 44) };
                ret.Click += (_, _) => ReturnTicket(t);
                row.Controls.Add(ret);
            }
            flow.Controls.Add(row);
        }
        return Page("Мои билеты", Sub("Вернуть билет можно до дня сеанса"), flow);
    }

    private void ReturnTicket(Ticket t)
    {
        if (MessageBox.Show(this, $"Вернуть билет {t.Code} на «{t.Movie}»?", "CineBook", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try { Storage.ReturnTicket(t.Code, user.Login); }
        catch (InvalidOperationException ex)
        {
            MessageBox.Show(this, ex.Message, "Возврат", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        BeginInvoke(new Action(() => ShowPage(1)));
    }

    /* ---------- Кабинет ---------- */
    private Control CabinetPage()
    {
        var info = Passport.Build(user);
        var scroll = new BufPanel { AutoScroll = true, BackColor = Theme.Bg };
        // Под рекомендацию место отводится, только если она есть.
        int recY = 388, listY = info.Recommended != null ? recY + 226 : recY;
        int lines = Math.Max(1, Math.Max(user.Favorites.Count, user.WatchLater.Count));
        var pass = new BufPanel { Bounds = new Rectangle(32, 0, 960, listY + 40 + lines * 22), BackColor = Theme.Bg };
        pass.Paint += (_, e) => PaintPassport(e.Graphics, info, recY, listY);
        if (info.Recommended is Movie rec)
        {
            var go = new RoundedButton { Text = "Выбрать места", Bounds = new Rectangle(146, recY + 132, 200, 42) };
            go.Click += (_, _) => OpenSeats(rec);
            pass.Controls.Add(go);
        }
        scroll.Controls.Add(pass);

        // Смена пароля.
        int y = pass.Bottom + 16;
        scroll.Controls.Add(Theme.Lbl("Смена пароля", 13, Theme.Text, FontStyle.Bold, new Rectangle(32, y, 400, 28)));
        RoundedInput[] boxes =
        [
            new() { Placeholder = "Текущий пароль", Password = true },
            new() { Placeholder = "Новый пароль", Password = true },
            new() { Placeholder = "Повторите новый пароль", Password = true },
        ];
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].Bounds = new Rectangle(32, y + 36 + i * 56, 400, 46);
            scroll.Controls.Add(boxes[i]);
        }
        var msg = Theme.Lbl("", 9.5f, Theme.Accent, FontStyle.Regular, new Rectangle(32, y + 204, 400, 26), ContentAlignment.MiddleLeft);
        var change = new RoundedButton { Text = "Сменить пароль", Bounds = new Rectangle(32, y + 234, 220, 46) };
        change.Click += (_, _) =>
        {
            string? err = Storage.ChangePassword(user, boxes[0].Value, boxes[1].Value, boxes[2].Value);
            msg.ForeColor = err == null ? Color.FromArgb(70, 210, 150) : Theme.Accent;
            msg.Text = err ?? "Пароль изменён";
            if (err == null) foreach (var b in boxes) b.Box.Clear();
        };
        scroll.Controls.Add(msg);
        scroll.Controls.Add(change);
        scroll.Controls.Add(new Panel { Bounds = new Rectangle(32, y + 280, 10, 32), BackColor = Theme.Bg });
        return Page("Кабинет", Sub($"{user.Login} · {user.Email}"), scroll);
    }

    private void PaintPassport(Graphics g, PassportInfo p, int recY, int listY)
    {
        Theme.Smooth(g);
        using var h = Theme.F(13, FontStyle.Bold);
        using var small = Theme.F(9.5f);
        using var bold = Theme.F(10, FontStyle.Bold);
        using var tiny = Theme.F(8.5f);
        Color levelColor = Passport.Levels[p.LevelIndex].Color;

        // Уровень, очки и полоса до следующего уровня.
        var card = new RectangleF(0, 0, 470, 150);
        using (var path = Theme.Round(card, 18))
        using (var b = new System.Drawing.Drawing2D.LinearGradientBrush(card, Theme.Card, Color.FromArgb(44, 36, 82), 45f))
            g.FillPath(b, path);
        Theme.Draw(g, "Паспорт зрителя", small, Theme.Muted, new RectangleF(22, 16, 300, 20));
        using (var big = Theme.F(22, FontStyle.Bold)) Theme.Draw(g, p.LevelName, big, levelColor, new RectangleF(22, 38, 280, 40));
        using (var pts = Theme.F(15, FontStyle.Bold))
            Theme.Draw(g, $"{p.Points} очков", pts, Theme.Gold, new RectangleF(260, 40, 190, 36), StringAlignment.Far, StringAlignment.Center);
        // LevelTo −1 — верхний уровень, полоса заполнена целиком.
        float part = p.LevelTo < 0 ? 1f : (float)(p.Points - p.LevelFrom) / (p.LevelTo - p.LevelFrom);
        var track = new RectangleF(22, 92, 426, 10);
        using (var path = Theme.Round(track, 5))
        using (var b = new SolidBrush(Theme.Border)) g.FillPath(b, path);
        using (var path = Theme.Round(new RectangleF(track.X, track.Y, Math.Max(10, track.Width * part), track.Height), 5))
        using (var b = new SolidBrush(levelColor)) g.FillPath(b, path);
        Theme.Draw(g, p.LevelTo < 0 ? "Высший уровень" : $"До уровня «{Passport.Levels[p.LevelIndex + 1].Name}»: {p.LevelTo - p.Points} очков ({p.LevelFrom}–{p.LevelTo})",
            small, Theme.Muted, new RectangleF(22, 112, 426, 22));

        // Сеансы, часы и любимый жанр.
        var stats = new[]
        {
            (p.Sessions.ToString(), "Сеансов"),
            (p.Hours.ToString("0.0"), "Часов в кино"),
            (p.TopGenre.Length > 0 ? $"{p.TopGenre} ({p.TopGenreCount})" : "—", "Любимый жанр"),
        };
        for (int i = 0; i < stats.Length; i++)
        {
            var r = new RectangleF(486 + i * 162, 0, 150, 150);
            using (var path = Theme.Round(r, 18))
            using (var b = new SolidBrush(Theme.Card)) g.FillPath(b, path);
            using (var f = Theme.F(i == 2 ? 11 : 22, FontStyle.Bold))
                Theme.Draw(g, stats[i].Item1, f, Theme.Text, new RectangleF(r.X + 14, r.Y + 30, r.Width - 28, 60), StringAlignment.Near, StringAlignment.Center, i == 2);
            Theme.Draw(g, stats[i].Item2, small, Theme.Muted, new RectangleF(r.X + 14, r.Y + 104, r.Width - 28, 22));
        }

        // Бейджи: полученные — своим цветом, остальные серые.
        Theme.Draw(g, "Бейджи", h, Theme.Text, new RectangleF(0, 172, 300, 28));
        for (int i = 0; i < p.Badges.Count; i++)
        {
            Badge b = p.Badges[i];
            var r = new RectangleF(i % 5 * 195, 206 + i / 5 * 84, 180, 74);
            using (var path = Theme.Round(r, 14))
            using (var br = new SolidBrush(Theme.Card)) g.FillPath(br, path);
            Color c = b.Earned ? b.Color : Theme.Border;
            using (var br = new SolidBrush(Color.FromArgb(b.Earned ? 60 : 30, c))) g.FillEllipse(br, r.X + 10, r.Y + 19, 36, 36);
            Theme.Star(g, r.X + 28, r.Y + 38, 11, c);
            Theme.Draw(g, b.Title, bold, b.Earned ? b.Color : Theme.Muted, new RectangleF(r.X + 54, r.Y + 10, r.Width - 60, 22));
            Theme.Draw(g, b.Desc, tiny, b.Earned ? Theme.Text : Theme.Muted, new RectangleF(r.X + 54, r.Y + 32, r.Width - 60, 38), wrap: true);
        }

        if (p.Recommended is Movie m)
        {
            Theme.Draw(g, "Рекомендация", h, Theme.Text, new RectangleF(0, recY, 300, 28));
            Posters.Draw(g, m, new RectangleF(0, recY + 36, 130, 170), 12);
            using (var t = Theme.F(14, FontStyle.Bold)) Theme.Draw(g, m.Title, t, Theme.Text, new RectangleF(146, recY + 40, 800, 28));
            Theme.Draw(g, $"{m.Genre} · {m.Minutes} мин · рейтинг {m.Rating:0.0}", small, Theme.Gold, new RectangleF(146, recY + 72, 800, 22));
            Theme.Draw(g, p.RecommendedWhy, small, Theme.Muted, new RectangleF(146, recY + 96, 800, 22));
        }

        // Избранное и «смотреть позже» — два столбца названий.
        Theme.Draw(g, "Избранное", h, Theme.Text, new RectangleF(0, listY, 460, 28));
        Theme.Draw(g, "Смотреть позже", h, Theme.Text, new RectangleF(486, listY, 460, 28));
        var lists = new[] { user.Favorites, user.WatchLater };
        for (int col = 0; col < 2; col++)
        {
            var titles = lists[col].Count > 0 ? lists[col] : ["Пусто — отметьте фильм правой кнопкой в афише"];
            for (int i = 0; i < titles.Count; i++)
                Theme.Draw(g, titles[i], small, lists[col].Count > 0 ? Theme.Text : Theme.Muted, new RectangleF(col * 486, listY + 36 + i * 22, 460, 22));
        }
    }
}
