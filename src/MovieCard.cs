/*
 * Paints a clickable card for one Movie entirely in OnPaint: the poster, a rating badge, the
 * title, genre and length, and a price button. The hover flag, set on mouse enter and leave,
 * raises the card, adds a glow and turns the price into a gradient call to action. A click inside
 * the poster's play circle raises TrailerRequested and suppresses the normal Click. InPlay
 * reproduces the geometry that OnPaint and Posters.Draw use for that circle.
 */
namespace CineBook;

using System.Drawing.Drawing2D;

// Карточка фильма: рейтинг, жанр, длительность, кнопка покупки.
internal class MovieCard : Control
{
    /// <summary>
    /// Raised in place of Click when the click lands inside the play circle.
    /// </summary>
    public event Action? TrailerRequested;
    public readonly Movie Item;
    private bool hover;
    public MovieCard(Movie m)
    {
        Item = m;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        Size = new Size(224, 350);
        BackColor = Theme.Bg;
        Cursor = Cursors.Hand;
    }

    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

    // клик по кружку-плееру в центре постера — трейлер, не покупка
    private bool InPlay(Point p)
    {
        // The centre copies the poster layout (top at 8, height 215, button at 42% of the height).
        // The 6-pixel lift is ignored because a clicked card is hovered, and a hovered card has no
        // lift.
        float cx = Width / 2f, cy = 8f + 215 * 0.42f;
        // The poster width is Width - 24, so the drawn radius is min(Width - 24, 215) * 0.16,
        // widened by 1.4 for an easier target. At Width 224 this gives 32 * 1.4 = 44.8 around the
        // point (112, 98.3).
        float br = Math.Min(Width - 24f, 215) * 0.16f * 1.4f;
        float dx = p.X - cx, dy = p.Y - cy;
        // Squared distances are compared, so no square root is needed.
        return dx * dx + dy * dy <= br * br;
    }

    protected override void OnClick(EventArgs e)
    {
        // OnClick's EventArgs carries no position, so the cursor's screen point is converted to
        // client coordinates.
        if (InPlay(PointToClient(Cursor.Position)))
        {
            TrailerRequested?.Invoke();
            return;
        }
        base.OnClick(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        // An unhovered card is drawn 6 px lower; the area is Height - 12 tall, so both positions
        // fit inside the control.
        float lift = hover ? 0 : 6;
        var area = new RectangleF(4, lift, Width - 8, Height - 12);
        if (hover)
        {
            // мягкая подсветка
            using var glow = Theme.Round(new RectangleF(area.X - 2, area.Y - 2, area.Width + 4, area.Height + 4), 20);
            using var gp = new Pen(Color.FromArgb(120, Theme.Accent2), 3);
            g.DrawPath(gp, glow);
        }
        using (var card = Theme.Round(area, 18))
        using (var cb = new SolidBrush(Theme.Card))
            g.FillPath(cb, card);

        var poster = new RectangleF(area.X + 8, area.Y + 8, area.Width - 16, 215);
        Posters.Draw(g, Item, poster, 12);

        // Плашка рейтинга поверх постера.
        var badge = new RectangleF(poster.Right - 62, poster.Y + 8, 54, 24);
        using (var bp = Theme.Round(badge, 12))
        using (var bb = new SolidBrush(Color.FromArgb(170, 10, 10, 20)))
            g.FillPath(bb, bp);
        Theme.Star(g, badge.X + 14, badge.Y + 12.5f, 7, Theme.Gold);
        using (var f = Theme.F(9.5f, FontStyle.Bold))
            Theme.Draw(g, Item.Rating.ToString("0.0"), f, Theme.Text, new RectangleF(badge.X + 24, badge.Y, 30, 24), StringAlignment.Near, StringAlignment.Center);

        using (var f = Theme.F(12.5f, FontStyle.Bold))
            Theme.Draw(g, Item.Title, f, Theme.Text, new RectangleF(area.X + 12, poster.Bottom + 10, area.Width - 24, 26));
        using (var f = Theme.F(9.5f, FontStyle.Regular))
            Theme.Draw(g, $"{Item.Genre} · {Item.Minutes} мин", f, Theme.Muted,
                new RectangleF(area.X + 12, poster.Bottom + 36, area.Width - 24, 22));

        // The button is anchored 46 px above the card bottom, so the spacing at the bottom stays
        // the same if Height changes.
        var btn = new RectangleF(area.X + 12, area.Bottom - 46, area.Width - 24, 34);
        using (var bp = Theme.Round(btn, 17))
        {
            if (hover)
            {
                using var bb = new LinearGradientBrush(btn, Theme.Accent, Theme.Accent2, 0f);
                g.FillPath(bb, bp);
            }
            else
            {
                using var pen = new Pen(Theme.Border, 1.5f);
                g.DrawPath(pen, bp);
            }
        }
        using (var f = Theme.F(10, FontStyle.Bold))
            Theme.Draw(g, hover ? "Выбрать места" : $"от {Item.Price:N0} {Cur.Rub}", f,
                hover ? Color.White : Theme.Gold, btn, StringAlignment.Center, StringAlignment.Center);
    }
}
