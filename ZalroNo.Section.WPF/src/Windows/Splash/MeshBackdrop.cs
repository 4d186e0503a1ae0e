/*
 * Draws a decorative, non-interactive mesh: a square grid of nodes, jittered and faded by smooth
 * position masks, joined by straight and random diagonal edges, with a few highlighted nodes that
 * light in turn. Build runs on every size change and rebuilds the node and edge arrays from a
 * fixed seed, so a given size always yields the same layout. Tick advances a pulse that
 * UpdatePulses spreads over the highlighted nodes by distance, and OnRender turns each node's
 * pulse and mesh weight into alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Windows.Splash;

/// <summary>Low-signal jittered mesh whose edges/pads light as a pulse travels along it. A composition prop (topology + pulse wave), not data-bound; stays static unless animated.</summary>
public sealed class MeshBackdrop : FrameworkElement
{
    /// <summary>
    /// Grid spacing and the largest jitter offset, both in device-independent units; the jitter
    /// actually applied is MaxJit scaled by the Distort mask.
    /// </summary>
    const double Grid = 26, MaxJit = 6;

    public bool Animate { get; set; } = true;

    const uint Seed = 20240622;
    /// <summary>
    /// The pulse head advances one highlighted node every StepMs; Spread is the minimum MeshR a
    /// node needs before it can be highlighted.
    /// </summary>
    const double StepMs = 1150, Spread = 0.45;

    sealed class Node { public double Bx, By, X, Y, R = 1.1, MeshR, T, Pulse; public bool Bright; public int Seq; }
    sealed class Edge { public Node A = null!, B = null!; public double Base, T; public bool Diag; public Pen BasePen = null!; }

    static Func<double> Mulberry32(uint a) => () =>
    {
        a += 0x6D2B79F5; var t = a;
        t = (t ^ (t >> 15)) * (1 | t);
        t ^= t + (t ^ (t >> 7)) * (61 | t);
        // Dividing the 32-bit result by 2^32 gives a value in [0, 1).
        return ((t ^ (t >> 14)) & 0xFFFFFFFFu) / 4294967296.0;
    };

    /// <summary>
    /// Smoothstep: e.g. a=0, b=10, t=5 clamps to 0.5, giving 0.5*0.5*(3-1)=0.5.
    /// </summary>
    static double Smooth(double a, double b, double t) { t = Math.Max(0, Math.Min(1, (t - a) / (b - a))); return t * t * (3 - 2 * t); }
    static double Lerp(double a, double b, double t) => a + (b - a) * t;

    long _t0;
    bool _built;
    Node[] _nodes = [];
    Node[] _bright = [];
    Edge[] _edges = [];
    /// <summary>
    /// Kept at least 1 so the modulo and wrap distance in UpdatePulses stay defined with no
    /// highlighted nodes.
    /// </summary>
    int _n = 1;

    public MeshBackdrop()
    {
        IsHitTestVisible = false;
        SizeChanged += (_, _) => Build();
    }

    void Build()
    {
        double w = ActualWidth, h = ActualHeight;
        // Before layout, or when collapsed, the size is zero and nothing is built.
        if (w <= 0 || h <= 0) return;
        var rnd = Mulberry32(Seed);
        // Ceiling plus the inclusive loops below place nodes past the right and bottom edges:
        // w=100 gives cols=4, nodes at x=0..104.
        int cols = (int)Math.Ceiling(w / Grid), rows = (int)Math.Ceiling(h / Grid);
        double chx = w * 0.5, chy = h * 0.58, clx = w * 0.62, cly = h * 0.70;
        double TopClear(double x) => Smooth(h * 0.06, h * 0.14, x);
        // Fades out the region above and right of the line through (chx, 0) and (w, chy).
        double ChamferR(double x, double z) => 1 - Smooth(-2000, 2000, chy * (x - chx) - (w - chx) * z);
        // Fades out the region above and left of the line through (clx, 0) and (0, cly).
        double ChamferL(double x, double z) => 1 - Smooth(-2000, 2000, clx * cly - clx * z - cly * x);
        // Jitter ramps in from 16% of the width, ahead of MeshRamp's 22%.
        double Distort(double x, double z) => Smooth(w * 0.16, w * 0.40, x) * (1 - Smooth(w * 0.80, w * 0.89, x)) * TopClear(z) * ChamferR(x, z) * ChamferL(x, z);
        double MeshRamp(double x, double z) => Smooth(w * 0.22, w * 0.44, x) * (1 - Smooth(w * 0.80, w * 0.89, x)) * TopClear(z) * ChamferR(x, z) * ChamferL(x, z);
        double ColT(double x, double z) => MeshRamp(x, z);

        var nodes = new Node[cols + 1][];
        var all = new List<Node>();
        for (int i = 0; i <= cols; i++)
        {
            nodes[i] = new Node[rows + 1];
            for (int j = 0; j <= rows; j++)
            {
                double bx = i * Grid, by = j * Grid;
                double k = Distort(bx, by);
                nodes[i][j] = new Node
                {
                    Bx = bx, By = by,
                    X = bx + (rnd() * 2 - 1) * MaxJit * k,
                    Y = by + (rnd() * 2 - 1) * MaxJit * k,
                    MeshR = MeshRamp(bx, by),
                    T = ColT(bx, by)
                };
                // The second random draw happens only when MeshR passes Spread, so reordering
                // these calls would change every later value and the whole layout.
                nodes[i][j].Bright = nodes[i][j].MeshR > Spread && rnd() < 0.16;
                if (nodes[i][j].Bright) nodes[i][j].R = 1.8;
                all.Add(nodes[i][j]);
            }
        }

        var edges = new List<Edge>();
        void PushEdge(Node a, Node b, bool diag)
        {
            double midX = (a.Bx + b.Bx) / 2, midY = (a.By + b.By) / 2;
            double tt = MeshRamp(midX, midY);
            double col = diag ? (0.05 * tt) : (0.034 + 0.030 * tt);
            // Straight edges are at least 0.034 and never dropped; diagonals are dropped where tt
            // is at or below 0.08.
            if (col <= 0.004) return;
            edges.Add(new Edge { A = a, B = b, Base = col, T = ColT(midX, midY), Diag = diag });
        }
        for (int i = 0; i <= cols; i++)
            for (int j = 0; j <= rows; j++)
            {
                if (i < cols) PushEdge(nodes[i][j], nodes[i + 1][j], false);
                if (j < rows) PushEdge(nodes[i][j], nodes[i][j + 1], false);
            }
        for (int i = 0; i < cols; i++)
            for (int j = 0; j < rows; j++)
            {
                double cx = (i + 0.5) * Grid, cy = (j + 0.5) * Grid;
                // A cell gets a diagonal with probability equal to its centre's mesh weight, then
                // picks one of the two diagonals.
                if (rnd() >= MeshRamp(cx, cy)) continue;
                if (rnd() < 0.5) PushEdge(nodes[i][j], nodes[i + 1][j + 1], true);
                else PushEdge(nodes[i + 1][j], nodes[i][j + 1], true);
            }
        // The unlit pen is cached so OnRender only allocates pens for edges that are currently
        // lit.
        foreach (var e in edges) e.BasePen = MakePen(e, 0);

        // Seq numbers highlighted nodes top to bottom, then left to right, which is the order the
        // pulse visits them.
        var bright = all.Where(n => n.Bright).OrderBy(n => n.Y).ThenBy(n => n.X).ToArray();
        for (int i = 0; i < bright.Length; i++) bright[i].Seq = i;

        _nodes = all.ToArray();
        _bright = bright;
        _edges = edges.ToArray();
        _n = Math.Max(1, bright.Length);
        _t0 = 0;
        _built = true;
        // Without animation the head rests at Seq 0 so the first highlighted node stays lit.
        if (!Animate) UpdatePulses(0);
        InvalidateVisual();
    }

    static Pen MakePen(Edge e, double lit)
    {
        // The pulse raises stroke alpha above the edge's base, with diagonals gaining a little
        // more.
        var s = Math.Clamp(e.Base + (e.Diag ? 0.13 : 0.11) * lit, 0, 1);
        var c = Color.FromArgb((byte)Math.Round(s * 255), (byte)Math.Round(Lerp(220, 160, e.T)), (byte)Math.Round(Lerp(220, 150, e.T)), (byte)Math.Round(Lerp(224, 180, e.T)));
        var b = new SolidColorBrush(c); b.Freeze();
        var p = new Pen(b, 1.0); p.Freeze();
        return p;
    }

    internal void Tick(long elapsedMs)
    {
        if (!_built) return;
        if (!Animate) return;
        // The first animated tick after a build records the time origin.
        if (_t0 == 0) _t0 = elapsedMs;
        UpdatePulses(elapsedMs - _t0);
        InvalidateVisual();
    }

    void UpdatePulses(double t)
    {
        double headPos = (t / StepMs) % _n;
        foreach (var p in _bright)
        {
            double d = Math.Abs(p.Seq - headPos);
            // Distance wraps around the sequence: _n=10, Seq 9, head 0.5 gives 8.5, then 1.5.
            d = Math.Min(d, _n - d);
            // Gaussian with width 0.45 nodes: d=1 gives about 0.085.
            p.Pulse = Math.Exp(-(d * d) / (2 * 0.45 * 0.45));
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (!_built) return;
        foreach (var e in _edges)
        {
            // Only highlighted nodes carry a pulse, and the weaker endpoint's mesh weight caps the
            // glow.
            double lit = Math.Max(e.A.Pulse, e.B.Pulse) * Math.Min(e.A.MeshR, e.B.MeshR);
            var pen = lit <= 0.001 ? e.BasePen : MakePen(e, lit);
            dc.DrawLine(pen, new Point(e.A.X, e.A.Y), new Point(e.B.X, e.B.Y));
        }
        foreach (var n in _nodes)
        {
            if (n.MeshR <= 0.01) continue;
            Brush brush;
            if (n.Bright)
            {
                // Halo radius grows with pulse: R=1.8 gives 9 at rest, 16.2 at peak.
                double size = n.R * (5 + 4 * n.Pulse);
                double a = (0.05 + 0.22 * n.Pulse) * n.MeshR;
                var div = new RadialGradientBrush { GradientOrigin = new Point(0.5, 0.5), Center = new Point(0.5, 0.5), RadiusX = 0.5, RadiusY = 0.5 };
                div.GradientStops.Add(new GradientStop(Color.FromArgb((byte)Math.Round(Math.Clamp(a, 0, 1) * 255), 206, 190, 220), 0));
                div.GradientStops.Add(new GradientStop(Color.FromArgb(0, 206, 190, 220), 1));
                div.Freeze();
                dc.DrawEllipse(div, null, new Point(n.X, n.Y), size, size);
            }
            // Core dot: highlighted nodes use a fixed tint with pulse-driven alpha, others a
            // colour blended by T.
            if (n.Bright) brush = new SolidColorBrush(Color.FromArgb((byte)Math.Round(Math.Clamp((0.22 + 0.55 * n.Pulse) * n.MeshR, 0, 1) * 255), 220, 212, 228));
            else brush = new SolidColorBrush(Color.FromArgb((byte)Math.Round(Math.Clamp(0.22 * n.MeshR, 0, 1) * 255), (byte)Math.Round(Lerp(208, 184, n.T)), (byte)Math.Round(Lerp(208, 172, n.T)), (byte)Math.Round(Lerp(212, 198, n.T))));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(n.X, n.Y), n.R, n.R);
        }
    }
}
