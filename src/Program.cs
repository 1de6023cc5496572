namespace CineBook;

internal static class Program
{
    // Вход или регистрация, затем главное окно; отмена входа закрывает программу.
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        User? user;
        using (var auth = new AuthForm())
        {
            if (auth.ShowDialog() != DialogResult.OK) return;
            user = auth.Result;
        }
        Application.Run(new MainForm(user!));
    }
}
