/*
 * Builds the administrator screen: a header with four tab buttons sits above a content panel that
 * is emptied and rebuilt whenever a tab is chosen. The statistics tab paints figures straight from
 * Storage on every repaint. The other three tabs each fill the panel with a read-only grid plus a
 * bottom button bar, and each grid row keeps its Movie, User or Ticket in Tag so the bar's actions
 * work on the selected object and then refill the grid. Movie changes also call the owner's
 * moviesChanged callback, and CSV export and import go through file dialogs.
 */
namespace CineBook;

internal class AdminPage : BufPanel
{
    private readonly RoundedButton[] tabs = new RoundedButton[4];
    private readonly Panel content = new() { Dock = DockStyle.Fill, BackColor = Theme.Bg, Padding = new Padding(32, 4, 32, 24) };
    private readonly User me;
    private readonly Action moviesChanged;
    /// <summary>
    /// Index of the tab now shown, kept so Reload can rebuild that same tab.
    /// </summary>
    private int cur;

    public AdminPage(User me, Action moviesChanged)
    {
        this.me = me;
        this.moviesChanged = moviesChanged;
        BackColor = Theme.Bg;
        var head = new Panel { Dock = DockStyle.Top, Height = 150, BackColor = Theme.Bg };
        head.Controls.Add(Theme.Lbl("Панель администратора", 22, Theme.Text, FontStyle.Bold, new Rectangle(32, 18, 520, 44)));
        head.Controls.Add(Theme.Lbl("Управление фильмами, пользователями и продажами", 10.5f, Theme.Muted, FontStyle.Regular, new Rectangle(34, 62, 560, 26)));
        string[] labels = ["Статистика", "Фильмы", "Пользователи", "Продажи"];
        for (int i = 0; i < tabs.Length; i++)
        {
            // A per-iteration copy for the click handler; capturing i itself would leave every tab
            // seeing its final value 4, which ShowTab sends to the sales tab.
            int idx = i;
            var tab = new RoundedButton { Text = labels[i], Font = Theme.F(10, FontStyle.Bold), Bounds = new Rectangle(32 + i * 152, 96, 144, 40), Outline = true };
            tab.Click += (_, _) => ShowTab(idx);
            tabs[i] = tab;
            head.Controls.Add(tab);
        }
        // The Fill panel is added before the Top header so the header takes its strip first and
        // the content gets the remaining space.
        Controls.Add(content);
        Controls.Add(head);
        ShowTab(0);
    }

    /// <summary>
    /// Rebuilds the current tab so it shows fresh Storage data.
    /// </summary>
    public void Reload() => ShowTab(cur);

    private void ShowTab(int i)
    {
        cur = i;
        // The selected tab is drawn solid and the others outlined.
        for (int t = 0; t < tabs.Length; t++) tabs[t].Outline = t != i;
        // The controls are copied into a list first, because disposing a control removes it from
        // Controls and would change the collection during the loop.
        foreach (var c in content.Controls.Cast<Control>().ToList()) c.Dispose();
        switch (i)
        {
            case 0: BuildStats(); break;
            case 1: BuildMovies(); break;
            case 2: BuildUsers(); break;
            // Any index other than 0 to 2 shows the sales tab.
            default: BuildSales(); break;
        }
    }

