/*
 * Paints a decorative panel with a fixed diagonal gradient, ten translucent circles that drift and
 * bounce, a logo mark with a title, and a headline with three bullets near the bottom. Circle
 * positions and radii are stored in 96-DPI units. The timer tick moves the circles and requests a
 * repaint, and OnPaint multiplies every coordinate by Theme.Dpi / 96 when drawing. The timer
 * starts in the constructor and is released in Dispose.
 */
using System.Drawing.Drawing2D;

namespace CineBook;

/// <summary>Анимированная панель с движущимися цветными пятнами — для брендовых зон.</summary>
class AnimatedPanel : Control
{
    /// <summary>
    /// X, Y and R are in 96-DPI units, Dx and Dy are the distance moved per tick, and A is the fill
    /// alpha.
    /// </summary>
    private class Blob { public float X, Y, R, Dx, Dy; public int A; public Color C; }
    private readonly List<Blob> blobs = new();
    /// <summary>
    /// A 33 ms interval gives about 30 ticks per second.
    /// </summary>
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 33 };

    public AnimatedPanel()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        // The fixed seed gives the same starting layout every time a panel is created.
        var r = new Random(7);
        Color[] palette = { Theme.Accent, Theme.Accent2, Theme.Gold, Color.FromArgb(60, 200, 255) };
        // With i % 4, the four palette colours go to 3, 3, 2 and 2 blobs. Radii fall in 40..129
        // and alpha in 28..63 because Next excludes its upper bound, and each speed component lies
        // in [-0.8, 0.8).
        for (int i = 0; i < 10; i++)
            blobs.Add(new Blob
            {
                X = r.Next(0, 400), Y = r.Next(0, 600), R = r.Next(40, 130),
                Dx = (float)(r.NextDouble() - 0.5) * 1.6f, Dy = (float)(r.NextDouble() - 0.5) * 1.6f,
                A = r.Next(28, 64), C = palette[i % palette.Length],
            });
        timer.Tick += (_, _) =>
        {
            foreach (var b in blobs)
            {
                b.X += b.Dx; b.Y += b.Dy;
                float k = Theme.Dpi / 96f;
                // Width and Height are divided by k so the bounds are in the same 96-DPI units as
                // the blobs. A blob that has crossed an edge reverses that speed component.
                if (b.X < 0 || b.X > Width / k) b.Dx = -b.Dx;
                if (b.Y < 0 || b.Y > Height / k) b.Dy = -b.Dy;
            }
            Invalidate();
        };
        timer.Start();
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the timer stops ticks that would otherwise keep invalidating a disposed
        // control.
        if (disposing) timer.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Painting is skipped when the control has no area, because a LinearGradientBrush cannot
        // be built over an empty rectangle.
        if (Width <= 0 || Height <= 0) return;
        Graphics g = e.Graphics;
        Theme.Smooth(g);
        using (var bg = new LinearGradientBrush(ClientRectangle, Color.FromArgb(38, 18, 90), Color.FromArgb(190, 38, 92), 60f))
            g.FillRectangle(bg, ClientRectangle);

        float k = Theme.Dpi / 96f;
        float h = Height / k;
        foreach (var b in blobs)
            using (var br = new SolidBrush(Color.FromArgb(b.A, b.C)))
                g.FillEllipse(br, (b.X - b.R) * k, (b.Y - b.R) * k, b.R * 2 * k, b.R * 2 * k);

        using (var path = Theme.Round(Scaled(40, 44, 58, 58), 16 * k))
        using (var br = new SolidBrush(Color.FromArgb(235, 255, 255, 255)))
            g.FillPath(br, path);
        // Треугольник внутри логотипа
        using (var br = new SolidBrush(Theme.Accent))
            g.FillPolygon(br, new[]
            {
                new PointF(60 * k, 58 * k), new PointF(60 * k, 88 * k), new PointF(83 * k, 73 * k),
            });
        using var title = Theme.F(30, FontStyle.Bold);
        Theme.Draw(g, "CineBook", title, Color.White, Scaled(112, 44, 280, 58), StringAlignment.Near, StringAlignment.Center);

        using var headline = Theme.F(26, FontStyle.Bold);
        // The headline is anchored to the bottom edge. At 96 DPI with a height of 600, y is 330,
        // so the bullet rows start at 445, 479 and 513.
        float y = h - 270;
        Theme.Draw(g, "Билеты в кино\nбез очередей", headline, Color.White, Scaled(40, y, 340, 100), StringAlignment.Near, StringAlignment.Near, true);

        string[] bullets = { "Свежая афиша каждый день", "Выбор мест на схеме зала", "Все билеты — в личном кабинете" };
        using var bf = Theme.F(11);
        for (int i = 0; i < bullets.Length; i++)
        {
            float by = y + 115 + i * 34;
            using (var dot = new SolidBrush(Color.FromArgb(230, 255, 255, 255)))
                g.FillEllipse(dot, 42 * k, (by + 8) * k, 10 * k, 10 * k);
            Theme.Draw(g, bullets[i], bf, Color.FromArgb(235, 255, 255, 255), Scaled(64, by, 316, 28), StringAlignment.Near, StringAlignment.Center);
        }

        // This local function converts 96-DPI layout values to device pixels using the k captured
        // from OnPaint.
        RectangleF Scaled(float x, float y, float w, float h) => new(x * k, y * k, w * k, h * k);
    }
}
