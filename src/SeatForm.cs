/*
 * Seat-selection dialog for one movie. The user picks a date, hall and showtime, and each pick
 * loads that show's taken seats from Storage into the SeatMap. Selection changes and promo codes
 * refresh a price summary. Seats can be held for 15 minutes with a per-second countdown, and Buy
 * turns a live hold into a stored Ticket. The shared state is date, hall, time, discount and
 * reservationId, where an empty reservationId means no hold. Changing the date, hall, showtime or
 * seat selection releases the current hold first, and so does closing the form.
 */
namespace CineBook;

class SeatForm : Form
{
    /// <summary>
    /// The defaults match index 0 of both pickers: the first date entry is tomorrow and the first
    /// hall is "Зал 1".
    /// </summary>
    readonly User user; readonly Movie movie; DateTime date = DateTime.Today.AddDays(1); string hall = "Зал 1";
    decimal discount;
    readonly ComboBox datePick = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 142 },
        hallPick = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
    readonly HintTextBox promo = new() { Width = 150, PlaceholderText = "Промокод" };
    /// <summary>
    /// Starts at the same index that the constructor's final SetTime(3) selects; the date and hall
    /// handlers look up this value with Array.IndexOf to reload seats at the same showtime.
    /// </summary>
    string? time = Movie.Times[3];
    readonly SeatMap map = new() { Dock = DockStyle.Fill };
    readonly BufPanel right = new() { Dock = DockStyle.Right, Width = 370, BackColor = Theme.Panel };
    readonly RoundedButton[] chips = new RoundedButton[Movie.Times.Length];
    readonly Label lblCount, lblSeats, lblTotal;
    readonly RoundedButton buy = new() { Text = "Оплатить (демо)", Width = 322, Height = 42 };
    readonly RoundedButton reserve = new() { Text = "Забронировать на 15 минут", Width = 322, Height = 38, Outline = true };
    readonly Label reservationLabel = Theme.Lbl("Места не забронированы", 9, Theme.Muted, style: FontStyle.Regular, bounds: new Rectangle(24, 625, 322, 18));
    readonly System.Windows.Forms.Timer reservationTimer = new() { Interval = 1000 };
    /// <summary>
    /// reservationId doubles as the "hold active" flag: every check tests Length, and it is reset
    /// to "" whenever a hold ends.
    /// </summary>
    string reservationId = ""; DateTime reservationExpires;
    readonly NumericUpDown peoplePick = new() { Minimum = 1, Maximum = 8, Value = 2, Width = 56 };
    readonly CheckBox noVip = new()
    { Text = "Без VIP", AutoSize = true, ForeColor = Theme.Muted, BackColor = Color.Transparent, Font = Theme.F(9.5f) };
    readonly List<Control> autoBar = [];

    public SeatForm(User u, Movie m)
    {
        user = u; movie = m;
        Text = m.Title + " — выбор мест"; ClientSize = new Size(1120, 800);
        StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false; MinimizeBox = false; BackColor = Theme.Bg; DoubleBuffered = true;
        map.BasePrice = m.Price;

        var posterRect = new Rectangle(24, 24, 322, 150);
        right.Paint += (_, e) =>
        {
            Theme.Smooth(e.Graphics);
            Posters.Draw(e.Graphics, movie, posterRect, 16);
        };
        right.MouseMove += (_, e) =>
            right.Cursor = posterRect.Contains(e.Location) ? Cursors.Hand : Cursors.Default;
        right.MouseClick += (_, e) =>
        {
            if (!posterRect.Contains(e.Location)) return;
            using var tr = new TrailerForm(movie);
            tr.ShowDialog(this);
        };
        right.Controls.Add(Theme.Lbl(m.Title, 17, Theme.Text, FontStyle.Bold, new Rectangle(24, 186, 322, 32)));
        right.Controls.Add(Theme.Lbl($"{m.Genre} · {m.Minutes} мин · рейтинг {m.Rating:0.0}", 9.5f, Theme.Muted, bounds: new Rectangle(24, 220, 322, 22)));
        right.Controls.Add(Theme.Lbl(m.Description, 9.5f, Theme.Muted, bounds: new Rectangle(24, 246, 322, 70)));

        right.Controls.Add(Theme.Lbl("Дата и зал", 9.5f, Theme.Muted, FontStyle.Bold, new Rectangle(24, 326, 150, 20)));
        // Entry i (zero-based) stands for Today plus i+1 days, which is why the handler below adds
        // SelectedIndex + 1.
        for (int i = 1; i <= 7; i++) datePick.Items.Add(DateTime.Today.AddDays(i).ToString("ddd, dd MMMM"));
        datePick.SelectedIndex = 0; datePick.Location = new Point(24, 348);
        // The old hold is released before the date changes, then SetTime re-reads taken seats for
        // the new date at the current showtime.
        datePick.SelectedIndexChanged += (_, _) => { ReleaseCurrentReservation(); date = DateTime.Today.AddDays(datePick.SelectedIndex + 1); SetTime(Array.IndexOf(Movie.Times, time)); };
        hallPick.Items.AddRange(["Зал 1", "Зал 2", "Зал IMAX"]); hallPick.SelectedIndex = 0; hallPick.Location = new Point(178, 348);
        hallPick.SelectedIndexChanged += (_, _) => { ReleaseCurrentReservation(); hall = hallPick.SelectedItem?.ToString() ?? "Зал 1"; SetTime(Array.IndexOf(Movie.Times, time)); };
        right.Controls.Add(datePick); right.Controls.Add(hallPick);

        for (int i = 0; i < Movie.Times.Length; i++)
        {
            // A local copy of i, so each chip's click lambda captures its own index rather than
            // the loop variable.
            int idx = i;
            // Chips are spaced 62 px apart: chip 2 sits at x = 24 + 2·62 = 148.
            var c = new RoundedButton { Text = Movie.Times[i], Font = Theme.F(9.5f, FontStyle.Bold), Bounds = new Rectangle(24 + i * 62, 390, 56, 36), Outline = true };
            c.Click += (_, _) => { ReleaseCurrentReservation(); SetTime(idx); };
            chips[i] = c; right.Controls.Add(c);
        }
        lblCount = Theme.Lbl("", 10, Theme.Text, FontStyle.Bold, new Rectangle(24, 438, 322, 22));
        lblSeats = Theme.Lbl("", 10, Theme.Muted, bounds: new Rectangle(24, 462, 322, 54));
        right.Controls.Add(Theme.Lbl("Итого", 10, Theme.Muted, bounds: new Rectangle(24, 520, 322, 22)));
        lblTotal = Theme.Lbl("", 24, Theme.Gold, FontStyle.Bold, new Rectangle(24, 542, 322, 40));
        right.Controls.Add(lblCount); right.Controls.Add(lblSeats); right.Controls.Add(lblTotal);
        promo.Location = new Point(24, 590);
        var applyPromo = new RoundedButton { Text = "Применить", Width = 132, Height = 34, Location = new Point(190, 588), Outline = true };
        applyPromo.Click += (_, _) => ApplyPromo();
        right.Controls.Add(promo); right.Controls.Add(applyPromo);

        reserve.Location = new Point(24, 650);
        reserve.Click += (_, _) => ReserveSeats();
        right.Controls.Add(reserve);
        reservationLabel.Location = new Point(24, 690);
        right.Controls.Add(reservationLabel);

        buy.Location = new Point(24, 716);
        buy.Click += (_, _) => Buy();
        right.Controls.Add(buy);
        reservationTimer.Tick += (_, _) => UpdateReservationCountdown();
        // Closing the dialog by any route frees an outstanding hold instead of leaving the seats
        // blocked until it expires.
        FormClosed += (_, _) =>
        {
            reservationTimer.Stop();
            if (reservationId.Length > 0) Storage.ReleaseReservation(reservationId);
        };

        BuildAutoPick();
        Controls.Add(map); Controls.Add(right);
        // The hold covers the old seat list, so any change to the selection drops it before the
        // summary is recomputed.
        map.SelectionChanged += (_, _) =>
        {
            if (reservationId.Length > 0) ReleaseCurrentReservation();
            UpdateSummary();
        };
        // Initial load: highlights chip 3 and fills the map with taken seats for tomorrow in the
        // first hall.
        SetTime(3);
    }

    void BuildAutoPick()
    {
        var lab = Theme.Lbl("Нас:", 10, Theme.Text, FontStyle.Bold,
            new Rectangle(36, 0, 40, 24), ContentAlignment.MiddleLeft);
        var go = new RoundedButton
        { Text = "Подобрать лучшие места", Size = new Size(230, 40), Font = Theme.F(10f, FontStyle.Bold) };
        go.Click += (_, _) => AutoPick();
        // Horizontal positions are fixed once here; PlaceAutoBar only moves the controls
        // vertically.
        peoplePick.Left = 78; go.Left = 150; noVip.Left = 392;
        autoBar.AddRange([lab, peoplePick, go, noVip]);
        foreach (var c in autoBar) map.Controls.Add(c);
        map.Resize += (_, _) => PlaceAutoBar();
        PlaceAutoBar();
    }

    void PlaceAutoBar()
    {
        // Keeps the bar 88 px above the map's bottom edge, clamped at 0. For a map height of 700,
        // y = 612: the button sits at 612, the label and counter at 620, and the checkbox at 622,
        // so the shorter controls are roughly centred against the 40 px button.
        int y = Math.Max(0, map.Height - 88);
        autoBar[0].Top = y + 8; autoBar[1].Top = y + 8; autoBar[2].Top = y; autoBar[3].Top = y + 10;
    }

    void AutoPick()
    {
        int wantBest = (int)peoplePick.Value;
        ReleaseCurrentReservation();
        // The second argument is true when VIP seats may be used; a null result is reported to the
        // user and leaves the selection unchanged.
        var chosen = map.FindBest(wantBest, !noVip.Checked);
        if (chosen == null)
        {
            MessageBox.Show(this,
                $"Не нашлось {wantBest} мест подряд в одном ряду. Попробуйте другое время, зал или меньшее число мест.",
                "Подбор мест", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        map.SetSelection(chosen);
    }

    void SetTime(int i)
    {
        time = Movie.Times[i];
        // Only the active chip is drawn filled (Outline false); all the others are outlined.
        for (int k = 0; k < chips.Length; k++) chips[k].Outline = k != i;
        // Taken seats are looked up per movie title, showtime, date and hall.
        var taken = new HashSet<string>(Storage.Taken(movie.Title, time, date, hall));
        map.SetTaken(taken);
    }

    /// <summary>
    /// Sorts by the row letter, then numerically by the rest, so "B2", "A10", "A9" becomes A9, A10,
    /// B2 rather than the plain string order A10, A9, B2.
    /// </summary>
    List<string> Ordered() => map.Selected.OrderBy(s => s[0]).ThenBy(s => int.Parse(s[1..])).ToList();

    void UpdateSummary()
    {
        var seats = Ordered();
        lblCount.Text = $"Выбрано мест: {seats.Count}";
        lblSeats.Text = seats.Count == 0 ? "Выберите места на схеме (до 8)" : string.Join(", ", seats);
        // The total is the sum of per-seat prices times (1 − discount). For example, two seats at
        // 400 with a 0.10 discount gives 800 × 0.9 = 720, shown as "720 ₽".
        lblTotal.Text = $"{seats.Sum(s => SeatMap.PriceOf(s, movie.Price)) * (1 - discount):N0} ₽";
        buy.Enabled = seats.Count > 0;
    }

    void ApplyPromo()
    {
        var code = promo.Text.Trim().ToUpperInvariant();
        // An unknown code sets discount back to 0, so a mistyped code also cancels a previously
        // applied discount.
        discount = code switch { "CINE10" => 0.10m, "WELCOME15" => 0.15m, "MOVIE20" => 0.20m, _ => 0m };
        MessageBox.Show(this, discount > 0 ? $"Промокод применён: скидка {discount:P0}" :
            "Промокод не найден. Попробуйте CINE10, WELCOME15 или MOVIE20.",
            "Промокод", MessageBoxButtons.OK,
            discount > 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        UpdateSummary();
    }

    void ReserveSeats()
    {
        var seats = Ordered();
        if (seats.Count == 0)
        {
            MessageBox.Show(this, "Сначала выберите места."); return;
        }
        // Releases any earlier hold first, so reserving again never leaves two holds for this
        // customer, and a failed new hold leaves none.
        ReleaseCurrentReservation();
        try
        {
            // The expiry is stored both in the reservation and, after Storage.Reserve returns, in
            // reservationExpires, which drives the countdown.
            var r = new Reservation
            {
                Login = user.Login,
                Movie = movie.Title,
                Time = time!,
                Hall = hall,
                Date = date,
                Seats = seats,
                Expires = DateTime.Now.AddMinutes(15)
            };
            Storage.Reserve(r);
            // reservationId is set only after Reserve returns, so a throwing Reserve leaves the
            // form with no hold.
            reservationId = r.Id;
            reservationExpires = r.Expires;
            reservationLabel.Text = "Бронь действует 15:00";
            reservationLabel.ForeColor = Theme.Gold;
            reservationTimer.Start();
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is shown as a warning; any other exception
            // propagates.
            MessageBox.Show(this, ex.Message, "Бронь", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    void ReleaseCurrentReservation()
    {
        // This is a no-op without a hold, so every handler can call it unconditionally.
        if (reservationId.Length == 0) return;
        reservationTimer.Stop();
        Storage.ReleaseReservation(reservationId);
        reservationId = "";
        reservationLabel.Text = "Места не забронированы";
        reservationLabel.ForeColor = Theme.Muted;
    }

    void UpdateReservationCountdown()
    {
        // Ticks once per second; the remaining time is recomputed from the stored expiry each tick
        // rather than counted down.
        var left = reservationExpires - DateTime.Now;
        // On expiry the hold is released and the taken seats are reloaded, so the map reflects the
        // current bookings.
        if (left <= TimeSpan.Zero)
        {
            reservationTimer.Stop();
            Storage.ReleaseReservation(reservationId);
            reservationId = "";
            reservationLabel.Text = "Время брони истекло";
            reservationLabel.ForeColor = Theme.Muted;
            SetTime(Array.IndexOf(Movie.Times, time));
            return;
        }
        // For example, 14 min 5 s left displays as "Бронь действует 14:05".
        reservationLabel.Text = $"Бронь действует {left.Minutes:00}:{left.Seconds:00}";
    }

    void Buy()
    {
        var seats = Ordered();
        if (seats.Count == 0) return;
        // Buy needs a live hold: if none exists or it has expired, it reserves now. A failed
        // reservation leaves reservationId empty and purchase stops.
        if (reservationId.Length == 0 || reservationExpires <= DateTime.Now)
        {
            ReserveSeats();
            if (reservationId.Length == 0) return;
        }
        // Declining the payment prompt keeps the hold and its countdown running.
        if (MessageBox.Show(this, "Демонстрационная оплата. Деньги списываться не будут. Продолжить?",
            "Оплата", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes) return;
        // The code is the first 8 hex digits of a new GUID, uppercased. The total uses the
        // summary's formula, rounded to 2 decimals.
        var t = new Ticket
        {
            Code = Guid.NewGuid().ToString("N")[..8].ToUpper(),
            Login = user.Login, Movie = movie.Title, Time = time!, Date = date,
            Seats = seats, Hall = hall,
            Total = Math.Round(seats.Sum(s => SeatMap.PriceOf(s, movie.Price)) * (1 - discount), 2),
            Purchased = DateTime.Now
        };
        Storage.AddTicket(t);
        // The hold is dropped only after the ticket has been stored.
        Storage.ReleaseReservation(reservationId);
        reservationId = "";
        reservationTimer.Stop();
        MessageBox.Show(this, $"Билеты куплены!\n\n{movie.Title}\n{date:d MMMM}, {time}\nМеста: {string.Join(", ", seats)}\nСумма: {t.Total:N0} ₽\n\nКод: {t.Code}",
            "CineBook", MessageBoxButtons.OK, MessageBoxIcon.Information);
        // Setting DialogResult closes the modal dialog; the FormClosed handler then finds no hold
        // to release.
        DialogResult = DialogResult.OK;
    }
}
