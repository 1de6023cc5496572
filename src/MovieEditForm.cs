/*
 * Shows a modal dialog that edits a given Movie in place. It fills the inputs from the movie and
 * lets two buttons pick poster colours through ColorDialog. A Paint handler redraws a poster
 * preview from the current title and colours. Save validates the fields in order and stops at the
 * first failure with a message in the error label. Only when every check passes does it write into
 * the movie and set DialogResult.OK. Cancel sets DialogResult.Cancel and leaves the movie as it
 * was.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CineBook
{
    // Диалог добавления и редактирования фильма (панель «Я — администратор»).
    internal class MovieEditForm : Form
    {
        /// <summary>
        /// The object being edited. Save mutates it directly, and the duplicate-title check
        /// excludes it by reference.
        /// </summary>
        private readonly Movie movie;
        private readonly RoundedInput inTitle = new RoundedInput { Width = 400, Placeholder = "Название" };
        private readonly RoundedInput inGenre = new RoundedInput { Width = 400, Placeholder = "Жанр" };
        private readonly RoundedInput inMin = new RoundedInput { Width = 190, Placeholder = "120" };
        private readonly RoundedInput inRating = new RoundedInput { Width = 190, Placeholder = "7.5" };
        private readonly RoundedInput inPrice = new RoundedInput { Width = 190, Placeholder = "450" };
        private readonly RoundedInput inDesc = new RoundedInput { Width = 400, Placeholder = "Краткое описание" };
        private readonly RoundedInput inTrailer = new RoundedInput { Width = 400, Placeholder = "https://..." };
        private readonly Label err;
        /// <summary>
        /// These are working copies of the poster colours. The movie receives them only in a
        /// successful Save, so colours picked before Cancel are lost.
        /// </summary>
        private Color c1, c2;
        private readonly RoundedButton btnC1 = new RoundedButton
        { Text = "Цвет 1", Width = 92, Height = 46, Font = Theme.F(9.5f, FontStyle.Bold) };
        private readonly RoundedButton btnC2 = new RoundedButton
        { Text = "Цвет 2", Width = 92, Height = 46, Font = Theme.F(9.5f, FontStyle.Bold) };

        public MovieEditForm(Movie m)
        {
            movie = m;
            c1 = m.C1;
            c2 = m.C2;
            // An empty title marks a new film, and that chooses the window caption.
            Text = m.Title.Length == 0 ? "Новый фильм" : "Редактирование фильма";
            ClientSize = new Size(780, 544);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Theme.Panel;
            DoubleBuffered = true;

            inTitle.Box.Text = m.Title;
            inGenre.Box.Text = m.Genre;
            inMin.Box.Text = m.Minutes.ToString();
            // Invariant culture writes a dot, e.g. "7.9". Save reads the text back after turning
            // commas into dots.
            inRating.Box.Text = m.Rating.ToString("0.0", CultureInfo.InvariantCulture);
            // The price is shown without decimals. Save also keeps only the rounded value.
            inPrice.Box.Text = m.Price.ToString("0");
            inDesc.Box.Text = m.Description;
            inTrailer.Box.Text = m.TrailerUrl ?? "";

            // Each Field puts its caption at (x, y) and the input 20 px lower. Rows are 70 px
            // apart and the second column starts at x = 242.
            Field("Название", inTitle, 32, 24);
            Field("Жанр", inGenre, 32, 94);
            Field("Длительность, мин", inMin, 32, 164);
            Field("Рейтинг (0–10)", inRating, 242, 164);
            Field("Цена билета", inPrice, 32, 234);
            Controls.Add(Theme.Lbl("Цвета постера", 9, Theme.Muted, FontStyle.Regular,
                new Rectangle(242, 234, 190, 18), ContentAlignment.TopLeft));
            btnC1.Location = new Point(242, 254);
            btnC2.Location = new Point(340, 254);
            Controls.Add(btnC1);
            Controls.Add(btnC2);
            Field("Ссылка на трейлер (необязательно)", inTrailer, 32, 304);
            Field("Описание", inDesc, 32, 374);
            // Colours both buttons with the initial colours before the dialog appears.
            UpdateColorButtons();

            // Pick takes the field by ref, so the chosen colour lands in c1 or c2 directly. The
            // buttons and preview refresh only when the dialog returned OK.
            btnC1.Click += (_, _) => { if (Pick(ref c1)) UpdateColorButtons(); };
            btnC2.Click += (_, _) => { if (Pick(ref c2)) UpdateColorButtons(); };
            // Invalidating makes the Paint handler redraw the preview with the new title as the
            // user types.
            inTitle.Box.TextChanged += delegate { Invalidate(); };

            // The error label stays blank until Save rejects an input. Each rejection replaces the
            // previous text.
            err = Theme.Lbl("", 9.5f, Theme.Accent, FontStyle.Regular,
                new Rectangle(32, 444, 400, 24), ContentAlignment.MiddleLeft);
            Controls.Add(err);

            var save = new RoundedButton { Text = "Сохранить", Width = 190, Height = 50, Location = new Point(32, 472) };
            var cancel = new RoundedButton
            { Text = "Отмена", Width = 190, Height = 50, Location = new Point(242, 472), Outline = true };
            save.Click += delegate { Save(); };
            // Setting DialogResult on a modal form closes it. On this path the movie is never
            // changed.
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
            Controls.Add(save);
            Controls.Add(cancel);

            // Живой предпросмотр постера справа.
            Paint += delegate (object _, PaintEventArgs e)
            {
                Theme.Smooth(e.Graphics);
                // A throwaway Movie carrying only the title and colours is built on every paint
                // for Posters.Draw. It is never stored.
                var preview = new Movie { Title = inTitle.Value, C1 = c1, C2 = c2 };
                Posters.Draw(e.Graphics, preview, new RectangleF(500, 40, 240, 330), 18);
                // The font is disposed after each paint. An empty title shows the "Предпросмотр"
                // caption instead.
                using (Font fn = Theme.F(12, FontStyle.Bold))
                    Theme.Draw(e.Graphics, inTitle.Value.Length == 0 ? "Предпросмотр" : inTitle.Value, fn,
                        Theme.Text, new RectangleF(500, 382, 240, 28),
                        StringAlignment.Center, StringAlignment.Center, false);
            };
        }

        /// <summary>
        /// The caption label is as wide as its input, and the input is placed 20 px below the
        /// caption's top.
        /// </summary>
        private void Field(string caption, RoundedInput input, int x, int y)
        {
            Controls.Add(Theme.Lbl(caption, 9, Theme.Muted, FontStyle.Regular,
                new Rectangle(x, y, input.Width, 18), ContentAlignment.TopLeft));
            input.Location = new Point(x, y + 20);
            Controls.Add(input);
        }

        /// <summary>
        /// When the dialog is not confirmed, it returns false and leaves c unchanged. FullOpen
        /// shows the custom-colour section at once.
        /// </summary>
        private bool Pick(ref Color c)
        {
            using (var d = new ColorDialog { Color = c, FullOpen = true })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return false;
                c = d.Color;
                return true;
            }
        }

        /// <summary>
        /// Each button gets one colour for both its C1 and C2. The form is then invalidated so the
        /// preview shows the change too.
        /// </summary>
        private void UpdateColorButtons()
        {
            btnC1.C1 = c1;
            btnC1.C2 = c1;
            btnC1.Invalidate();
            btnC2.C1 = c2;
            btnC2.C2 = c2;
            btnC2.Invalidate();
            Invalidate();
        }

        /// <summary>
        /// Nothing is assigned to the movie until every check has passed, so a rejected save never
        /// leaves it half-updated.
        /// </summary>
        private void Save()
        {
            string title = inTitle.Value.Trim();
            // Requires at least 2 characters after trimming.
            if (title.Length < 2) { err.Text = "Введите название фильма"; return; }
            // Excluding the edited movie by reference lets it keep its own title. Case is ignored,
            // so "abc" clashes with "ABC".
            if (Storage.Movies.Any(x => x != movie && x.Title.Equals(title, StringComparison.OrdinalIgnoreCase)))
            { err.Text = "Фильм с таким названием уже есть"; return; }
            // Accepts whole minutes only, from 20 to 500 inclusive. "90.5" fails TryParse.
            if (!int.TryParse(inMin.Value.Trim(), out int minutes) || minutes < 20 || minutes > 500)
            { err.Text = "Длительность: число от 20 до 500"; return; }
            // With the comma replaced, "7,5" parses as 7.5. The bounds 0 and 10 themselves are
            // accepted.
            if (!double.TryParse(inRating.Value.Trim().Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out double rating) || rating < 0 || rating > 10)
            { err.Text = "Рейтинг: число от 0 до 10"; return; }
            // The price must round to at least 1. Math.Round on a decimal rounds halves to even,
            // so 0.5 becomes 0 and is rejected, while 0.6 becomes 1.
            if (!decimal.TryParse(inPrice.Value.Trim().Replace(',', '.'),
                NumberStyles.Number, CultureInfo.InvariantCulture, out decimal price) || Math.Round(price) <= 0)
            { err.Text = "Цена: положительное число"; return; }
            // An empty link is allowed. Anything else must parse as an absolute URI whose scheme
            // is http or https.
            string trailer = inTrailer.Value.Trim();
            if (trailer.Length > 0 &&
                (!Uri.TryCreate(trailer, UriKind.Absolute, out Uri u) ||
                 (u.Scheme != "http" && u.Scheme != "https")))
            { err.Text = "Ссылка на трейлер: http:// или https://"; return; }

            movie.Title = title;
            movie.TrailerUrl = trailer;
            // A blank genre is stored as "Кино".
            movie.Genre = inGenre.Value.Trim().Length == 0 ? "Кино" : inGenre.Value.Trim();
            movie.Minutes = minutes;
            movie.Rating = rating;
            // The stored price is the rounded value checked above, e.g. 449.6 becomes 450.
            movie.Price = Math.Round(price);
            movie.Description = inDesc.Value.Trim();
            movie.C1 = c1;
            movie.C2 = c2;
            // Closes the dialog with OK. The form itself writes nothing to Storage.
            DialogResult = DialogResult.OK;
        }
    }
}
