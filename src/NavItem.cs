/*
 * Draws one sidebar navigation entry: a line icon chosen by Kind, followed by the Text label. The
 * Active and hover flags choose the background and the colour. Setting Active, or the mouse
 * entering or leaving, invalidates the control so that OnPaint redraws it in the new state. All
 * drawing uses raw pixel coordinates with no DPI scaling.
 */
using System.Drawing.Drawing2D;

namespace CineBook;

/// <summary>Пункт боковой навигации: иконка + подпись, подсветка активного раздела.</summary>
class NavItem : Control
{
    private bool active, hover;
    public int Kind { get; set; }              // 0 афиша, 1 сеансы, 2 кабинет
    /// <summary>
    /// The setter repaints right away, so callers only need to change the flag.
    /// </summary>
    public bool Active { get => active; set { active = value; Invalidate(); } }

    public NavItem()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
    }
    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

    /// <summary>
    /// Draws an outline icon about 22 px square at (x, y) in colour c. Kinds 0, 1 and 3 have their
    /// own shapes, and any other value, including 2, falls through to the profile figure.
    /// </summary>
    private void Icon(Graphics g, float x, float y, Color c)
    {
        using Pen p = new(c, 2f) { LineJoin = LineJoin.Round };
        switch (Kind)
        {
            case 0: // афиша / медиа
                using (var path = Theme.Round(new RectangleF(x, y + 2, 22, 16), 4))
                { g.DrawPath(p, path); g.DrawPolygon(p, new[] { new PointF(x + 9, y + 7), new PointF(x + 9, y + 13), new PointF(x + 15, y + 10) }); }
                break;
            case 1: // сеансы / билет
                using (var path = Theme.Round(new RectangleF(x, y + 3, 22, 14), 3)) g.DrawPath(p, path);
                g.DrawLine(p, x + 15, y + 5, x + 15, y + 15);
                break;
            case 3: // щит с галочкой
                g.DrawPolygon(p, new[] { new PointF(x + 11, y + 1), new PointF(x + 21, y + 5), new PointF(x + 19, y + 15), new PointF(x + 11, y + 21), new PointF(x + 3, y + 15), new PointF(x + 1, y + 5) });
                g.DrawLines(p, new[] { new PointF(x + 7, y + 11), new PointF(x + 10, y + 14), new PointF(x + 15, y + 8) });
                break;
            default: // профиль / кабинет
                g.DrawEllipse(p, x + 6, y, 10, 10);
                g.DrawArc(p, x + 2, y + 12, 18, 14, 200, 140);
                break;
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        Theme.Smooth(g);
        // Width and height are reduced by one pixel so the rounded fill stays inside the client
        // area.
        var r = new RectangleF(0, 0, Width - 1, Height - 1);
        if (active)
            using (var path = Theme.Round(r, 14))
            using (var br = new LinearGradientBrush(r, Color.FromArgb(110, Theme.Accent2), Color.FromArgb(80, Theme.Accent), 0f))
            {
                g.FillPath(br, path);
                using var bar = new SolidBrush(Theme.Accent);
                // Draws a 4 px accent bar on the left edge, inset 12 px at the top and bottom.
                g.FillRectangle(bar, 0, 12, 4, Height - 24);
            }
        else if (hover)
            using (var path = Theme.Round(r, 14))
            using (var br = new SolidBrush(Color.FromArgb(16, 255, 255, 255)))
                g.FillPath(br, path);
        // The icon and label are white when active, Theme.Text when hovered, and Theme.Muted
        // otherwise.
        Color c = active ? Color.White : (hover ? Theme.Text : Theme.Muted);
        // Subtracting the icon's 20 px height and halving the result centres it vertically, and x
        // = 18 keeps it clear of the accent bar.
        Icon(g, 18, (Height - 20) / 2f, c);
        using var font = Theme.F(11, active ? FontStyle.Bold : FontStyle.Regular);
        // The label starts at x = 54, to the right of the icon, and leaves 6 px free on the right.
        Theme.Draw(g, Text, font, c, new RectangleF(54, 0, Width - 60, Height), StringAlignment.Near, StringAlignment.Center);
    }
}
