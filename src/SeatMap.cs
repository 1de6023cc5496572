/*
 * Draws an 8-row by 12-column seat grid with a glowing screen arc, a legend and a price tag for
 * the seat under the cursor, and lets the user pick free seats by clicking. The owner passes in
 * occupied seats through SetTaken, reads picks through Selected and listens to SelectionChanged,
 * which fires after the occupied set or the selection changes. Seat names such as "C7" are the one
 * key shared by the taken and selected sets, by pricing and by painting. Geo derives the layout
 * from the control's current size, and SeatRect, Hit and OnPaint all place seats through it, so
 * clicks land on the seat that was drawn.
 */
using System.Drawing.Drawing2D;

namespace CineBook;

/// <summary>Custom control: interactive seat map — 8×12, VIP in the back rows.</summary>
internal class SeatMap : Control
{
    /// <summary>
    /// The VIP threshold (row index 6) and the aisle (column index 6) are literals elsewhere, so
    /// changing these constants does not move them.
    /// </summary>
    public const int Rows = 8, Cols = 12;

    /// <summary>
    /// Seats nobody may pick. Clicks ignore them, FindBest skips them, and they get the dark fill.
    /// </summary>
    private readonly HashSet<string> taken = new();
    /// <summary>
    /// The user's picks. OnMouseClick and SetSelection both cap the set at 8.
    /// </summary>
    private readonly HashSet<string> selected = new();
    /// <summary>
    /// Row and column of the hovered seat, or -1 when the cursor is over no seat. OnMouseMove
    /// compares against them so it repaints only when the hover moves to a different seat.
    /// </summary>
    private int hr = -1, hc = -1;

    /// <summary>
    /// Used only for the hover price tag, through PriceOf.
    /// </summary>
    public decimal BasePrice { get; set; }
    public event EventHandler? SelectionChanged;
    /// <summary>
    /// Exposes the live set itself, so later clicks change what an earlier caller is enumerating.
    /// </summary>
    public IEnumerable<string> Selected => selected;

    public SeatMap()
    {
        // Double buffering with full user painting keeps redraws from flickering. ResizeRedraw is
        // needed because every seat position depends on the control's size.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                 | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Theme.Bg;
    }

    /// <summary>
    /// Row letter plus 1-based column: (0,0) gives "A1" and (7,11) gives "H12".
    /// </summary>
    public static string Name(int r, int c) => $"{(char)('A' + r)}{c + 1}";
    /// <summary>
    /// Row index 6 or more, i.e. rows G and H, counts as VIP. The seat string must not be empty.
    /// </summary>
    public static bool IsVip(string seat) => seat[0] - 'A' >= 6;
    /// <summary>
    /// Math.Round on a decimal rounds to the nearest even whole number: 350 gives 525, and 345
    /// gives 517.5, which rounds to 518.
    /// </summary>
    public static decimal PriceOf(string seat, decimal basePrice)
        => IsVip(seat) ? Math.Round(basePrice * 1.5m) : basePrice;

