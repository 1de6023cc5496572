using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CineBook.Tests;

/// <summary>Shared test helpers: a temporary data folder, new users and driving the forms.</summary>
internal static class Ui
{
    // Storage reads ApplicationData once, on first use; under Mono it comes from XDG_CONFIG_HOME.
    [ModuleInitializer]
    internal static void UseTempDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "cinebook-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        if (!Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(dir))
            throw new InvalidOperationException("The tests would touch the real data file.");
    }

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    public static User NewUser()
    {
        string login = Unique("u");
        Assert.Null(Storage.Register(login, login + "@test.io", "abc123", "abc123", out var u));
        return u!;
    }

    /// <summary>Stores a paid ticket, as a purchase in the seat window does.</summary>
    public static Ticket Sold(string login, string film, DateTime date, string time, params string[] seats)
    {
        var t = new Ticket { Code = Unique("T"), Login = login, Movie = film, Time = time, Date = date, Seats = [.. seats], Total = 100, Purchased = DateTime.Now };
        Storage.AddTicket(t);
        return t;
    }

    public static User Admin => Storage.Users.First(u => u.IsAdmin);

    public static IEnumerable<T> All<T>(Control root) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            if (c is T t) yield return t;
            foreach (var d in All<T>(c)) yield return d;
        }
    }

    public static T Find<T>(Control root, string text) where T : Control => All<T>(root).Single(c => c.Text == text);

    /// <summary>Raises Click as a mouse click would (the custom controls are not Buttons).</summary>
    public static void Click(Control c) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(c, [EventArgs.Empty]);

    /// <summary>Opens the control's context menu as a right click does (WM_CONTEXTMENU).</summary>
    public static void ContextMenu(Control c) =>
        typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(c, [Message.Create(c.Handle, 0x007B, c.Handle, IntPtr.Zero)]);

    public static object? Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, args);

    /// <summary>
    /// Runs act on each modal window the code opens next (dialogs and message boxes), in turn.
    /// Returns the texts of the windows it saw.
    /// </summary>
    public static List<string> OnModal(params Action<Form>[] acts)
    {
        var seen = new List<string>();
        int next = 0;
        Form? last = null;
        var t = new System.Windows.Forms.Timer { Interval = 50 };
        t.Tick += (_, _) =>
        {
            var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
            if (f == null || f == last) return;
            last = f;
            // Mono's message box paints its text, which it keeps in a field.
            var message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
            seen.Add(f.Text + ": " + message + string.Join(" | ", All<Control>(f).Select(c => c.Text).Where(s => s.Length > 0)));
            var act = acts[next++];
            if (next == acts.Length) { t.Stop(); t.Dispose(); }
            act(f);
        };
        t.Start();
        return seen;
    }

    /// <summary>Types a full path into Mono's open or save dialog and accepts it.</summary>
    public static Action<Form> PickFile(string path) => f =>
    {
        All<ComboBox>(f).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        All<Button>(f).First(b => b.Text is "Open" or "Save").PerformClick();
    };

    public static readonly Action<Form> Yes = f => f.DialogResult = DialogResult.Yes;
    public static readonly Action<Form> Ok = f => f.DialogResult = DialogResult.OK;
}
