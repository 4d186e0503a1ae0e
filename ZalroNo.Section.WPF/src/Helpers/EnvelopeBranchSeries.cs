using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Draws the branch classification of each interaction-envelope plane as
/// LiveCharts <see cref="LineSeries{TModel}"/>: per branch, one solid stroke
/// along the envelope and one hatched rind band just inside it.
///
/// Every series is part of the plane's shape from the first paint. What the
/// branch classification changes is membership: a branch's series carry the
/// envelope's points where they belong to that branch, separated by empty gap
/// points, which LineSeries draws as a broken line. Repainting only replaces
/// the values inside those series; the <see cref="ISeries"/> collections are
/// never rebuilt.
///
/// The branch colour comes straight from <see cref="EnvelopeBranchPalette"/>;
/// the rind uses the same colour as the stroke.
/// </summary>
internal static class EnvelopeBranchSeries
{
    // An empty point: LineSeries breaks the line there.
    private static ObservablePoint Gap => new();

    /// <summary>
    /// This order fixes the order of the series inside the rind group and inside the stroke group.
    /// </summary>
    private static readonly EnvelopeBranch[] Branches =
        [EnvelopeBranch.CompressionControlled, EnvelopeBranch.TensionControlled];

    /// <summary>Rind depth as a fraction of each axis span.</summary>
    private const double RindDepthFraction = 0.014;

    private const float StrokeWidth = 2.5f;

    /// <summary>
    /// The hatch's line spacing.
    /// </summary>
    private const float HatchSpacing = 3.5f;

    /// <summary>The hatch's line width.</summary>
    private const float HatchWidth = 1.0f;

    /// <summary>
    /// Hatch angles: 45 degrees for compression, 135 degrees for tension.
    /// </summary>
    private const float CompressionHatchAngle = 45f;

    private const float TensionHatchAngle = 135f;

    /// <summary>
    /// Only these two branches are mapped. Any other enum value throws SwitchExpressionException.
    /// </summary>
    private static SKColor ColorOf(EnvelopeBranch branch) => branch switch
    {
        EnvelopeBranch.CompressionControlled =>
            EnvelopeBranchPalette.CompressionControlled.AsSkColor(),
        EnvelopeBranch.TensionControlled =>
            EnvelopeBranchPalette.TensionControlled.AsSkColor(),
    };

    private static float HatchAngleOf(EnvelopeBranch branch) => branch switch
    {
        EnvelopeBranch.CompressionControlled => CompressionHatchAngle,
        EnvelopeBranch.TensionControlled => TensionHatchAngle,
    };

    /// <summary>
    /// The name is the only key Draw uses to find a series again, for example
    /// "EnvelopeBranchCompressionControlledRind". Append and Draw must build it the same way.
    /// </summary>
    private static string NameOf(EnvelopeBranch branch, bool rind)
        => $"EnvelopeBranch{branch}{(rind ? "Rind" : "Stroke")}";

    /// <summary>
    /// Adds the two series per branch to each chart: all rinds first, then
    /// all strokes. The series are in place before the first paint, so
    /// values repaint without restructuring the collections.
    /// </summary>
    public static void Append(params ObservableCollection<ISeries>[] charts)
    {
        // Calling this twice on one chart adds a second set with the same names. Find only ever
        // updates the first one of each name.
        foreach (var chart in charts)
        {
            foreach (var branch in Branches)
            {
                chart.Add(CreateRind(branch));
            }

            foreach (var branch in Branches)
            {
                chart.Add(CreateStroke(branch));
            }
        }
    }

    /// <summary>
    /// Repaints the branch series of the three planes from their curves.
    /// Assumes <see cref="Append"/> was called with these charts; the series
    /// are then found by name.
    /// </summary>
    public static void Draw(
        ObservableCollection<ISeries> mxN,
        ObservableCollection<ISeries> myN,
        ObservableCollection<ISeries> mxMy,
        EnvelopeHoverCurves curves)
    {
        ApplyPlane(mxN, curves.MxN);
        ApplyPlane(myN, curves.MyN);
        ApplyPlane(mxMy, curves.MxMy);
    }