    private bool Confirm(string text) => MessageBox.Show(this, text, "CineBook", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    private void Info(string text) => MessageBox.Show(this, text, "CineBook", MessageBoxButtons.OK, MessageBoxIcon.Information);

    /// <summary>
    /// Each string in cols is both the column name and the header text, so callers must add row
    /// values in the same order.
    /// </summary>
    private static DataGridView MakeGrid(params string[] cols)
    {
        var g = new DataGridView
        {
            Dock = DockStyle.Fill, BackgroundColor = Theme.Bg, BorderStyle = BorderStyle.None, EnableHeadersVisualStyles = false,
            RowHeadersVisible = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
            CellBorderStyle = DataGridViewCellBorderStyle.None, ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing, ColumnHeadersHeight = 42,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, GridColor = Theme.Border
        };
        g.RowTemplate.Height = 40;
        DataGridViewCellStyle head = g.ColumnHeadersDefaultCellStyle;
        head.BackColor = Theme.Panel;
        head.ForeColor = Theme.Muted;
        head.Font = Theme.F(9.5f, FontStyle.Bold);
        head.SelectionBackColor = Theme.Panel;
        head.SelectionForeColor = Theme.Muted;
        head.Padding = new Padding(10, 0, 10, 0);
        DataGridViewCellStyle cell = g.DefaultCellStyle;
        cell.BackColor = Theme.Card;
        cell.ForeColor = Theme.Text;
        cell.Font = Theme.F(10);
        cell.SelectionBackColor = Color.FromArgb(96, 74, 190);
        cell.SelectionForeColor = Color.White;
        cell.Padding = new Padding(10, 0, 10, 0);
        g.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(28, 28, 47);
        foreach (string c in cols) g.Columns.Add(c, c);
        return g;
    }

    private record Btn(string Text, Action Act, bool Outline);

    /// <summary>
    /// Buttons are laid out left to right 202 px apart, a width of 190 plus a 12 px gap, so the
    /// third button starts at x = 404.
    /// </summary>
    private static Panel MakeBar(params Btn[] items)
    {
        var bar = new Panel { Dock = DockStyle.Bottom, Height = 68, BackColor = Theme.Bg };
        for (int i = 0; i < items.Length; i++)
        {
            Btn it = items[i];
            RoundedButton b = new() { Text = it.Text, Outline = it.Outline, Width = 190, Height = 44, Location = new Point(i * 202, 16) };
            // it is a fresh local on each pass, so each button runs its own action.
            b.Click += (_, _) => it.Act();
            bar.Controls.Add(b);
        }
        return bar;
    }

    /* ---------- Статистика ---------- */
    private void BuildStats()
    {
        var p = new BufPanel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        // Figures are recomputed from Storage on every Paint, so invalidating the panel is enough
        // to show current data; Resize repaints so the card widths follow the panel.
        p.Paint += (_, e) => PaintStats(e.Graphics, p.ClientSize);
        p.Resize += (_, _) => p.Invalidate();
        content.Controls.Add(p);
    }

    private void PaintStats(Graphics g, Size s)
    {
        Theme.Smooth(g);
        IReadOnlyList<Ticket> tickets = Storage.Tickets;
        decimal revenue = tickets.Sum(t => t.Total);
        int seats = tickets.Sum(t => t.Seats.Count);
        var cards = new[]
        {
            ($"{revenue:N0} ₽", "Выручка"),
            (tickets.Count.ToString(), "Заказов"),
            (seats.ToString(), "Проданных мест"),
            (Storage.Users.Count.ToString(), "Пользователей")
        };
        const float gap = 16f;
        // Four cards share the width left after three gaps; at 1000 px each card is (1000 - 48) /
        // 4 = 238 px wide.
        float cw = (s.Width - gap * 3) / 4f;
        for (int i = 0; i < cards.Length; i++)
        {
            RectangleF r = new(i * (cw + gap), 4, cw, 110);
            using (var path = Theme.Round(r, 18))
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(r, Theme.Card, Color.FromArgb(44, 36, 82), 45f))
                g.FillPath(brush, path);
            using (var big = Theme.F(22, FontStyle.Bold)) Theme.Draw(g, cards[i].Item1, big, Theme.Gold, new RectangleF(r.X + 18, r.Y + 20, r.Width - 36, 40));
            using (var small = Theme.F(10)) Theme.Draw(g, cards[i].Item2, small, Theme.Muted, new RectangleF(r.X + 18, r.Y + 68, r.Width - 36, 24));
        }
        using (var h = Theme.F(13, FontStyle.Bold)) Theme.Draw(g, "Выручка по фильмам", h, Theme.Text, new RectangleF(0, 144, 400, 28));
        // A movie's revenue counts only tickets whose Movie string equals its Title exactly.
        // Tickets whose title is not in Storage.Movies still count in the revenue card but get no
        // bar.
        List<(string Title, decimal Revenue)> byMovie = Storage.Movies
            .Select(m => (m.Title, Revenue: tickets.Where(t => t.Movie == m.Title).Sum(t => t.Total))).ToList();
        // Kept at least 1, so the division below never hits zero when there are no movies or all
        // revenue is zero.
        decimal max = byMovie.Count == 0 ? 1 : Math.Max(1, byMovie.Max(d => d.Revenue));
        const float labelW = 230f;
        // Leaves 230 px for titles and 160 px for the amount text, and never less than 10 px.
        float barArea = Math.Max(10, s.Width - labelW - 160f);
        using var font = Theme.F(10.5f);
        for (int k = 0; k < byMovie.Count; k++)
        {
            var y = 184 + k * 42;
            // Rows are 42 px apart starting at y = 184; a row that would pass the bottom edge ends
            // drawing, so later movies are not shown.
            if (y + 34 > s.Height) break;
            Theme.Draw(g, byMovie[k].Title, font, Theme.Text, new RectangleF(0, y, labelW - 16, 32), StringAlignment.Near, StringAlignment.Center);
            // For example, revenue 500 against a maximum of 2000 with a 600 px area gives 150 px;
            // the 6 px minimum keeps a stub visible for zero revenue.
            var w = Math.Max(6f, barArea * (float)(byMovie[k].Revenue / max));
            var bar = new RectangleF(labelW, y + 4, w, 24);
            using (var path = Theme.Round(bar, 10))
            {
                // Movies with no revenue get a flat bar in the border colour instead of the
                // gradient.
                if (byMovie[k].Revenue > 0)
                    using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new RectangleF(bar.X, bar.Y, Math.Max(2, bar.Width), bar.Height), Theme.Accent2, Theme.Accent, 0f))
                        g.FillPath(brush, path);
                else using (var brush = new SolidBrush(Theme.Border)) g.FillPath(brush, path);
            }
            Theme.Draw(g, $"{byMovie[k].Revenue:N0} ₽", font, Theme.Muted, new RectangleF(labelW + w + 12, y, 150, 32), StringAlignment.Near, StringAlignment.Center);
        }
    }

    /* ---------- CRUD фильмов ---------- */
    private void BuildMovies()
    {
        DataGridView grid = MakeGrid("Название", "Жанр", "Мин.", "Рейтинг", "Цена");
        // Rebuilds every row from Storage.Movies and stores the Movie in the row Tag, which the
        // Edit and Delete buttons read back.
        void Fill()
        {
            grid.Rows.Clear();
            foreach (Movie m in Storage.Movies)
            {
                int r = grid.Rows.Add(m.Title, m.Genre, m.Minutes, m.Rating.ToString("0.0"), $"{m.Price:N0} ₽");
                grid.Rows[r].Tag = m;
            }
        }
        Fill();
        var bar = MakeBar(
            new Btn("Импорт CSV", () => ImportMoviesCsv(Fill), true),
            new Btn("Добавить фильм", () =>
            {
                // The new Movie reaches Storage only if the dialog returns OK; on cancel it is
                // dropped.
                Movie draft = new();
                using var f = new MovieEditForm(draft);
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    Storage.Movies.Add(draft);
                    Storage.Commit();
                    Fill();
                    moviesChanged();
                }
            }, false),
            new Btn("Изменить", () =>
            {
                if (grid.CurrentRow?.Tag is not Movie m) return;
                // The form gets the stored Movie object itself; on OK the store is committed, the
                // grid refilled and listeners told.
                using var f = new MovieEditForm(m);
                if (f.ShowDialog(this) == DialogResult.OK) { Storage.Commit(); Fill(); moviesChanged(); }
            }, true),
            new Btn("Удалить", () =>
            {
                if (grid.CurrentRow?.Tag is not Movie m) return;
                if (Confirm($"Удалить фильм «{m.Title}» из афиши?")) { Storage.Movies.Remove(m); Storage.Commit(); Fill(); moviesChanged(); }
            }, true));
        content.Controls.Add(grid);
        content.Controls.Add(bar);
    }

    /* ---------- Пользователи ---------- */
    private void BuildUsers()
    {
        DataGridView grid = MakeGrid("Логин", "Email", "Роль", "Регистрация", "Заказов");
        void Fill()
        {
            grid.Rows.Clear();
            foreach (User u in Storage.Users)
            {
                int r = grid.Rows.Add(u.Login, u.Email, u.IsAdmin ? "Администратор" : "Пользователь", u.Created.ToString("dd.MM.yyyy"), Storage.TicketsOf(u.Login).Count);
                grid.Rows[r].Tag = u;
            }
        }
        Fill();
        var bar = MakeBar(
            new Btn("Админ: вкл / выкл", () =>
            {
                if (grid.CurrentRow?.Tag is not User u) return;
                // An admin cannot change their own role or delete their own account; the match is
                // by Login.
                if (u.Login == me.Login) { Info("Нельзя менять собственную роль."); return; }
                // Passing the negated flag toggles the role.
                Storage.SetAdmin(u.Login, !u.IsAdmin);
                Fill();
            }, false),
            new Btn("Удалить пользователя", () =>
            {
                if (grid.CurrentRow?.Tag is not User u) return;
                if (u.Login == me.Login) { Info("Нельзя удалить самого себя."); return; }
                if (Confirm($"Удалить пользователя «{u.Login}» вместе с его билетами?")) { Storage.DeleteUser(u.Login); Fill(); }
            }, true));
        content.Controls.Add(grid);
        content.Controls.Add(bar);
    }

    /* ---------- Продажи ---------- */
    private void BuildSales()
    {
        DataGridView grid = MakeGrid("Код", "Пользователь", "Фильм", "Сеанс", "Места", "Сумма", "Куплено");
        void Fill()
        {
            grid.Rows.Clear();
            // Newest purchases are listed first.
            foreach (Ticket t in Storage.Tickets.OrderByDescending(x => x.Purchased))
            {
                int r = grid.Rows.Add(t.Code, t.Login, t.Movie, $"{t.Date:dd.MM} {t.Time}", string.Join(", ", t.Seats), $"{t.Total:N0} ₽", t.Purchased.ToString("dd.MM.yyyy HH:mm"));
                grid.Rows[r].Tag = t;
            }
        }
        Fill();
        var bar = MakeBar(
            new Btn("Вернуть билет", () =>
            {
                if (grid.CurrentRow?.Tag is not Ticket t) return;
                if (Confirm($"Вернуть билет {t.Code}? Места снова станут свободными.")) { Storage.DeleteTicket(t.Code); Fill(); }
            }, false),
            new Btn("Обновить", Fill, true),
            new Btn("Экспорт CSV", ExportSalesCsv, true));
        content.Controls.Add(grid);
        content.Controls.Add(bar);
    }

    private void ExportSalesCsv()
    {
        using SaveFileDialog dlg = new() { FileName = $"CineBook-sales-{DateTime.Now:yyyyMMdd}.csv", Filter = "CSV UTF-8|*.csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Semicolon-separated; the header is written as is, and every data field is quoted by
        // EscapeCsv.
        List<string> lines = ["Code;Login;Movie;Date;Time;Hall;Seats;Total;Status;Purchased"];
        // Total uses the invariant culture so the decimal mark is always '.', the date is
        // yyyy-MM-dd and Purchased uses the sortable "s" format, so the output does not depend on
        // locale.
        lines.AddRange(Storage.Tickets.Select(t => string.Join(";", new[] { t.Code, t.Login, t.Movie, t.Date.ToString("yyyy-MM-dd"), t.Time, t.Hall, string.Join(",", t.Seats), t.Total.ToString(System.Globalization.CultureInfo.InvariantCulture), t.Status, t.Purchased.ToString("s") }.Select(EscapeCsv))));
        File.WriteAllText(dlg.FileName, "\uFEFF" + string.Join(Environment.NewLine, lines));
        Info("Отчёт CSV сохранён.");
    }

    /// <summary>
    /// Wraps the value in quotes and doubles inner quotes, so a"b becomes "a""b"; null is written
    /// as an empty quoted field.
    /// </summary>
    private static string EscapeCsv(string value) => "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";

    private void ImportMoviesCsv(Action refresh)
    {
        using OpenFileDialog dlg = new() { Filter = "CSV-файлы|*.csv", Title = "Импорт фильмов (название;жанр;минуты;рейтинг;цена;описание)" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        int ok = 0, skipped = 0;
        // The first line is treated as a header and skipped.
        foreach (string line in File.ReadLines(dlg.FileName).Skip(1))
        {
            string[] parts = line.Split(';');
            // Lines with fewer than five fields or a blank title are counted as skipped.
            if (parts.Length < 5 || string.IsNullOrWhiteSpace(parts[0])) { skipped++; continue; }
            // Titles already present are skipped case-insensitively. Movies added earlier in this
            // import are already in Storage.Movies, so a title repeated in the file is only added
            // once.
            if (Storage.Movies.Any(m => m.Title.Equals(parts[0].Trim(), StringComparison.OrdinalIgnoreCase))) { skipped++; continue; }
            // Minutes use the current culture. Rating and price take ',' or '.' as the decimal mark, as in the film editor.
            if (!int.TryParse(parts[2], out int minutes) || !double.TryParse(parts[3].Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double rating) ||
                !decimal.TryParse(parts[4].Trim().Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal price)) { skipped++; continue; }
            // Fields after the fifth are joined back with ';' to form the description. Example:
            // "Film;Drama;120;7,5;350" gives rating 7.5, price 350 and the default description,
            // and every imported movie gets the same two fixed colours.
            Movie m = new(parts[0].Trim(), parts[1].Trim(), minutes, rating, price, Color.FromArgb(255, 70, 150), Color.FromArgb(45, 30, 130), parts.Length > 5 ? string.Join(";", parts.Skip(5)) : "Добавлен из CSV.");
            Storage.Movies.Add(m);
            ok++;
        }
        // Committed once after the whole file, even when nothing was added, and the grid and
        // listeners are then refreshed.
        Storage.Commit();
        refresh();
        moviesChanged();
        Info($"Импорт завершён. Добавлено: {ok}; пропущено: {skipped}.");
    }
}
