/*
 * Exercises Passport.Build, which turns a user's sold tickets, reviews and favourites into points,
 * a level band, stats, badges and one recommended film, and the Кабинет page that shows the
 * result. Buy sells seats for the next day. Film maps a default film by title to its live instance
 * in Movie.All, so genres, minutes and ratings come from the running catalogue.
 */
namespace CineBook.Tests;

public class PassportTests
{
    private static Ticket Buy(User u, string film, string time, params string[] seats) =>
        Ui.Sold(u.Login, film, DateTime.Today.AddDays(1), time, seats);

    private static Movie Film(int i) => Movie.All.Single(m => m.Title == Movie.Defaults()[i].Title);

    // Job 8: the "Кабинет" page shows the passport and its recommendation opens the seat window.
    [Fact]
    public void CabinetShowsPassportAndRecommendationOpensSeatWindow()
    {
        var u = Ui.NewUser();
        Buy(u, Film(0).Title, "10:30", "A1", "A2");
        Buy(u, Film(1).Title, "13:15", "B1");
        Storage.AddReview(new Review { Login = u.Login, Movie = Film(3).Title, Rating = 8 });
        var p = Passport.Build(u);
        // 155 points falls in the Зритель band from 100 to 300.
        Assert.Equal((155, "Зритель", 100, 300), (p.Points, p.LevelName, p.LevelFrom, p.LevelTo));

        using var main = new MainForm(u);
        main.Show();
        Ui.Click(Ui.Find<NavItem>(main, "Кабинет"));
        // The passport is the buffered panel that holds the Выбрать места button.
        var passport = Ui.All<BufPanel>(main).Single(b => b.Controls.OfType<RoundedButton>().Any(x => x.Text == "Выбрать места"));
        // The passport is painted onto a bitmap of the panel's size; only the absence of an
        // exception is checked.
        using (var bmp = new Bitmap(passport.Width, passport.Height))
        using (var g = Graphics.FromImage(bmp))
            Ui.Call(main, "PaintPassport", g, p, 388, 614);

        // The seat window is closed as soon as it opens; its title shows which film the
        // recommendation picked.
        var seen = Ui.OnModal(f => f.Close());
        Ui.Click(Ui.Find<RoundedButton>(main, "Выбрать места"));
        Assert.StartsWith(p.Recommended!.Title + " — выбор мест", seen[0]);
    }

    /// <summary>
    /// Only the G1 ticket at 22:15 counts, since the returned four-seat ticket adds no session,
    /// points, hours or genre; the earned badges follow from that one ticket.
    /// </summary>
    [Fact]
    public void ReturnedTicketsCountForNothingAndBadgesFollowTheRest()
    {
        var u = Ui.NewUser();
        Buy(u, Film(0).Title, "22:15", "G1");
        Buy(u, Film(4).Title, "10:30", "A1", "A2", "A3", "A4").Status = "Возвращён";
        var p = Passport.Build(u);
        Assert.Equal((1, 60), (p.Sessions, p.Points));
        Assert.Equal(Film(0).Minutes / 60.0, p.Hours);
        Assert.Equal((Film(0).Genre, 1), (p.TopGenre, p.TopGenreCount));
        var earned = p.Badges.Where(b => b.Earned).Select(b => b.Title);
        Assert.Equal(["Первый билет", "VIP-вечер", "Сова"], earned);
    }

    /// <summary>
    /// Film(0) has been seen and is excluded. The favourite adds Film(1)'s genre, and the pick is
    /// the top-rated remaining film of either genre.
    /// </summary>
    [Fact]
    public void RecommendationTakesBestUnseenFilmOfTopOrFavouriteGenre()
    {
        var u = Ui.NewUser();
        Buy(u, Film(0).Title, "10:30", "A1");
        u.Favorites.Add(Film(1).Title);
        var p = Passport.Build(u);
        var genres = new[] { Film(0).Genre, Film(1).Genre };
        var best = Storage.Movies.Where(m => genres.Contains(m.Genre) && m.Title != Film(0).Title).Max(m => m.Rating);
        Assert.Contains(p.Recommended!.Genre, genres);
        Assert.Equal(best, p.Recommended.Rating);
        Assert.Equal("Вам нравится жанр «" + p.Recommended.Genre + "»", p.RecommendedWhy);
    }

    [Fact]
    public void NewViewerGetsTopRatedFilmAndTopLevelHasNoNextThreshold()
    {
        var u = Ui.NewUser();
        var p = Passport.Build(u);
        Assert.Equal(("Новичок", 0, 100), (p.LevelName, p.LevelFrom, p.LevelTo));
        Assert.Equal(Storage.Movies.Max(m => m.Rating), p.Recommended!.Rating);
        Assert.Equal("Самый высокий рейтинг среди тех, что вы ещё не смотрели", p.RecommendedWhy);

        // Thirty tickets without seats lift the user to the top level, whose LevelTo of -1 means
        // there is no next threshold, and they earn Завсегдатай.
        for (int i = 0; i < 30; i++) Buy(u, Ui.Unique("f"), "10:30");
        p = Passport.Build(u);
        Assert.Equal(("Легенда зала", 1500, -1), (p.LevelName, p.LevelFrom, p.LevelTo));
        Assert.Contains(p.Badges, b => b.Title == "Завсегдатай" && b.Earned);
    }
}
