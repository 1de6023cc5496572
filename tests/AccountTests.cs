/*
 * Tests account handling in two ways: through the sign-in window and the cabinet page, and
 * directly through Storage's Register, Login, ChangePassword and PasswordScore and its private
 * Load. Every test shares Storage's state and the temporary data folder that Ui sets up, so each
 * test makes its own logins with Ui.Unique. Forms are driven by finding controls by their text and
 * raising Click through Ui. The tests run one at a time because Ui turns off parallel runs.
 */
namespace CineBook.Tests;

public class AccountTests
{
    // Job 2: the "Регистрация" tab of the sign-in window.
    [Fact]
    public void RegisterTabCreatesAccountAfterRefusingBadInput()
    {
        using var auth = new AuthForm();
        Ui.Click(Ui.Find<Label>(auth, "Регистрация"));
        // Ui.All walks the control tree depth first, so this index order holds only while the
        // inputs stay in this layout.
        var boxes = Ui.All<RoundedInput>(auth).ToList(); // login, email, password, repeat
        var submit = Ui.Find<RoundedButton>(auth, "Зарегистрироваться");
        string login = Ui.Unique("reg");
        boxes[0].Box.Text = login;
        boxes[1].Box.Text = login + "@mail.ru";
        boxes[2].Box.Text = "abc123";
        boxes[3].Box.Text = "abc124";
        // The bar scores abc123 as 1, yet the same password is accepted below, so a low score does
        // not block registration.
        Assert.Equal(1, Ui.All<StrengthBar>(auth).Single().Score);
        Ui.Click(submit);
        // A mismatched repeat leaves Result null and shows the error label without closing the
        // form.
        Assert.Null(auth.Result);
        Assert.Contains(Ui.All<Label>(auth), l => l.Text == "Пароли не совпадают");

        boxes[3].Box.Text = "abc123";
        Ui.Click(submit);
        Assert.Equal(DialogResult.OK, auth.DialogResult);
        Assert.Equal(login, auth.Result!.Login);
        // Login returns null on success and an error text otherwise, so the new account is already
        // stored.
        Assert.Null(Storage.Login(login, "abc123", out _));
    }

    // Job 3: the "Вход" tab, with the administrator that Storage creates on first start.
    [Fact]
    public void SignInTabRefusesWrongPasswordThenOpensBuiltInAdmin()
    {
        using var auth = new AuthForm();
        auth.Show();
        var boxes = Ui.All<RoundedInput>(auth).ToList();
        var submit = Ui.Find<RoundedButton>(auth, "Войти");
        // Index 2 is filled as the password box, matching the register test's order.
        boxes[0].Box.Text = Storage.DefaultAdminLogin;
        boxes[2].Box.Text = "wrong1";
        Ui.Click(submit);
        Assert.Null(auth.Result);
        var err = Ui.All<Label>(auth).Single(l => l.Text == "Неверный логин или пароль");
        // The error must sit below the password box and end above the button, so it overlaps
        // neither.
        Assert.InRange(err.Top, boxes[2].Bottom, submit.Top - err.Height);

        boxes[2].Box.Text = Storage.DefaultAdminPassword;
        Ui.Click(submit);
        Assert.True(auth.Result!.IsAdmin);
    }

