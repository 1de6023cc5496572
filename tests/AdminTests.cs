/*
 * Drives the administrator section through a real MainForm. OpenAdmin opens the window as
 * Ui.Admin, clicks the admin nav item and then a tab button. Select then picks a grid row by the
 * model object stored in its Tag. Modal dialogs are answered by handlers queued with Ui.OnModal
 * before the click that opens them, and the returned list holds what each dialog showed, in order.
 * Each test checks both Storage and the pages that read from it, so a change made on one side is
 * seen on the other.
 */
namespace CineBook.Tests;

public class AdminTests
{
    private static MainForm OpenAdmin(string tab)
    {
        var main = new MainForm(Ui.Admin);
        main.Show();
        Ui.Click(Ui.Find<NavItem>(main, "Администратор"));
        Ui.Click(Ui.Find<RoundedButton>(main, tab));
        return main;
    }

    private static void Select(MainForm main, object tag)
    {
        var grid = Ui.All<DataGridView>(main).Single();
        // Rows carry their model object in Tag, and == on object compares references, so the
        // caller must pass the exact instance held in Storage. Single throws if no row or several
        // rows match, and it also throws unless the page has exactly one grid.
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Tag == tag).Cells[0];
    }

    // Job 12: the statistics tab paints totals and revenue per film.
    [Fact]
    public void StatisticsTabPaintsTotalsAndRevenuePerFilm()
    {
        // A sale with a known total gives the revenue figures a non-zero entry for the first
        // catalogue film.
        Storage.AddTicket(new Ticket { Code = Ui.Unique("S"), Login = "buyer", Movie = Movie.All[0].Title, Seats = ["A1"], Total = 450 });
        using var main = OpenAdmin("Статистика");
        var page = Ui.All<AdminPage>(main).Single();
        using var bmp = new Bitmap(900, 700);
        using var g = Graphics.FromImage(bmp);
        // PaintStats draws onto an off-screen bitmap of the given size. Nothing is asserted
        // afterwards, so the test passes as long as painting does not throw.
        Ui.Call(page, "PaintStats", g, new Size(900, 700));
    }

    // Job 13: add, edit and delete a film; the catalogue follows.
    [Fact]
    public void FilmsTabAddsEditsAndDeletesFilmsAndCatalogueFollows()
    {
        using var main = OpenAdmin("Фильмы");
        string title = Ui.Unique("Новый фильм ");
        // The handler is queued before the click below because the add button opens the editor
        // modally, and the click does not return until the editor closes.
        Ui.OnModal(f =>
        {
            var b = Ui.All<RoundedInput>(f).ToList(); // title, genre, minutes, rating, price, trailer, description
            // The rating is typed with a comma and still parses to 7.5, as the assertion below
            // shows.
            b[0].Box.Text = title; b[1].Box.Text = "Комедия"; b[2].Box.Text = "95"; b[3].Box.Text = "7,5"; b[4].Box.Text = "300";
            Ui.Click(Ui.Find<RoundedButton>(f, "Сохранить"));
        });
        Ui.Click(Ui.Find<RoundedButton>(main, "Добавить фильм"));
        var m = Storage.Movies.Single(x => x.Title == title);
        Assert.Equal((95, 7.5, 300m), (m.Minutes, m.Rating, m.Price));

        // m is the same instance the grid rows carry, so Select finds it by reference and the edit
        // below changes it in place.
        Select(main, m);
        // Index 2 is the minutes field in the input order listed above.
        Ui.OnModal(f => { Ui.All<RoundedInput>(f).ElementAt(2).Box.Text = "101"; Ui.Click(Ui.Find<RoundedButton>(f, "Сохранить")); });
        Ui.Click(Ui.Find<RoundedButton>(main, "Изменить"));
        Assert.Equal(101, m.Minutes);
        // The catalogue page then shows the edited film as a card bound to that same object.
        Ui.Click(Ui.Find<NavItem>(main, "Афиша"));
        Assert.Contains(Ui.All<MovieCard>(main), c => c.Item == m);

        Ui.Click(Ui.Find<NavItem>(main, "Администратор"));
        Select(main, m);
        // Ui.Yes answers the delete confirmation.
        Ui.OnModal(Ui.Yes);
        Ui.Click(Ui.Find<RoundedButton>(main, "Удалить"));
        Assert.DoesNotContain(m, Storage.Movies);
        Ui.Click(Ui.Find<NavItem>(main, "Афиша"));
        Assert.DoesNotContain(Ui.All<MovieCard>(main), c => c.Item == m);
    }

    /// <summary>
    /// Each refusal is checked by its error label and by Title staying empty, which shows the
    /// editor writes nothing into the movie while any field fails.
    /// </summary>
    [Fact]
    public void FilmEditorRefusesEachBadFieldAndChangesNothingUntilValid()
    {
        var m = new Movie();
        using var f = new MovieEditForm(m);
        var b = Ui.All<RoundedInput>(f).ToList();
        void Refused(string message)
        {
            Ui.Click(Ui.Find<RoundedButton>(f, "Сохранить"));
            Assert.Contains(Ui.All<Label>(f), l => l.Text == message);
            Assert.Equal("", m.Title);
        }
        b[0].Box.Text = "X"; Refused("Введите название фильма");
        // An existing title in upper case is still refused as a duplicate, so the name check
        // ignores case.
        b[0].Box.Text = Movie.All[0].Title.ToUpperInvariant(); Refused("Фильм с таким названием уже есть");
        // 19 is one below the accepted range of 20 to 500 minutes.
        b[0].Box.Text = Ui.Unique("F"); b[2].Box.Text = "19"; Refused("Длительность: число от 20 до 500");
        // 10.5 is just above the 0 to 10 rating range.
        b[2].Box.Text = "90"; b[3].Box.Text = "10.5"; Refused("Рейтинг: число от 0 до 10");
        b[3].Box.Text = "8"; b[4].Box.Text = "0"; Refused("Цена: положительное число");
        b[4].Box.Text = "450,5"; b[5].Box.Text = "ftp://example.com/t"; Refused("Ссылка на трейлер: http:// или https://");
        // An empty trailer link is allowed, and a whitespace-only genre is stored as Кино.
        b[5].Box.Text = ""; b[1].Box.Text = " ";
        Ui.Click(Ui.Find<RoundedButton>(f, "Сохранить"));
        Assert.Equal(DialogResult.OK, f.DialogResult);
        Assert.Equal(("Кино", 450m), (m.Genre, m.Price));
    }

    // Job 14: CSV import adds the good rows and counts the bad and duplicate ones.
    [Fact]
    public void CsvImportAddsGoodRowsAndCountsTheRest()
    {
        string a = Ui.Unique("Импорт "), b = Ui.Unique("Импорт ");
        string path = Path.Combine(Path.GetTempPath(), Ui.Unique("import") + ".csv");
        // Of the five data rows, two are good. The first has an extra field, and the ; inside it
        // stays part of the description; the second has five fields and comma decimals. The third
        // repeats the first title in upper case, the fourth has an unparsable rating and the last
        // has too few fields, giving 2 added and 3 skipped.
        File.WriteAllLines(path,
        [
            "title;genre;minutes;rating;price;description",
            $"{a};Драма;100;7.5;450.5;Первая; вторая часть",
            $"{b};Комедия;90;7,5;450,50",
            $"{a.ToUpperInvariant()};Драма;100;7.5;350",
            $"{Ui.Unique("x")};Драма;100;7,5,1;350",
            "короткая;строка",
        ]);
        using var main = OpenAdmin("Фильмы");
        // The first handler picks the file in the open dialog and the second closes the summary
        // box, so seen[1] holds the summary text.
        var seen = Ui.OnModal(Ui.PickFile(path), Ui.Ok);
        Ui.Click(Ui.Find<RoundedButton>(main, "Импорт CSV"));
        Assert.Contains("Добавлено: 2; пропущено: 3", seen[1]);
        var first = Storage.Movies.Single(m => m.Title == a);
        Assert.Equal((100, 7.5, 450.5m, "Первая; вторая часть"), (first.Minutes, first.Rating, first.Price, first.Description));
        // A row without a description gets a default one, and 450,50 parses to 450.5.
        var second = Storage.Movies.Single(m => m.Title == b);
        Assert.Equal((7.5, 450.5m, "Добавлен из CSV."), (second.Rating, second.Price, second.Description));
        // The grid is reloaded after the import and holds a row for the new film.
        Assert.Contains(Ui.All<DataGridView>(main).Single().Rows.Cast<DataGridViewRow>(), r => r.Tag == first);
    }

    // Job 15: toggle another user's admin role and delete him with his tickets, never oneself.
    [Fact]
    public void UsersTabTogglesAdminAndDeletesUserWithTicketsButNotOneself()
    {
        var u = Ui.NewUser();
        Storage.AddTicket(new Ticket { Code = Ui.Unique("U"), Login = u.Login.ToUpperInvariant(), Movie = "x", Seats = ["A1"] });
        Storage.SetAdmin(u.Login.ToUpperInvariant(), true);
        Assert.False(u.IsAdmin);
        using var main = OpenAdmin("Пользователи");
        Select(main, u);
        // Toggling flips the flag on the shared User object, so the assertion reads it straight
        // from u.
        Ui.Click(Ui.Find<RoundedButton>(main, "Админ: вкл / выкл"));
        Assert.True(u.IsAdmin);

        // Ui.Admin is the signed-in user, so both actions on his own row are refused with a
        // message box and the role stays unchanged.
        Select(main, Ui.Admin);
        var seen = Ui.OnModal(Ui.Ok, Ui.Ok);
        Ui.Click(Ui.Find<RoundedButton>(main, "Админ: вкл / выкл"));
        Ui.Click(Ui.Find<RoundedButton>(main, "Удалить пользователя"));
        Assert.Contains("Нельзя менять собственную роль.", seen[0]);
        Assert.Contains("Нельзя удалить самого себя.", seen[1]);
        Assert.True(Ui.Admin.IsAdmin);

        Select(main, u);
        // Ui.Yes confirms the deletion, which also removes the user's tickets.
        Ui.OnModal(Ui.Yes);
        Ui.Click(Ui.Find<RoundedButton>(main, "Удалить пользователя"));
        Assert.DoesNotContain(u, Storage.Users);
        Assert.Empty(Storage.TicketsOf(u.Login));
    }

    // Job 16: sales made since the page was shown appear; refund and CSV export.
    [Fact]
    public void SalesTabShowsNewSalesRefundsAndExportsCsv()
    {
        using var main = OpenAdmin("Продажи");
        var t = new Ticket
        {
            Code = Ui.Unique("S"), Login = "buyer", Movie = "Фильм \"в кавычках\"", Time = "10:30", Hall = "Зал 2",
            Date = new DateTime(2030, 1, 2), Seats = ["A1", "A2"], Total = 812.5m, Purchased = new DateTime(2030, 1, 1, 12, 0, 0)
        };
        Storage.AddTicket(t);
        // Clicking the admin nav item again rebuilds the page, so the sale added after the page
        // was first shown now appears in the grid.
        Ui.Click(Ui.Find<NavItem>(main, "Администратор"));

        string path = Path.Combine(Path.GetTempPath(), Ui.Unique("sales") + ".csv");
        Ui.OnModal(Ui.PickFile(path), Ui.Ok);
        Ui.Click(Ui.Find<RoundedButton>(main, "Экспорт CSV"));
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(path).Take(3));
        string[] lines = File.ReadAllLines(path);
        Assert.Equal("Code;Login;Movie;Date;Time;Hall;Seats;Total;Status;Purchased", lines[0]);
        // Every field is quoted and an inner quote is doubled. Dates are written year-month-day,
        // the total uses a point, and the purchase time is in sortable form.
        Assert.Contains($"\"{t.Code}\";\"buyer\";\"Фильм \"\"в кавычках\"\"\";\"2030-01-02\";\"10:30\";\"Зал 2\";\"A1,A2\";\"812.5\";\"Оплачен\";\"2030-01-01T12:00:00\"", lines);

        Select(main, t);
        Ui.OnModal(Ui.Yes);
        Ui.Click(Ui.Find<RoundedButton>(main, "Вернуть билет"));
        // An admin refund removes the ticket from Storage outright, whereas a user's return only
        // changes its status.
        Assert.DoesNotContain(t, Storage.Tickets);
    }
}
