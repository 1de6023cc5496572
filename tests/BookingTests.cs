/*
 * Covers buying seats. One part is the SeatForm flow of auto-pick, promo code, hold and demo
 * payment. The other is the Storage rules under it: which seats count as taken, who may hold them
 * and when a ticket can be returned. SeatMap is also tested on its own for its best-seat search,
 * selection limit and row pricing. All tests share the static Storage, so each uses a unique film
 * title or a new user to keep its data apart. The seat window books the 19:30 show in Зал 1 on the
 * day after today.
 */
namespace CineBook.Tests;

public class BookingTests
{
    /// <summary>
    /// Computed once when the class is first used; the seat window's show is expected to fall on
    /// this date.
    /// </summary>
    private static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

    // Job 6: auto-pick, promo code, 15-minute hold and the demo payment in the seat window.
    [Fact]
    public void SeatWindowPicksHoldsAndBuysSeatsWithPromoCode()
    {
        var u = Ui.NewUser();
        var film = new Movie { Title = Ui.Unique("Сеанс "), Price = 450 };
        using var f = new SeatForm(u, film);
        f.Show();
        Ui.Click(Ui.Find<RoundedButton>(f, "Подобрать лучшие места"));
        // On an empty map, two seats pick E5 and E6, and 2 × 450 gives 900 ₽.
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "E5, E6");
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "900 ₽");

        // The code is typed in lower case and is still accepted, taking 900 down to 810, a tenth
        // off.
        Ui.All<HintTextBox>(f).Single().Text = "cine10";
        Ui.OnModal(Ui.Ok);
        Ui.Click(Ui.Find<RoundedButton>(f, "Применить"));
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "810 ₽");

        Ui.Click(Ui.Find<RoundedButton>(f, "Забронировать на 15 минут"));
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "Бронь действует 15:00");
        // A hold already makes its seats taken for everyone.
        Assert.Equal(["E5", "E6"], Storage.Taken(film.Title, "19:30", Tomorrow).OrderBy(s => s));

        // The first answer confirms payment and the second closes the result box, whose text lands
        // in seen[1].
        var seen = Ui.OnModal(Ui.Yes, Ui.Ok);
        Ui.Click(Ui.Find<RoundedButton>(f, "Оплатить (демо)"));
        Assert.Equal(DialogResult.OK, f.DialogResult);
        Assert.Contains("Билеты куплены!", seen[1]);
        var t = Storage.TicketsOf(u.Login).Single();
        Assert.Equal((film.Title, "19:30", "Зал 1", Tomorrow, 810m), (t.Movie, t.Time, t.Hall, t.Date, t.Total));
        Assert.Equal(["E5", "E6"], t.Seats);
        f.Close();
        // The seats stay taken after closing because they are now sold, even though closing
        // releases the form's hold.
        Assert.Equal(["E5", "E6"], Storage.Taken(film.Title, "19:30", Tomorrow).OrderBy(s => s));
    }

    /// <summary>
    /// Closing the window without paying must release the hold so the seat is free again.
    /// </summary>
    [Fact]
    public void ClosingTheSeatWindowReleasesItsHold()
    {
        var film = new Movie { Title = Ui.Unique("Сеанс ") };
        var f = new SeatForm(Ui.NewUser(), film);
        f.Show();
        Ui.All<SeatMap>(f).Single().SetSelection(["A1"]);
        Ui.Click(Ui.Find<RoundedButton>(f, "Забронировать на 15 минут"));
        Assert.Equal(["A1"], Storage.Taken(film.Title, "19:30", Tomorrow));
        f.Close();
        Assert.Empty(Storage.Taken(film.Title, "19:30", Tomorrow));
    }

    /// <summary>
    /// After the hold, the same seat is sold to another user behind the form. The next reserve then
    /// fails and the old hold is dropped, not kept, so payment refuses with the same message. That
    /// gives two identical messages and leaves only the other user's ticket.
    /// </summary>
    [Fact]
    public void FailedNewHoldDropsTheOldOneSoNothingIsBought()
    {
        var film = new Movie { Title = Ui.Unique("Сеанс ") };
        using var f = new SeatForm(Ui.NewUser(), film);
        f.Show();
        Ui.All<SeatMap>(f).Single().SetSelection(["A1"]);
        var reserve = Ui.Find<RoundedButton>(f, "Забронировать на 15 минут");
        Ui.Click(reserve);
        Ui.Sold("other", film.Title, Tomorrow, "19:30", "A1");
        var seen = Ui.OnModal(Ui.Ok, Ui.Ok);
        Ui.Click(reserve);
        Ui.Click(Ui.Find<RoundedButton>(f, "Оплатить (демо)"));
        Assert.Equal(2, seen.Count(s => s.Contains("Одно или несколько мест уже заняты.")));
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "Места не забронированы");
        Assert.Single(Storage.Tickets, t => t.Movie == film.Title);
    }

    /// <summary>
    /// Of the seats written here, only A1 and B1 count. A1 shows the date is compared by day, with
    /// the time of day ignored. A2 is returned, A3 is for another time, and A4, added straight
    /// through AddTicket in Зал 2, is not counted either. B2's hold has already expired.
    /// </summary>
    [Fact]
    public void TakenCountsSoldAndLiveHeldSeatsOfThatShowOnly()
    {
        string film = Ui.Unique("f");
        var day = DateTime.Today.AddDays(2);
        Ui.Sold("a", film, day.AddHours(10), "10:30", "A1");
        Ui.Sold("a", film, day, "10:30", "A2").Status = "Возвращён";
        Ui.Sold("a", film, day, "13:15", "A3");
        Storage.AddTicket(new Ticket { Code = Ui.Unique("T"), Login = "a", Movie = film, Time = "10:30", Date = day, Hall = "Зал 2", Seats = ["A4"] });
        Storage.Reserve(new Reservation { Movie = film, Time = "10:30", Date = day, Seats = ["B1"] });
        Storage.Reserve(new Reservation { Movie = film, Time = "10:30", Date = day, Seats = ["B2"], Expires = DateTime.Now.AddSeconds(-1) });
        Assert.Equal(["A1", "B1"], Storage.Taken(film, "10:30", day).OrderBy(s => s));
    }

    /// <summary>
    /// A user cannot move his own hold by overlapping it: C2 is already held, so the second request
    /// fails until the first hold is released.
    /// </summary>
    [Fact]
    public void HoldIsRefusedOnAnyTakenSeatEvenByTheSameUserUntilReleased()
    {
        string film = Ui.Unique("f");
        Ui.Sold("a", film, Tomorrow, "13:15", "A1");
        var hold = new Reservation { Login = "a", Movie = film, Time = "13:15", Date = Tomorrow, Seats = ["C1", "C2"] };
        Storage.Reserve(hold);
        var again = new Reservation { Login = "a", Movie = film, Time = "13:15", Date = Tomorrow, Seats = ["C2", "C3"] };
        Assert.Throws<InvalidOperationException>(() => Storage.Reserve(again));
        Assert.Throws<InvalidOperationException>(() => Storage.Reserve(new Reservation { Movie = film, Time = "13:15", Date = Tomorrow, Seats = ["A1"] }));
        Storage.ReleaseReservation(hold.Id);
        Storage.Reserve(again);
        Assert.Equal(["A1", "C2", "C3"], Storage.Taken(film, "13:15", Tomorrow).OrderBy(s => s));
    }

    /// <summary>
    /// The true argument lets the search use rows from G on; with false and rows A to F full,
    /// nothing is found.
    /// </summary>
    [Fact]
    public void BestSeatsKeepToMiddleRowsAndOneSideOfTheAisle()
    {
        var map = new SeatMap();
        Assert.Equal(["E5", "E6"], map.FindBest(2, true));
        Assert.Equal(["E4", "E5", "E6"], map.FindBest(3, true));
        // Thirteen seats in one run cannot be found, so null is returned.
        Assert.Null(map.FindBest(13, true));
        map.SetTaken(["E5"]);
        // With E5 taken, the pair shifts to E7 and E8 in the same row.
        Assert.Equal(["E7", "E8"], map.FindBest(2, true));
        // Name takes zero-based row and column indexes, so rows 0 to 5 cover A to F across every
        // column.
        map.SetTaken(Enumerable.Range(0, 6).SelectMany(r => Enumerable.Range(0, SeatMap.Cols).Select(c => SeatMap.Name(r, c))));
        Assert.Null(map.FindBest(1, false));
        Assert.Equal(["G6"], map.FindBest(1, true));
    }

    [Fact]
    public void SelectionSkipsTakenSeatsAndStopsAtEight()
    {
        var map = new SeatMap();
        map.SetTaken(["A1"]);
        map.SetSelection(Enumerable.Range(1, 10).Select(c => "A" + c));
        Assert.Equal(Enumerable.Range(2, 8).Select(c => "A" + c), map.Selected);
    }

    [Fact]
    public void VipRowsCostHalfAgainRoundedToEven()
    {
        // F is an ordinary row, so 400 stays 400. In G, 333 × 1.5 = 499.5 rounds to the even 500;
        // in H, 335 × 1.5 = 502.5 rounds to the even 502.
        Assert.Equal(400m, SeatMap.PriceOf("F12", 400));
        Assert.Equal(500m, SeatMap.PriceOf("G3", 333));
        Assert.Equal(502m, SeatMap.PriceOf("H3", 335));
    }

    // Job 7: "Мои билеты" lists the user's tickets, newest first, and returns one.
    [Fact]
    public void MyTicketsListsNewestFirstAndReturnsOnlyBeforeTheDay()
    {
        var u = Ui.NewUser();
        string film = Ui.Unique("Фильм ");
        var today = Ui.Sold(u.Login, film, DateTime.Today, "22:15", "A1");
        // Back-dating today's purchase by two hours makes it the older of the user's two tickets.
        today.Purchased = DateTime.Now.AddHours(-2);
        var newest = Ui.Sold(u.Login, film, Tomorrow, "10:30", "B1", "B2");
        // Another user's ticket for the same show must not appear in this list.
        Ui.Sold(Ui.NewUser().Login, film, Tomorrow, "10:30", "C1");
        using var main = new MainForm(u);
        main.Show();
        Ui.Click(Ui.Find<NavItem>(main, "Мои билеты"));
        // TicketCard keeps its ticket in a private field t, which is read here by reflection to
        // check the order.
        var field = typeof(TicketCard).GetField("t", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        Assert.Equal([newest, today], Ui.All<TicketCard>(main).Select(c => field.GetValue(c)));

        var buttons = Ui.All<RoundedButton>(main).Where(b => b.Text == "Вернуть").ToList();
        var seen = Ui.OnModal(Ui.Yes, Ui.Ok);
        // buttons[1] belongs to today's show, so the return is refused because the day has come,
        // and the status stays Оплачен.
        Ui.Click(buttons[1]);
        Assert.Contains("Возврат доступен до дня сеанса.", seen[1]);
        Assert.Equal("Оплачен", today.Status);

        Ui.OnModal(Ui.Yes);
        Ui.Click(buttons[0]);
        // DoEvents lets the page rebuild after the return before buttons and labels are counted.
        Application.DoEvents();
        Assert.Equal("Возвращён", newest.Status);
        Assert.Single(Ui.All<RoundedButton>(main), b => b.Text == "Вернуть");
        Assert.Contains(Ui.All<Label>(main), l => l.Text == "Возвращён");
    }

    [Fact]
    public void ReturnIgnoresOtherUsersAndFreesTheSeats()
    {
        string film = Ui.Unique("f");
        var t = Ui.Sold("owner", film, Tomorrow, "16:45", "D4");
        // A return by anyone but the owner is ignored without an exception.
        Storage.ReturnTicket(t.Code, "stranger");
        Assert.Equal("Оплачен", t.Status);
        var late = Ui.Sold("owner", film, DateTime.Today.AddDays(-1), "16:45", "D5");
        // A show that has already passed throws instead.
        Assert.Throws<InvalidOperationException>(() => Storage.ReturnTicket(late.Code, "owner"));
        // The owner's login matches in any case, and the returned seat no longer counts as taken.
        Storage.ReturnTicket(t.Code, "OWNER");
        Assert.Equal("Возвращён", t.Status);
        Assert.Empty(Storage.Taken(film, "16:45", Tomorrow));
    }
}
