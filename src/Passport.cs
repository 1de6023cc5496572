/*
 * Turns a user's tickets and reviews into a viewer passport. It covers points and level, session
 * count, hours watched, top genre, ten badges and one recommended film. Build is the single entry
 * point: it reads tickets, reviews and the catalogue from Storage and recomputes everything into a
 * new PassportInfo on each call. Tickets marked returned are left out of every figure, and tickets
 * are matched to films by title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CineBook
{
    /// <summary>
    /// One achievement: its caption, the requirement text, whether it is earned, and its display
    /// colour.
    /// </summary>
    internal class Badge
    {
        public string Title;
        public string Desc;
        public bool Earned;
        public Color Color;
    }

    // Итоги по билетам — считаются за один проход.
    internal class PassportInfo
    {
        public int Points;
        public string LevelName = "";
        public int LevelIndex;
        /// <summary>
        /// LevelFrom is the current level's threshold. LevelTo is the next level's threshold, or -1
        /// at the top level.
        /// </summary>
        public int LevelFrom, LevelTo;
        public int Sessions;
        public double Hours;
        public string TopGenre = "";
        public int TopGenreCount;
        public List<Badge> Badges = new List<Badge>();
        /// <summary>
        /// Stays null when no catalogue film is left unseen.
        /// </summary>
        public Movie Recommended;
        public string RecommendedWhy = "";
    }

    // Пропуск зрителя: уровни, бейджи и рекомендация по
    // истории покупок.
    internal static class Passport
    {
        // 50 очков за сеанс, 10 за место, 25 за отзыв.
        public static readonly (int From, string Name, Color Color)[] Levels =
        {
            (0,    "Новичок",     Color.FromArgb(150, 150, 178)),
            (100,  "Зритель",     Color.FromArgb(40, 200, 170)),
            (300,  "Киноман",     Color.FromArgb(20, 170, 210)),
            (700,  "Кинокритик",  Color.FromArgb(150, 90, 255)),
            (1500, "Легенда зала", Color.FromArgb(255, 200, 87)),
        };

        public static PassportInfo Build(User u)
        {
            PassportInfo r = new PassportInfo();
            // Tickets with status "Возвращён" are dropped here, so they give no points, hours,
            // genres or badges.
            var tickets = Storage.TicketsOf(u.Login).Where(t => t.Status != "Возвращён").ToList();
            var myReviews = Storage.ReviewsBy(u.Login);

            r.Sessions = tickets.Count;
            // Example: two tickets with 3 and 1 seats plus one review give 2·50 + 4·10 + 25 = 165
            // points.
            r.Points = tickets.Count * 50 + tickets.Sum(t => t.Seats.Count) * 10 + myReviews.Count * 25;

            // Scanning from the highest threshold down stops at the first one reached, so 165
            // gives index 1. Level 0 starts at 0, and points are never negative, so the loop
            // always finds a level.
            for (int i = Levels.Length - 1; i >= 0; i--)
                if (r.Points >= Levels[i].From) { r.LevelIndex = i; break; }
            r.LevelName = Levels[r.LevelIndex].Name;
            r.LevelFrom = Levels[r.LevelIndex].From;
            // For index 1 this is 300. At the last level there is no next threshold, so it is -1.
            r.LevelTo = r.LevelIndex + 1 < Levels.Length ? Levels[r.LevelIndex + 1].From : -1;

            // Maps each title to a film, keeping the first when titles repeat. Tickets whose title
            // is missing from the catalogue add neither minutes nor genre.
            var byTitle = Storage.Movies.GroupBy(m => m.Title)
                .ToDictionary(g => g.Key, g => g.First());
            var genres = new Dictionary<string, int>();
            var counted = new HashSet<string>();
            double minutes = 0;
            // Hours count every session; a genre counts each film once.
            foreach (Ticket t in tickets)
                if (byTitle.TryGetValue(t.Movie, out Movie m))
                {
                    minutes += m.Minutes;
                    // GetValueOrDefault gives 0 for an unseen genre, so a genre's first film sets
                    // its count to 1.
                    if (counted.Add(m.Title)) genres[m.Genre] = genres.GetValueOrDefault(m.Genre) + 1;
                }
            r.Hours = minutes / 60.0;
            if (genres.Count > 0)
            {
                // The highest count wins, and equal counts fall back to the genre name in sorted
                // order, so the choice does not depend on dictionary order.
                var top = genres.OrderByDescending(x => x.Value).ThenBy(x => x.Key).First();
                r.TopGenre = top.Key;
                r.TopGenreCount = top.Value;
            }

            // Бейджи.
            r.Badges.Add(new Badge { Title = "Первый билет", Desc = "Купите свой первый билет",
                Earned = tickets.Count >= 1, Color = Theme.Accent });
            r.Badges.Add(new Badge { Title = "Завсегдатай", Desc = "5 сеансов",
                Earned = tickets.Count >= 5, Color = Color.FromArgb(40, 200, 170) });
            r.Badges.Add(new Badge { Title = "С компанией", Desc = "Заказ на 4+ места",
                Earned = tickets.Any(t => t.Seats.Count >= 4), Color = Color.FromArgb(255, 175, 60) });
            r.Badges.Add(new Badge { Title = "VIP-вечер", Desc = "Хотя бы одно VIP-место",
                Earned = tickets.Any(t => t.Seats.Any(SeatMap.IsVip)), Color = Theme.Gold });
            // Compares against the exact text of the last show time.
            r.Badges.Add(new Badge { Title = "Сова", Desc = "Сеанс в 22:15",
                Earned = tickets.Any(t => t.Time == "22:15"), Color = Color.FromArgb(124, 92, 255) });
            // Earned only with at least one kept ticket in each of the three named halls.
            r.Badges.Add(new Badge { Title = "Все залы", Desc = "Побывайте в Зале 1, Зале 2 и IMAX",
                Earned = new[] { "Зал 1", "Зал 2", "Зал IMAX" }.All(h => tickets.Any(t => t.Hall == h)),
                Color = Color.FromArgb(20, 170, 210) });
            r.Badges.Add(new Badge { Title = "Критик", Desc = "3 отзыва",
                Earned = myReviews.Count >= 3, Color = Color.FromArgb(240, 60, 60) });
            r.Badges.Add(new Badge { Title = "Фанат жанра", Desc = "3 фильма одного жанра",
                Earned = r.TopGenreCount >= 3, Color = Color.FromArgb(150, 90, 255) });
            // Counts favourites as stored, whether or not they are in the catalogue.
            r.Badges.Add(new Badge { Title = "Коллекционер", Desc = "5 фильмов в избранном",
                Earned = u.Favorites.Count >= 5, Color = Color.FromArgb(255, 60, 140) });
            r.Badges.Add(new Badge { Title = "Марафонец", Desc = "10 часов в кино",
                Earned = r.Hours >= 10, Color = Color.FromArgb(40, 200, 170) });

            // Рекомендация: любимый жанр и ещё не виденное избранное.
            var seen = new HashSet<string>(tickets.Select(t => t.Movie));
            // The top genre comes first, then the genre of each favourite found in the catalogue.
            // Repeats do no harm because the list is only used with Contains.
            var wantedGenres = new List<string>();
            if (r.TopGenre.Length > 0) wantedGenres.Add(r.TopGenre);
            wantedGenres.AddRange(u.Favorites.Where(byTitle.ContainsKey).Select(f => byTitle[f].Genre));
            // Any film with a kept ticket counts as seen, matched by title.
            var candidates = Storage.Movies.Where(m => !seen.Contains(m.Title)).ToList();
            // Takes the highest-rated unseen film in a wanted genre. OrderByDescending is stable,
            // so equal ratings keep catalogue order.
            var pick = candidates.Where(m => wantedGenres.Contains(m.Genre))
                .OrderByDescending(m => m.Rating).FirstOrDefault();
            if (pick != null)
                r.RecommendedWhy = "Вам нравится жанр «" + pick.Genre + "»";
            else
            {
                // Fallback: the highest-rated unseen film of any genre. With everything seen, pick
                // stays null and the reason stays empty.
                pick = candidates.OrderByDescending(m => m.Rating).FirstOrDefault();
                if (pick != null) r.RecommendedWhy = "Самый высокий рейтинг среди тех, что вы ещё не смотрели";
            }
            r.Recommended = pick;
            return r;
        }
    }
}
