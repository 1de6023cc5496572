namespace CineBook;

using System.Drawing.Drawing2D;

// «Билет»: полоска-постер слева, перфорированный разрыв, информация и штрих-код с шагом по коду.
internal class TicketCard : Control
{
    private readonly Ticket t;
    private readonly Movie m;

    public TicketCard(Ticket ticket)
    {
        t = ticket;
        m = Movie.All.FirstOrDefault(x => x.Title == ticket.Movie) ?? new Movie
        {
            Title = ticket.Movie, C1 = Color.FromArgb(90, 90, 140), C2 = Color.FromArgb(30, 30, 60)
        };
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        Size = new Size(620, 160);
        BackColor = Theme.Bg;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);

        // Корпус билета — скруглённый прямоугольник, постер слева поверх него.
        using (var card = Theme.Round(new RectangleF(2, 2, Width - 4, Height - 4), 20))
        using (var cb = new SolidBrush(Theme.Card))
            g.FillPath(cb, card);
        Posters.Draw(g, m, new RectangleF(14, 14, 110, Height - 28), 14);

        // Перфорация и выемки на линии разреза, как у печатного билета.
        float x = Width - 180;
        using (var pen = new Pen(Theme.Border, 1.5f) { DashStyle = DashStyle.Dash })
            g.DrawLine(pen, x, 20, x, Height - 20);
        using (var hole = new SolidBrush(Theme.Bg))
        {
            // These circles are centred on the top and bottom edges and filled with the background
            // colour, so they read as notches cut from the card.
            g.FillEllipse(hole, x - 12, -12, 24, 24);
            g.FillEllipse(hole, x - 12, Height - 12, 24, 24);
        }

        using (var f = Theme.F(14.5f, FontStyle.Bold))
            Theme.Draw(g, t.Movie, f, Theme.Text, new RectangleF(140, 20, x - 156, 28));
        using (var f = Theme.F(10.5f, FontStyle.Regular))
        {
            Theme.Draw(g, $"{t.Date:d MMMM} · {t.Time}", f, Theme.Gold, new RectangleF(140, 52, x - 156, 22));
            Theme.Draw(g, "Места: " + string.Join(", ", t.Seats), f, Theme.Text, new RectangleF(140, 78, x - 156, 40), StringAlignment.Near, StringAlignment.Near, true);
            using var fn = Theme.F(9, FontStyle.Regular);
            Theme.Draw(g, $"Куплено {t.Purchased:dd.MM.yyyy HH:mm}", fn, Theme.Muted, new RectangleF(140, Height - 38, x - 156, 20));
        }

        // Штрих-код: детерминированный набор полос, шаг и ширина — из кода билета, не случайно.
        int seed = 7;
        // Multiplying by 131 and adding each character gives the same bars for the same code;
        // overflow wraps silently.
        foreach (char c in t.Code) seed = seed * 131 + c;
        var rnd = new Random(seed);
        // Antialiasing is turned off so the bars keep crisp edges; it is turned back on after the
        // loop for the text that follows.
        g.SmoothingMode = SmoothingMode.None;
        using (var bar = new SolidBrush(Theme.Text))
        {
            float bx = x + 22;
            while (bx < Width - 24)
            {
                // Each bar is 1, 2.5 or 4 px wide, followed by a gap of 1.5 or 2.5 px. Bars start
                // at x + 22 and stop before Width - 24, which is 462 to 596 at width 620.
                float bw = 1 + rnd.Next(0, 3) * 1.5f;
                g.FillRectangle(bar, bx, 26, bw, 52);
                bx += bw + 1.5f + rnd.Next(0, 2);
            }
        }
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // A monospaced font keeps the code's characters evenly spaced under the barcode.
        using (var f = new Font("Consolas", 10, FontStyle.Bold))
            Theme.Draw(g, t.Code, f, Theme.Muted, new RectangleF(x, 84, Width - x, 22), StringAlignment.Center, StringAlignment.Center);
        using (var f = Theme.F(15, FontStyle.Bold))
            Theme.Draw(g, $"{t.Total:N0} {Cur.Rub}", f, Theme.Gold, new RectangleF(x, 108, Width - x, 34), StringAlignment.Center, StringAlignment.Center);
    }
}