    [Fact]
    public void DamagedDataFileIsKeptAsBakAndLoadStartsOverWithTheAdmin()
    {
        // Committing first makes sure the file exists; the finally block commits again to write
        // the in-memory data back over the damaged text.
        Storage.Commit();
        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CineBook", "data.json");
        const string damaged = "{\"Users\":[{\"Login\":\"keepme\"";
        File.WriteAllText(file, damaged);
        try
        {
            // Load is private and static, so it is reached through reflection.
            var load = typeof(Storage).GetMethod("Load", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
            var db = (Db)load.Invoke(null, null)!;
            // The unreadable text is kept unchanged in data.json.bak.
            Assert.Equal(damaged, File.ReadAllText(file + ".bak"));
            Assert.Equal(Storage.DefaultAdminLogin, db.Users.Single(u => u.IsAdmin).Login);
        }
        finally { Storage.Commit(); }
    }

    [Fact]
    public void RegisterRulesInTheirOrder()
    {
        string login = Ui.Unique("r"), email = login + "@test.io";
        // The wrapper drops the out user, since only the message matters here.
        string? Reg(string l, string e, string p1, string p2) => Storage.Register(l, e, p1, p2, out _);
        // Each call breaks exactly one rule and keeps the others valid, so the message shows which
        // rule is checked first.
        Assert.Equal("Логин: 3–20 символов (буквы, цифры, _)", Reg("a b", email, "abc123", "abc123"));
        Assert.Equal("Этот логин зарезервирован", Reg("Admin_2", email, "abc123", "abc123"));
        Assert.Equal("Введите корректный email", Reg(login, "no-at.ru", "abc123", "abc123"));
        Assert.Equal("Пароль: от 6 символов, буквы и цифры", Reg(login, email, "12345678", "12345678"));
        // Surrounding spaces are trimmed, and this registration sets up the duplicate checks that
        // follow.
        Assert.Null(Reg(" " + login + " ", email, "abc123", "abc123"));
        // Login and email duplicates are found regardless of case.
        Assert.Equal("Такой логин уже занят", Reg(login.ToUpperInvariant(), "other@test.io", "abc123", "abc123"));
        Assert.Equal("Этот email уже зарегистрирован", Reg(Ui.Unique("r"), email.ToUpperInvariant(), "abc123", "abc123"));
    }

    [Fact]
    public void LoginTrimsAndIgnoresCaseButNeedsBothFields()
    {
        var u = Ui.NewUser();
        // A login made only of spaces counts as empty.
        Assert.Equal("Введите логин и пароль", Storage.Login("  ", "abc123", out _));
        Assert.Equal("Неверный логин или пароль", Storage.Login(Ui.Unique("nobody"), "abc123", out _));
        Assert.Null(Storage.Login(" " + u.Login.ToUpperInvariant() + " ", "abc123", out var same));
        // Login hands back the same User object that Register stored.
        Assert.Same(u, same);
    }

    [Fact]
    public void PasswordScoreIsAtLeastOneAndAtMostFour()
    {
        // An empty password scores 0, so the lower bound of one holds only for non-empty input.
        Assert.Equal(0, Storage.PasswordScore(""));
        Assert.Equal(1, Storage.PasswordScore("ab"));
        Assert.Equal(4, Storage.PasswordScore("Abcdef12!x"));
    }

    // Job 11: change of password on the "Кабинет" page.
    [Fact]
    public void CabinetChangesPasswordOnlyWithTheCurrentOne()
    {
        var u = Ui.NewUser();
        using var main = new MainForm(u);
        Ui.Click(Ui.Find<NavItem>(main, "Кабинет"));
        var boxes = Ui.All<RoundedInput>(main).ToList(); // current, new, repeat
        var change = Ui.Find<RoundedButton>(main, "Сменить пароль");
        boxes[0].Box.Text = "wrong1";
        boxes[1].Box.Text = boxes[2].Box.Text = "newpw42";
        Ui.Click(change);
        Assert.Contains(Ui.All<Label>(main), l => l.Text == "Текущий пароль неверен");

        boxes[0].Box.Text = "abc123";
        Ui.Click(change);
        Assert.Contains(Ui.All<Label>(main), l => l.Text == "Пароль изменён");
        // On success, all three boxes are cleared.
        Assert.All(boxes, b => Assert.Equal("", b.Value));
        Assert.Null(Storage.Login(u.Login, "newpw42", out _));
        Assert.NotNull(Storage.Login(u.Login, "abc123", out _));
    }

    [Fact]
    public void ChangePasswordChecksTheNewOneAndKeepsPbkdf2Sha256Hashes()
    {
        // PBKDF2-SHA256, 100,000 rounds, 32 bytes of "abc123" with the salt 0..15.
        var u = new User { Salt = "AAECAwQFBgcICQoLDA0ODw==", Hash = "o4smm6zo68ovjIIyoTeH0Ugda/ktCMpQ7yVeJFoEM34=" };
        // Even with the right current password, a letters-only new password is refused.
        Assert.Equal("Новый пароль: от 6 символов, буквы и цифры", Storage.ChangePassword(u, "abc123", "abcdef", "abcdef"));
        Assert.Equal("Пароли не совпадают", Storage.ChangePassword(u, "abc123", "abc999", "abc998"));
        Assert.Null(Storage.ChangePassword(u, "abc123", "abc999", "abc999"));
        // A successful change replaces the salt as well as the hash.
        Assert.NotEqual("AAECAwQFBgcICQoLDA0ODw==", u.Salt);
    }
}