    public void SetTaken(IEnumerable<string> t)
    {
        // The occupied set is rebuilt from scratch rather than merged.
        taken.Clear();
        foreach (var s in t) taken.Add(s);
        // Old picks may now be occupied, so the selection is dropped. The event then fires even if
        // nothing had been selected.
        selected.Clear();
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsTaken(string seat) => taken.Contains(seat);

    /// <summary>Only free seats are kept, at most 8.</summary>
    public void SetSelection(IEnumerable<string> seats)
    {
        // Duplicates collapse in the set, and seats beyond the eighth distinct free one are
        // dropped.
        selected.Clear();
        foreach (var s in seats)
            if (!taken.Contains(s) && selected.Count < 8)
                selected.Add(s);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Searches an empty run of <paramref name="count"/> seats in one row and picks the
    /// best one: towards the centre of the hall, on one side of the aisle and preferring
    /// regular seats. Returns null if there is nowhere to sit.
    /// </summary>
    public List<string>? FindBest(int count, bool allowVip)
    {
        List<string>? best = null;
        double bestScore = double.MinValue;
        // Without VIP only rows A–F (indices 0–5) are searched.
        int rows = allowVip ? Rows : 6;

        // The column bound makes the run fit inside the row. A count above 12 runs no iterations
        // and returns null.
        for (int r = 0; r < rows; r++)
            for (int c = 0; c + count <= Cols; c++)
            {
                bool free = true;
                // The run is rejected as soon as one of its seats is occupied.
                for (int k = 0; k < count && free; k++) free = !taken.Contains(Name(r, c + k));
                if (!free) continue;

                // Midpoint of the run: c = 4 and count = 3 give 5.0, the hall's middle being 5.5.
                double centre = c + (count - 1) / 2.0;
                bool straddles = c < 6 && c + count - 1 >= 6;          // across the walkway
                double score = -Math.Abs(r - 4.5) * 2               // middle rows first
                               - Math.Abs(centre - 5.5)             // middle seats
                               - (straddles ? 3 : 0)                // keep the group on one side of the aisle
                               - (r >= 6 ? 1.5 : 0);                // regular seats are cheaper

                // A strict comparison keeps the earliest run on a tie. For two seats, row D
                // columns 5–6 (score −2) beats row E's equal score because D is scanned first.
                // Columns 6–7 would straddle the aisle and lose 3.
                if (score > bestScore)
                {
                    bestScore = score;
                    best = Enumerable.Range(0, count).Select(k => Name(r, c + k)).ToList();
                }
            }
        return best;
    }

    // --- geometry ---------------------------------------------------------------

    private (float pitch, float d, float left, float top, float gap) Geo()
    {
        // Space reserved above for the screen and below for the legend.
        float top = 130, bottom = 60;
        float maxW = Width - 90, maxH = Height - top - bottom;
        // Seat pitch is the largest that fits both ways, never under 10 px; 12.6 covers 12 seats
        // plus the 0.6-pitch aisle. For a 1000×700 control, min(910/12.6 ≈ 72.2, 510/8 = 63.75)
        // gives 63.75.
        float pitch = Math.Max(10, Math.Min(maxW / (Cols + 0.6f), maxH / Rows));
        float d = pitch * 0.8f;
        float all = pitch * (Cols + 0.6f);
        // Centres the whole block and nudges it 10 px right. In the 1000×700 case, left = (1000 −
        // 803.25)/2 + 10 ≈ 108.4 and the aisle gap is 38.25.
        return (pitch, d, (Width - all) / 2 + 10, top, pitch * 0.6f);
    }

    private RectangleF SeatRect(int r, int c)
    {
        var (pitch, d, left, top, gap) = Geo();
        // Columns from index 6 (seat 7) on are shifted by the aisle gap.
        float x = left + c * pitch + (c >= 6 ? gap : 0);
        float y = top + r * pitch;
        return new RectangleF(x, y, d, d);
    }

    /// <summary>
    /// Tests all 96 seat rectangles, each recomputing Geo. A point in a gap or the aisle returns
    /// (-1, -1).
    /// </summary>
    private (int r, int c) Hit(Point p)
    {
        for (int r = 0; r < Rows; r++)
            for (int c = 0; c < Cols; c++)
                if (SeatRect(r, c).Contains(p)) return (r, c);
        return (-1, -1);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var (r, c) = Hit(e.Location);
        if (r != hr || c != hc)
        {
            hr = r; hc = c;
            // The hand cursor appears only over free seats.
            Cursor = r >= 0 && !taken.Contains(Name(r, c)) ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }
    }

    /// <summary>
    /// Clears the hover so the price tag and highlight vanish when the cursor leaves.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hr = hc = -1; Invalidate(); }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        var (r, c) = Hit(e.Location);
        if (r < 0) return;
        string name = Name(r, c);
        if (taken.Contains(name)) return;
        // A second click on a picked seat removes it. The limit applies only to adding, so a full
        // selection can still shrink.
        if (!selected.Remove(name))
        {
            if (selected.Count >= 8) return;       // order-size limit
            selected.Add(name);
        }
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Below this size nothing is drawn at all.
        if (Height < 220 || Width < 200) return;      // too small
        var g = e.Graphics;
        Theme.Smooth(g);

        // --- screen: a curved glowing arc ---
        float arcW = Width * 0.62f, x0 = (Width - arcW) / 2;
        // A trapezoid from the screen down to just above the legend. Its vertical gradient fades
        // from a faint accent at the top to transparent.
        using (var area = new GraphicsPath())
        {
            area.AddPolygon(new[] { new PointF(x0, 58), new PointF(x0 + arcW, 58),
                                    new PointF(Width * 0.88f, Height - 70), new PointF(Width * 0.12f, Height - 70) });
            using var topGlow = new LinearGradientBrush(new RectangleF(0, 58, Width, Height - 128),
                Color.FromArgb(46, Theme.Accent2), Color.FromArgb(0, Theme.Accent2), 90f);
            g.FillPath(topGlow, area);
        }

        using (var path = new GraphicsPath())
        {
            path.AddCurve(new[] { new PointF(x0, 58), new PointF(Width / 2f, 32), new PointF(x0 + arcW, 58) });
            // Three widening halos, drawn widest and faintest first (width 26 at alpha 22, up to
            // width 12 at alpha 66), then a white line on top, give the glow.
            for (int i = 3; i >= 1; i--)
                using (var halo = new Pen(Color.FromArgb(22 * (4 - i), Theme.Accent2), 5 + i * 7)
                       { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    g.DrawPath(halo, path);
            using var line = new Pen(Color.White, 5f) { StartCap = LineCap.Round, EndCap = LineCap.Round };
            g.DrawPath(line, path);
        }
        using (var f = Theme.F(9, FontStyle.Bold))
            Theme.Draw(g, "ЭКРАН", f, Theme.Muted, new RectangleF(0, 68, Width, 20), StringAlignment.Center);

        var (pitch, d, left, top, gap) = Geo();
        // Seat-number font scales with seat size but stays at least 6.
        using var numFont = Theme.F(Math.Max(6, d * 0.28f), FontStyle.Bold);      // seat number inside
        using var rowFont = Theme.F(10, FontStyle.Bold);

        for (int r = 0; r < Rows; r++)
        {
            // Row letter sits in a 22 px box starting 30 px left of the first seat.
            var rr = SeatRect(r, 0);
            Theme.Draw(g, ((char)('A' + r)).ToString(), rowFont, Theme.Muted,
                new RectangleF(rr.X - 30, rr.Y, 22, rr.Height), StringAlignment.Center);

            for (int c = 0; c < Cols; c++)
            {
                var rect = SeatRect(r, c);
                string name = Name(r, c);
                bool occupied = taken.Contains(name);
                bool mine = selected.Contains(name);
                bool hover = r == hr && c == hc;
                bool vip = IsVip(name);

                // Fill priority: occupied, then selected, then VIP, then regular.
                Color fill = occupied ? Color.FromArgb(38, 38, 56)
                           : mine ? Theme.Accent
                           : vip ? Color.FromArgb(88, 70, 150)
                           : Color.FromArgb(62, 64, 100);
                // Only seats that can still be picked brighten on hover.
                if (hover && !occupied && !mine) fill = Theme.Lighten(fill, 35);

                if (mine)        // halo behind the chosen seat
                {
                    // The halo is drawn before the seat fill, so only its outer ring stays
                    // visible.
                    using var halo = Theme.Round(RectangleF.Inflate(rect, 3, 3), rect.Width * 0.35f);
                    using var hp = new Pen(Color.FromArgb(90, Theme.Accent), 3);
                    g.DrawPath(hp, halo);
                }

                using (var path = Theme.Round(rect, rect.Width * 0.3f))
                using (var b = new SolidBrush(fill))
                    g.FillPath(b, path);

                if (!occupied)   // "cushion"
                {
                    var cushion = new RectangleF(rect.X + rect.Width * 0.12f, rect.Y + rect.Height * 0.6f,
                        rect.Width * 0.76f, rect.Height * 0.28f);
                    using var path = Theme.Round(cushion, cushion.Height / 2);
                    using var b = new SolidBrush(Color.FromArgb(mine ? 60 : 30, 255, 255, 255));
                    g.FillPath(b, path);
                }
                // A gold outline marks VIP seats only while they are free and unpicked.
                if (vip && !occupied && !mine)
                {
                    using var path = Theme.Round(rect, rect.Width * 0.3f);
                    using var p = new Pen(Color.FromArgb(150, Theme.Gold), 1.2f);
                    g.DrawPath(p, path);
                }
                if (mine)        // seat number
                    Theme.Draw(g, (c + 1).ToString(), numFont, Color.White,
                        new RectangleF(rect.X, rect.Y, rect.Width, rect.Height * 0.62f), StringAlignment.Center);
            }
        }

        // legend
        var legend = new[] { (Color.FromArgb(62, 64, 100), "Свободно"), (Color.FromArgb(88, 70, 150), "VIP ×1.5"),
                             (Theme.Accent, "Выбрано"), (Color.FromArgb(38, 38, 56), "Занято") };
        // Four entries 112 px apart start 220 px left of the middle, so the row sits roughly
        // centred. Its colours repeat the seat fills and must match them.
        float lx = Width / 2f - legend.Length * 55;
        using var small = Theme.F(9.5f, FontStyle.Regular);
        foreach (var (color, label) in legend)
        {
            using (var path = Theme.Round(new RectangleF(lx, Height - 40, 18, 18), 5))
            using (var b = new SolidBrush(color)) g.FillPath(b, path);
            Theme.Draw(g, label, small, Theme.Muted, new RectangleF(lx + 24, Height - 42, 90, 22));
            lx += 112;
        }

        // cost of a seat under the cursor
        if (hr >= 0 && !taken.Contains(Name(hr, hc)))
        {
            string name = Name(hr, hc);
            // With BasePrice 350, hovering H3 shows "H3 · 525 ₽". Selected seats get the tag too.
            string txt = $"{name} · {PriceOf(name, BasePrice):N0} ₽";
            var rect = SeatRect(hr, hc);
            using var pf = Theme.F(9.5f, FontStyle.Bold);
            // A 110×26 pill centred horizontally on the seat, 34 px above its top edge.
            var pill = new RectangleF(rect.X + rect.Width / 2 - 55, rect.Y - 34, 110, 26);
            using (var path = Theme.Round(pill, 8))
            using (var bg = new SolidBrush(Color.FromArgb(235, 10, 10, 20)))
            using (var bd = new Pen(Theme.Border))
            { g.FillPath(bg, path); g.DrawPath(bd, path); }
            Theme.Draw(g, txt, pf, Theme.Gold, pill, StringAlignment.Center);
        }
    }
}