    private static void ApplyPlane(
        ObservableCollection<ISeries> series,
        IReadOnlyList<EnvelopeCurvePoint> curve)
    {
        // Geometry stays null when there are no runs, or when Of rejects the curve. Every branch
        // then gets empty lists, so old points are cleared rather than left on screen.
        var runs = EnvelopeBranchProjection.Runs(curve);
        var geometry = runs.Count == 0 ? null : BranchGeometry.Of(curve);

        foreach (var branch in Branches)
        {
            var edge = new List<ObservablePoint>();
            var band = new List<ObservablePoint>();

            if (geometry is not null)
            {
                foreach (var run in runs.Where(r => r.Branch == branch))
                {
                    // A gap goes only between two runs of the same branch, never at the start or
                    // end, so separate runs never join up.
                    if (edge.Count > 0)
                    {
                        edge.Add(Gap);
                    }

                    if (band.Count > 0)
                    {
                        band.Add(Gap);
                    }

                    geometry.AppendEdge(run, edge);
                    geometry.AppendBand(run, band);
                }
            }

            SetValues(Find(series, NameOf(branch, rind: false)), edge);
            SetValues(Find(series, NameOf(branch, rind: true)), band);
        }
    }

    private static void SetValues(LineSeries<ObservablePoint>? series, List<ObservablePoint> points)
    {
        // A missing series, or one whose Values is not an ObservableCollection, is left untouched.
        if (series?.Values is not ObservableCollection<ObservablePoint> values)
        {
            return;
        }

        // Nothing to clear and nothing to add.
        if (values.Count == 0 && points.Count == 0)
        {
            return;
        }

        // The bound collection instance is kept and refilled: one reset, then one add per point.
        values.Clear();
        foreach (var p in points)
        {
            values.Add(p);
        }
    }

    private static LineSeries<ObservablePoint>? Find(
        ObservableCollection<ISeries> series, string name)
        => series.OfType<LineSeries<ObservablePoint>>().FirstOrDefault(s => s.Name == name);

    /// <summary>
    /// The branch's solid stroke along the envelope.
    /// </summary>
    private static LineSeries<ObservablePoint> CreateStroke(EnvelopeBranch branch)
        => Create(
            branch,
            rind: false,
            new SolidColorPaint(ColorOf(branch)) { StrokeThickness = StrokeWidth });

    /// <summary>
    /// The branch's hatched rind band, drawn with a thin hatched stroke in the
    /// branch colour.
    /// </summary>
    private static LineSeries<ObservablePoint> CreateRind(EnvelopeBranch branch)
        => Create(
            branch,
            rind: true,
            new SolidColorPaint(ColorOf(branch))
            {
                StrokeThickness = HatchWidth,
                PathEffect = new HatchEffect(HatchAngleOf(branch), HatchSpacing, HatchWidth),
            });

    private static LineSeries<ObservablePoint> Create(
        EnvelopeBranch branch, bool rind, SolidColorPaint stroke)
        {
        // Values starts as an empty ObservableCollection, which is the type SetValues requires in
        // order to write into it.
        return new LineSeries<ObservablePoint>
        {
            Name = NameOf(branch, rind),
            Values = new ObservableCollection<ObservablePoint>(),
            Stroke = stroke,
            Fill = null,
            // Straight segments: the cubic default can bulge past a band's
            // edges on the samples bracketing a run boundary.
            GeometrySize = 0,
            GeometryStroke = null,
            GeometryFill = null,
            LineSmoothness = 0,
            IsHoverable = false,
            IsVisibleAtLegend = false,
            // Repaints land on screen at once, without animation.
            AnimationsSpeed = TimeSpan.Zero,
        };
    }

    /// <summary>
    /// Geometry of one plane's closed envelope curve, in the plane's original
    /// coordinate space: the branch rind drawn just inside the capacity edge.
    /// </summary>
    /// <remarks>
    /// The curve's two axes are unlike quantities whose numeric ranges can
    /// differ by orders of magnitude. Normals taken in source space would
    /// weight each axis by its range and make the rind uneven, so the curve
    /// is first mapped onto its bounds and the normals are taken there.
    /// </remarks>
    private sealed class BranchGeometry
    {
        private readonly IReadOnlyList<EnvelopeCurvePoint> _curve;

        private readonly double _spanX;

        private readonly double _spanY;

        /// <summary>
        /// Per-point inward unit normals, oriented once for the whole curve.
        /// </summary>
        private readonly (double X, double Y)[] _inward;

        private BranchGeometry(
            IReadOnlyList<EnvelopeCurvePoint> curve, double spanX, double spanY,
            (double X, double Y)[] inward)
        {
            _curve = curve;
            _spanX = spanX;
            _spanY = spanY;
            _inward = inward;
        }

