/*
 * Draws a generated poster for a Movie into any rectangle: a gradient from C1 to C2, seven
 * translucent circles, a dark ridge along the bottom and a play button, all clipped to a rounded
 * rectangle. The Random is seeded from the title, so the same title gives the same poster on every
 * repaint. The Graphics state is saved and restored, so the clip does not carry over to the
 * caller. MovieCard and TicketCard both call it.
 */
namespace CineBook;

using System.Drawing.Drawing2D;

// Постер фильма, нарисованный кодом — без внешних картинок.
internal static class Posters
{
    public static void Draw(Graphics g, Movie m, RectangleF r, float radius)
    {
        using var path = Theme.Round(r, radius);
        var state = g.Save();
        g.SetClip(path);
        using var bg = new LinearGradientBrush(r, m.C1, m.C2, 65f);
        g.FillRectangle(bg, r);

        // Детерминированный набор «облачков» для каждого фильма.
        int seed = 17;
        // Integer overflow wraps in C#'s default unchecked context, so long titles still give a
        // valid seed.
        foreach (char c in m.Title) seed = seed * 31 + c;
        var rnd = new Random(seed);
        for (int i = 0; i < 7; i++)
        {
            // Radii range from 15% to 55% of the width. Adding, removing or reordering any rnd
            // call changes the shapes of every poster that follows.
            float d = r.Width * (0.15f + (float)rnd.NextDouble() * 0.4f);
            float cx = r.X + (float)rnd.NextDouble() * r.Width;
            float cy = r.Y + (float)rnd.NextDouble() * r.Height;
            using var light = new SolidBrush(Color.FromArgb(18 + rnd.Next(30), i % 2 == 0 ? Color.White : Color.Black));
            g.FillEllipse(light, cx - d, cy - d, d * 2, d * 2);
        }

        // Снизу частично перекрывающая «горная» гряда.
        var pts = new List<PointF> { new(r.X, r.Bottom) };
        int steps = 6;
        for (int i = 0; i <= steps; i++)
        {
            float x = r.X + r.Width * i / steps;
            // Seven ridge points, evenly spaced, each rising 12% to 34% of the height above the
            // bottom edge.
            float y = r.Bottom - r.Height * (0.12f + (float)rnd.NextDouble() * 0.22f);
            pts.Add(new(x, y));
        }
        pts.Add(new(r.Right, r.Bottom));
        using (var hill = new SolidBrush(Color.FromArgb(70, 0, 0, 0))) g.FillPolygon(hill, pts.ToArray());

        // Кнопка «плей» в центре как намёк на ролик.
        float br = Math.Min(r.Width, r.Height) * 0.16f;
        float bx = r.X + r.Width / 2, by = r.Y + r.Height * 0.42f;
        using (var circle = new SolidBrush(Color.FromArgb(70, 255, 255, 255))) g.FillEllipse(circle, bx - br, by - br, br * 2, br * 2);
        using (var ring = new Pen(Color.FromArgb(200, 255, 255, 255), 2)) g.DrawEllipse(ring, bx - br, by - br, br * 2, br * 2);
        using (var tri = new SolidBrush(Color.White))
            g.FillPolygon(tri, [
                new PointF(bx - br * 0.3f, by - br * 0.5f),
                new PointF(bx - br * 0.3f, by + br * 0.5f),
                new PointF(bx + br * 0.55f, by)]);

        // The clip is dropped before the border is drawn, so the stroke along the rounded edge is
        // not cut in half.
        g.Restore(state);
        using var border = new Pen(Color.FromArgb(40, 255, 255, 255), 1);
        g.DrawPath(border, path);
    }
}
