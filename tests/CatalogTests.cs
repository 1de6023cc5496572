/*
 * Checks what a user sees outside booking: the navigation for admins and plain users, and the
 * catalogue cards against Movie.All with the genre top-up done by Catalog.Fill. It also covers the
 * genre-driven trailer animation, the card menu for favourites and watch-later, and reviews with
 * their average. Forms are built directly, their controls are found through Ui, and the shared
 * Storage sits behind them.
 */
namespace CineBook.Tests;

public class CatalogTests
{
    // Job 1: the main window the program opens after sign-in.
    [Fact]
    public void MainWindowShowsCatalogueAndAdminSectionOnlyToAdmins()
    {
        using var main = new MainForm(Ui.Admin);
        Assert.Equal(["Афиша", "Мои билеты", "Кабинет", "Администратор"], Ui.All<NavItem>(main).Select(n => n.Text));
        Ui.Click(Ui.Find<NavItem>(main, "Администратор"));
        Assert.Single(Ui.All<AdminPage>(main));

        using var plain = new MainForm(Ui.NewUser());
        Assert.DoesNotContain(Ui.All<NavItem>(plain), n => n.Text == "Администратор");
    }

    // Job 4: the catalogue holds the built-in films and every genre topped up to PerGenre.
    [Fact]
    public void CatalogueShowsEveryFilmWithEachGenreToppedUp()
    {
        using var main = new MainForm(Ui.NewUser());
        // Cards appear in the same order as Movie.All.
        Assert.Equal(Movie.All.Select(m => m.Title), Ui.All<MovieCard>(main).Select(c => c.Item.Title));
        Assert.All(Movie.Defaults(), d => Assert.Contains(Movie.All, m => m.Title == d.Title));

        var list = Movie.Defaults();
        // The extra film's title is in upper case; the case-insensitive Distinct below shows Fill
        // adds no title that differs from it only in case.
        list.Add(new Movie { Title = "ХРОНИКИ ПОСЛЕДНЕЙ ЗВЕЗДЫ", Genre = "Фантастика" });
        int added = Catalog.Fill(list);
        // The assertion takes 7 as the list size before Fill, the defaults plus the extra film, so
        // added equals the list's growth.
        Assert.Equal(list.Count - 7, added);
        Assert.All(list.GroupBy(m => m.Genre), g => Assert.Equal(Catalog.PerGenre, g.Count()));
        Assert.Equal(list.Count, list.Select(m => m.Title).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        // A second Fill on an already full list adds nothing.
        Assert.Equal(0, Catalog.Fill(list));
    }

    // Job 5: the trailer draws each genre's particles and links out only when a link is set.
    [Fact]
    public void TrailerAnimatesEveryParticleKindAndOffersLinkOnlyWhenSet()
    {
        // Вестерн maps to kind 0 like Фэнтези, and it shares its taglines with Мюзикл.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 0 }, new[] { "Фэнтези", "Ужасы", "Военный", "Анимация", "Документальный", "Вестерн" }.Select(Catalog.ParticleKind));
        Assert.Equal(Catalog.TaglinesFor("Вестерн"), Catalog.TaglinesFor("Мюзикл"));
        foreach (string genre in new[] { "Фэнтези", "Ужасы", "Военный", "Анимация", "Документальный" })
        {
            var m = new Movie { Title = "Трейлер " + genre, Genre = genre, TrailerUrl = genre == "Ужасы" ? "https://example.com/t" : "" };
            using var f = new TrailerForm(m);
            using var bmp = new Bitmap(f.ClientSize.Width, f.ClientSize.Height);
            using var g = Graphics.FromImage(bmp);
            // Two hundred steps move the particles before one frame is painted off-screen. Only
            // the Ужасы film has a link, so only its window gets the watch button.
            for (int i = 0; i < 200; i++) Ui.Call(f, "Step");
            Ui.Call(f, "OnPaint", new PaintEventArgs(g, f.ClientRectangle));
            Assert.Equal(genre == "Ужасы", Ui.All<RoundedButton>(f).Any(b => b.Text == "Смотреть трейлер"));
        }
    }

    // Job 9: the card's right-click menu toggles favourites and watch-later.
    [Fact]
    public void CardMenuTogglesFavouriteAndWatchLater()
    {
        var u = Ui.NewUser();
        using var main = new MainForm(u);
        main.Show();
        var card = Ui.All<MovieCard>(main).ElementAt(2);
        var menu = card.ContextMenuStrip!;
        var fav = (ToolStripMenuItem)menu.Items[0];
        // Choose opens the menu, clicks one item and closes it again, as a user would.
        void Choose(int item) { Ui.ContextMenu(card); menu.Items[item].PerformClick(); menu.Close(); }

        Choose(0);
        Choose(1);
        // The menu is opened again so that fav.Checked is read in the state shown to the user.
        Ui.ContextMenu(card);
        Assert.True(fav.Checked);
        menu.Close();
        Assert.Equal([card.Item.Title], u.Favorites);
        Assert.Equal([card.Item.Title], u.WatchLater);

        // Choosing favourites a second time removes the film but leaves watch-later alone.
        Choose(0);
        Assert.Empty(u.Favorites);
        Assert.Single(u.WatchLater);
    }

    // Job 10: the review window stores a review and shows the film's average.
    [Fact]
    public void ReviewWindowStoresReviewAndShowsAverage()
    {
        var film = new Movie { Title = Ui.Unique("Фильм ") };
        var me = Ui.NewUser();
        // Another user's review rated 6 is stored first, so the form opens with it already listed.
        Storage.AddReview(new Review { Login = Ui.NewUser().Login, Movie = film.Title, Rating = 6, Text = "Неплохо" });
        using var f = new ReviewForm(me, film);
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "Неплохо");
        // SelectedIndex 9 must give a rating of 10, since (6 + 10) / 2 yields the 8.0 average
        // expected below.
        Ui.All<ComboBox>(f).Single().SelectedIndex = 9;
        Ui.All<TextBox>(f).Single(t => t.Multiline).Text = "Отлично";
        Ui.Click(Ui.Find<RoundedButton>(f, "Оставить отзыв"));

        Assert.Contains(Ui.All<Label>(f), l => l.Text == $"Средняя оценка {8.0:0.0} из 10 · отзывов: 2");
        Assert.Contains(Ui.All<Label>(f), l => l.Text == "Отлично");
        // One review earns a user with no tickets 25 passport points.
        Assert.Equal(25, Passport.Build(me).Points);
    }

    /// <summary>
    /// A second review by the same login in another case replaces the first, so one review with
    /// rating 8 remains; a film with no reviews averages 0.
    /// </summary>
    [Fact]
    public void OneReviewPerUserAndFilmWhateverTheLoginCase()
    {
        string film = Ui.Unique("f"), other = Ui.Unique("f");
        Assert.Equal(0, Storage.AverageRating(film));
        Storage.AddReview(new Review { Login = "Olga", Movie = film, Rating = 4 });
        Storage.AddReview(new Review { Login = "olga", Movie = film, Rating = 8 });
        Storage.AddReview(new Review { Login = "OLGA", Movie = other, Rating = 2 });
        Assert.Single(Storage.ReviewsFor(film));
        Assert.Equal(8, Storage.AverageRating(film));
        Assert.Equal(2, Storage.ReviewsBy("olga").Count(r => r.Movie == film || r.Movie == other));
    }
}