        public static BranchGeometry? Of(IReadOnlyList<EnvelopeCurvePoint> curve)
        {
            // Fewer than three points enclose no area, so there is no inside to step toward.
            if (curve.Count < 3)
            {
                return null;
            }

            // A non-finite coordinate would break the unit mapping; draw the
            // plane without a rind instead.
            var minX = double.MaxValue;
            // double.MinValue is the most negative double, so any finite coordinate replaces it.
            var maxX = double.MinValue;
            var minY = double.MaxValue;
            var maxY = double.MinValue;
            foreach (var point in curve)
            {
                if (!double.IsFinite(point.X) || !double.IsFinite(point.Y))
                {
                    return null;
                }

                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }

            var spanX = maxX - minX;
            var spanY = maxY - minY;

            // Both spans must be real: a collapsed axis is no curve, so no
            // rind is drawn.
            if (spanX <= 0 || spanY <= 0)
            {
                return null;
            }

            var unit = new (double X, double Y)[curve.Count];
            for (var i = 0; i < curve.Count; i++)
            {
                // Example: with X over 0..2000 and Y over -500..500, the point (1000, 0) maps to
                // (0.5, 0.5).
                unit[i] = ((curve[i].X - minX) / spanX, (curve[i].Y - minY) / spanY);
            }

            return new BranchGeometry(curve, spanX, spanY, InwardNormals(unit));
        }

        /// <summary>
        /// Appends the run's curve points: the plain branch stroke.
        /// </summary>
        public void AppendEdge(EnvelopeBranchRun run, List<ObservablePoint> target)
        {
            // Start and End are inclusive indices into the curve.
            for (var i = run.Start; i <= run.End; i++)
            {
                target.Add(new ObservablePoint(_curve[i].X, _curve[i].Y));
            }
        }

        /// <summary>
        /// Appends the closed band for one run: the edge forward, the
        /// inward-stepped copy back, and the edge's start again to close the
        /// ring.
        /// </summary>
        public void AppendBand(EnvelopeBranchRun run, List<ObservablePoint> target)
        {
            for (var i = run.Start; i <= run.End; i++)
            {
                target.Add(new ObservablePoint(_curve[i].X, _curve[i].Y));
            }

            // The return path walks backward over stepped points. A run covering indices 3..5
            // yields 3, 4, 5, 5', 4', 3', 3, which is 2k + 1 points for k points.
            for (var i = run.End; i >= run.Start; i--)
            {
                var (x, y) = Stepped(i);
                target.Add(new ObservablePoint(x, y));
            }

            target.Add(new ObservablePoint(_curve[run.Start].X, _curve[run.Start].Y));
        }

        /// <summary>
        /// The rind's inner image at <paramref name="index"/>: the curve
        /// point moved inward along its unit normal by the depth fraction of
        /// each span, scaled back into the plane's coordinates.
        /// </summary>
        private (double X, double Y) Stepped(int index)
        {
            // Example: with spans 2000 and 1000 and normal (0.6, 0.8), the offset is
            // (0.6·0.014·2000, 0.8·0.014·1000) = (16.8, 11.2).
            var (nx, ny) = _inward[index];

            return (
                _curve[index].X + (nx * RindDepthFraction * _spanX),
                _curve[index].Y + (ny * RindDepthFraction * _spanY));
        }

        /// <summary>
        /// One orientation for the whole curve, taken from the signed area of
        /// the unit ring, so every point moves to the same side.
        /// </summary>
        /// <remarks>
        /// Tangents are central differences; the first and last points use
        /// one-sided differences.
        /// </remarks>
        private static (double X, double Y)[] InwardNormals((double X, double Y)[] unit)
        {
            // (-tangentY, tangentX) points to the left of travel, which is the inside of a ring
            // with positive area. A negative area flips every normal. A zero area keeps +1.
            var orientation = SignedArea(unit) >= 0 ? 1.0 : -1.0;
            var result = new (double X, double Y)[unit.Length];

            for (var i = 0; i < unit.Length; i++)
            {
                // Indices are clamped at both ends, so the first tangent is unit[1] - unit[0] and
                // the curve is not wrapped here.
                var previous = unit[Math.Max(i - 1, 0)];
                var next = unit[Math.Min(i + 1, unit.Length - 1)];
                var tangentX = next.X - previous.X;
                var tangentY = next.Y - previous.Y;
                var length = Math.Sqrt((tangentX * tangentX) + (tangentY * tangentY));

                // A zero-length tangent, where both neighbours coincide, gives a zero normal, so
                // that point is not stepped at all.
                result[i] = length > 0
                    ? (orientation * -tangentY / length, orientation * tangentX / length)
                    : (0.0, 0.0);
            }

            return result;
        }

        private static double SignedArea((double X, double Y)[] unit)
        {
            var sum = 0.0;
            for (var i = 0; i < unit.Length; i++)
            {
                var (ax, ay) = unit[i];
                // The modulo joins the last point back to the first, closing the ring even when
                // the curve does not repeat its start.
                var (bx, by) = unit[(i + 1) % unit.Length];
                sum += (ax * by) - (bx * ay);
            }

            return sum;
        }
    }
}
