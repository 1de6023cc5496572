/*
 * Keeps users, films, tickets, reservations and reviews in one JSON file under the user's
 * application-data folder and loads it into memory on the first use of Storage. Mutating methods
 * change the in-memory lists and then rewrite the whole file; callers that edit the exposed lists
 * directly must call Commit. Passwords are stored as a random 16-byte salt plus a PBKDF2-SHA256
 * hash, and Register, Login and ChangePassword return a user-facing error string or null on
 * success. A seat counts as taken if a ticket that is not refunded holds it or an unexpired
 * reservation holds it, and Reserve refuses to overlap either.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CineBook;

internal static class Storage
{
    private static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CineBook");
    private static readonly string FilePath = Path.Combine(Dir, "data.json");
    /// <summary>
    /// Static fields initialise in textual order, so Dir and FilePath are set before Load runs. An
    /// exception thrown inside Load reaches callers as a TypeInitializationException.
    /// </summary>
    private static readonly Db db = Load();

    // --- Built-in administrator account ------------------------------------
    public const string DefaultAdminLogin = "admin";
    /// <summary>
    /// Password given to the administrator that Load creates. Only its salted hash is written to
    /// the file.
    /// </summary>
    public const string DefaultAdminPassword = "admin123";

    private static Db Load()
    {
        Db? d = null;
        // A missing or invalid file, or one containing JSON null, falls back to an empty database,
        // and the first Write then replaces the file. An invalid one is first copied to
        // data.json.bak; one that cannot even be copied (locked or unreadable) fails the load.
        try { if (File.Exists(FilePath)) d = JsonSerializer.Deserialize<Db>(File.ReadAllText(FilePath)); }
        catch { File.Copy(FilePath, FilePath + ".bak", true); /* corrupted file - kept as data.json.bak, we start over with an empty database */ }
        // A missing file or JSON null leaves d null here, so a fresh database is used.
        d ??= new Db();
        bool changed = false;
        // The flag, not the list's emptiness, decides this, so an administrator who deletes every
        // film does not get the defaults back.
        if (!d.MoviesSeeded)        // films created for the first time; after that they are managed by the administrator
        {
            d.Movies.AddRange(Movie.Defaults());
            d.MoviesSeeded = true;
            changed = true;
        }
        // A one-time step over the film list, recorded as CatalogVersion 1 so it never repeats.
        if (d.CatalogVersion < 1)
        {
            Catalog.Fill(d.Movies);
            d.CatalogVersion = 1;
            changed = true;
        }
        // Guarantees an administrator exists: if all of them were deleted or demoted, a new one is
        // created at the next start.
        if (!d.Users.Any(x => x.IsAdmin))
        {
            // the login "admin" is taken - the administrator gets another login
            string login = d.Users.Any(x => x.Login.Equals(DefaultAdminLogin, StringComparison.OrdinalIgnoreCase))
                           ? "administrator" : DefaultAdminLogin;
            var salt = RandomNumberGenerator.GetBytes(16);
            d.Users.Add(new User { Login = login, Email = "admin@cinebook.local", IsAdmin = true,
                Salt = Convert.ToBase64String(salt), Hash = HashPw(DefaultAdminPassword, salt) });
            changed = true;
        }
        // The file is rewritten only when one of the steps above changed something.
        if (changed) Write(d);
        return d;
    }

    private static void Write(Db d)
    {
        Directory.CreateDirectory(Dir);
        // Every save serialises the entire database, indented.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static void Save() => Write(db);

    /// <summary>Persists the in-memory state if it was modified outside the storage methods (e.g. managed lists in form edits).</summary>
    public static void Commit() => Save();

    private static string HashPw(string pw, byte[] salt)
    {
        // 100,000 iterations of SHA-256 yield a 32-byte key, stored as Base64. These parameters
        // are not stored per user, so changing them makes every existing hash fail to match.
        using var kdf = new Rfc2898DeriveBytes(pw, salt, 100_000, HashAlgorithmName.SHA256);
        return Convert.ToBase64String(kdf.GetBytes(32));
    }

    /// <summary>
    /// "abc123" passes, while "abcdef" and "123456" fail.
    /// </summary>
    private static bool PwOk(string p) => p.Length >= 6 && p.Any(char.IsDigit) && p.Any(char.IsLetter);

    /// <summary>
    /// A mutable list for admin editing; changes persist only after Commit or another save.
    /// </summary>
    public static List<Movie> Movies => db.Movies;
    public static IReadOnlyList<User> Users => db.Users;
    public static IReadOnlyList<Ticket> Tickets => db.Tickets;

    public static string? Register(string login, string email, string p1, string p2, out User? user)
    {
        user = null;
        login = login.Trim(); email = email.Trim();
        // Checks run in order and the first failure is returned. \w also accepts non-Latin letters
        // and underscore.
        if (!Regex.IsMatch(login, @"^\w{3,20}$")) return "Логин: 3–20 символов (буквы, цифры, _)";
        // Blocks any login beginning with "admin" in any case, e.g. "Admin_2".
        if (login.StartsWith(DefaultAdminLogin, StringComparison.OrdinalIgnoreCase)) return "Этот логин зарезервирован";
        if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "Введите корректный email";
        if (!PwOk(p1)) return "Пароль: от 6 символов, буквы и цифры";
        if (p1 != p2) return "Пароли не совпадают";
        // Login and email uniqueness are both case-insensitive.
        if (db.Users.Any(x => x.Login.Equals(login, StringComparison.OrdinalIgnoreCase))) return "Такой логин уже занят";
        if (db.Users.Any(x => x.Email.Equals(email, StringComparison.OrdinalIgnoreCase))) return "Этот email уже зарегистрирован";

        var salt = RandomNumberGenerator.GetBytes(16);
        user = new User { Login = login, Email = email, Salt = Convert.ToBase64String(salt), Hash = HashPw(p1, salt) };
        db.Users.Add(user);
        Save();
        return null;
    }

    public static string? Login(string login, string pw, out User? user)
    {
        user = null;
        login = login.Trim();
        // The password is not trimmed, only the login.
        if (login.Length == 0 || pw.Length == 0) return "Введите логин и пароль";
        var u = db.Users.FirstOrDefault(x => x.Login.Equals(login, StringComparison.OrdinalIgnoreCase));
        // An unknown login and a wrong password give the same message.
        if (u == null) return "Неверный логин или пароль";
        // The hash is recomputed with the stored salt and compared in fixed time.
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(HashPw(pw, Convert.FromBase64String(u.Salt))), Convert.FromBase64String(u.Hash)))
            return "Неверный логин или пароль";
        user = u;
        return null;
    }

    public static string? ChangePassword(User u, string oldPw, string newPw, string newPw2)
    {
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(HashPw(oldPw, Convert.FromBase64String(u.Salt))), Convert.FromBase64String(u.Hash)))
            return "Текущий пароль неверен";
        if (!PwOk(newPw)) return "Новый пароль: от 6 символов, буквы и цифры";
        if (newPw != newPw2) return "Пароли не совпадают";
        // A fresh salt is drawn on every change.
        var salt = RandomNumberGenerator.GetBytes(16);
        u.Salt = Convert.ToBase64String(salt);
        u.Hash = HashPw(newPw, salt);
        Save();
        return null;
    }

    /// <summary>Estimate of password strength: 0 = empty, 1–4 = bar level.</summary>
    public static int PasswordScore(string p)
    {
        // "abc123" scores 1 (length only). "Abcdef12!x" scores 4: length ≥6, length ≥10, mixed
        // case, and a digit with a symbol. Any non-empty password gets at least 1.
        if (p.Length == 0) return 0;
        int s = 0;
        if (p.Length >= 6) s++;
        if (p.Length >= 10) s++;
        if (p.Any(char.IsUpper) && p.Any(char.IsLower)) s++;
        if (p.Any(char.IsDigit) && p.Any(c => !char.IsLetterOrDigit(c))) s++;
        return Math.Min(4, Math.Max(1, s));
    }

    public static void SetAdmin(string login, bool value)
    {
        // Matches the login exactly, case included, and silently ignores unknown logins.
        var u = db.Users.FirstOrDefault(x => x.Login == login);
        if (u == null) return;
        u.IsAdmin = value;
        Save();
    }

    /// <summary>Removes the user together with his tickets.</summary>
    public static void DeleteUser(string login)
    {
        // The user is matched exactly, their tickets case-insensitively.
        db.Users.RemoveAll(x => x.Login == login);
        db.Tickets.RemoveAll(t => t.Login.Equals(login, StringComparison.OrdinalIgnoreCase));
        Save();
    }

    public static void DeleteTicket(string code)
    {
        // Removes every ticket with that code, then saves.
        db.Tickets.RemoveAll(t => t.Code == code);
        Save();
    }

    public static List<Ticket> TicketsOf(string login) => db.Tickets.Where(t => t.Login.Equals(login, StringComparison.OrdinalIgnoreCase)).ToList();

    public static IEnumerable<string> Taken(string movie, string time, DateTime date, string hall = "Зал 1")
    {
        // Expired holds are dropped in memory only; they reach the file with the next save.
        db.Reservations.RemoveAll(r => r.Expires <= DateTime.Now);      // timed out reservations are released
        // Refunded tickets free their seats. Duplicates between tickets and holds are merged.
        return db.Tickets.Where(t => t.Movie == movie && t.Time == time && t.Date.Date == date.Date && t.Hall == hall
                                     && t.Status != "Возвращён")
                         .SelectMany(t => t.Seats)
                         .Concat(db.Reservations.Where(r => r.Movie == movie && r.Time == time && r.Date.Date == date.Date && r.Hall == hall).SelectMany(r => r.Seats))
                         .Distinct()
                         .ToList();
    }

    /// <summary>
    /// Each toggle saves immediately.
    /// </summary>
    public static void ToggleFavorite(User u, string movie) { if (u.Favorites.Contains(movie)) u.Favorites.Remove(movie); else u.Favorites.Add(movie); Save(); }
    public static void ToggleWatchLater(User u, string movie) { if (u.WatchLater.Contains(movie)) u.WatchLater.Remove(movie); else u.WatchLater.Add(movie); Save(); }

    public static void AddReview(Review review)
    {
        // one review for the same film from the same user - we update the existing one
        db.Reviews.RemoveAll(r => r.Login.Equals(review.Login, StringComparison.OrdinalIgnoreCase) && r.Movie == review.Movie);
        db.Reviews.Add(review);
        Save();
    }

    public static double AverageRating(string movie)
    {
        var list = db.Reviews.Where(r => r.Movie == movie).Select(r => r.Rating).ToList();
        // Returns 0 for a film with no reviews.
        return list.Count > 0 ? list.Average() : 0;
    }

    public static List<Review> ReviewsBy(string login) => db.Reviews.Where(r => r.Login.Equals(login, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Newest first.
    /// </summary>
    public static List<Review> ReviewsFor(string movie) => db.Reviews.Where(r => r.Movie == movie).OrderByDescending(r => r.Created).ToList();

    public static void Reserve(Reservation r)
    {
        db.Reservations.RemoveAll(x => x.Expires <= DateTime.Now);
        // Taken also includes still-valid holds, so two users cannot hold the same seat. The error
        // asks the user to refresh the map.
        if (Taken(r.Movie, r.Time, r.Date, r.Hall).Intersect(r.Seats).Any())
            throw new InvalidOperationException("Одно или несколько мест уже заняты. Обновите схему мест.");
        db.Reservations.Add(r);
        Save();
    }

    public static void ReleaseReservation(string id)
    {
        // Saves even if no reservation had that id.
        db.Reservations.RemoveAll(r => r.Id == id);
        Save();
    }

    /// <summary>Refund is possible only before the day of the screening.</summary>
    public static void ReturnTicket(string code, string login)
    {
        // Only the owner's ticket matches; an unknown code or another user's ticket is silently
        // ignored.
        var t = db.Tickets.FirstOrDefault(x => x.Code == code && x.Login.Equals(login, StringComparison.OrdinalIgnoreCase));
        if (t == null) return;
        // A screening today or earlier cannot be refunded; only the date part is compared.
        if (t.Date.Date <= DateTime.Today) throw new InvalidOperationException("Возврат доступен до дня сеанса.");
        // This status string is what Taken excludes, which frees the seats.
        t.Status = "Возвращён";
        Save();
    }

    /// <summary>
    /// Appends and saves. The ticket's seats count as taken from then on.
    /// </summary>
    public static void AddTicket(Ticket t) { db.Tickets.Add(t); Save(); }
}
