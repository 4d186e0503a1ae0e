using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using UnitsNet;
namespace ZalroNo.Section.DesignCodes.Eurocode2;
/// <summary>
/// Enumerates the bar pairs on a section and finds the governing one: the pair whose clear spacing most demands increase
/// against its own minimum, not the pair of least bare clear spacing. A narrow clear gap between a small bar and a large
/// bar may be perfectly adequate; the same gap between two equal large bars may not.
///
/// A tied pair resolves to the least absolute clear spacing. Two pairs identical on both counts cannot be told apart by
/// anything still in hand and contribute the same governing value either way.
/// </summary>
public static class BarSpacingEvaluator
{
    internal const double RowToleranceMm = 1.0;
    internal const int FewestBarsInAHorizontalLayer = 3;
    internal const double PolygonReadBackNoiseMm = 1e-6;

    // Two ratios closer together than this are called equal, and the ties rule decides which pair governs.
    private const double UtilizationTieTolerance = 1e-9;

    // Two bars of one lap whose clear spacing is no more negative than this are taken as touching or apart.
    private const double TouchingBarsCentroidNoiseMm = 1e-6;

    /// <summary>
    /// Evaluates the bar pairs on <paramref name="section"/> and returns the one of greatest utilisation — demanded minimum
    /// clear spacing over provided clear spacing; a tie goes to the pair of least clear spacing. Returns <c>null</c> when the
    /// section yields no pair to evaluate.
    /// </summary>
    public static GoverningBarPair? Evaluate(ConcreteSection section, double aggregateSize_mm, BarClearSpacingK1 k1, MemberOrientation orientation, SectionLaps? laps = null)
    {
        GoverningBarPair? governing = null;
        double governingUtilization = 0;
        foreach (GoverningBarPair pair in Pairs(section, orientation, laps))
        {
            double utilization = Utilization(pair, aggregateSize_mm, k1);
            // The first pair is always taken. After that a challenger replaces the held pair only
            // when it outranks it, so on an exact tie the earlier-enumerated pair stays.
            if (governing is { } held && !Outranks(pair, utilization, held, governingUtilization))
                continue;
            governing = pair;
            governingUtilization = utilization;
        }

        return governing;
    }

    /// <summary>
    /// The pair holding the least absolute clear spacing. Null under the same conditions <see cref="Evaluate"/> returns null.
    /// </summary>
    public static GoverningBarPair? SmallestClearGapPair(ConcreteSection section, MemberOrientation orientation, SectionLaps? laps = null)
    {
        GoverningBarPair? narrowest = null;
        foreach (GoverningBarPair pair in Pairs(section, orientation, laps))
        {
            // A pair must be narrower by more than the noise to replace the held one, so among
            // equally narrow pairs the first enumerated is kept.
            if (narrowest is { } held && pair.ClearSpacing_mm >= held.ClearSpacing_mm - PolygonReadBackNoiseMm)
                continue;
            narrowest = pair;
        }

        return narrowest;
    }

    /// <summary>
    /// The largest centre spacing along X between consecutive lumped bars in the row lying towards <paramref name="face"/>'s
    /// fibre, or <c>null</c> when the section holds no lumped bar or the row has a single bar.
    /// </summary>
    public static double? MaxCentreSpacingOnTensionRow(ConcreteSection section, Angle theta, TensionFace face)
    {
        var row = TensionRow(section, theta, face);
        if (row is null)
            return null;

        // The spacing runs along global X, whatever theta is.
        return MaxCentreSpacing(row.Select(b => b.Centroid.X.Millimeters));
    }

    /// <summary>
    /// Cover to the tension bar row, in millimetres. The row is chosen exactly as
    /// <see cref="MaxCentreSpacingOnTensionRow"/> does. Returns <c>null</c> when the section holds no lumped bar.
    /// </summary>
    public static double? CoverToTensionRow_mm(ConcreteSection section, Angle theta, TensionFace face)
    {
        var row = TensionRow(section, theta, face);
        if (row is null)
            return null;

        return CrackSpacingCover.Of(row, face, theta);
    }

    private static List<RebarGeometry>? TensionRow(ConcreteSection section, Angle theta, TensionFace face)
    {
        // Rows are grouped on global Y but chosen below by mean local Y at theta. A rotated
        // section therefore still picks whole global rows.
        var rows = IntoRows(section.LumpedReinforcementGeometries, b => b.Centroid.Y.Millimeters).ToList();
        if (rows.Count == 0)
            return null;
        // MaxBy and MinBy return null only for an empty sequence, and the count check above rules
        // that out.
        return (face.IsTopLocalFibre ? rows.MaxBy(r => MeanLocalY_mm(r, theta)) : rows.MinBy(r => MeanLocalY_mm(r, theta)))!.ToList();
    }

    /// <summary>
    /// The maximum centre spacing between consecutive values in <paramref name="positionsAlongTheSet_mm"/>: <c>null</c> for an empty
    /// or single-valued set, the largest consecutive difference otherwise. Values are copied and sorted before the comparison,
    /// so the caller's set is left in its own order.
    /// </summary>
    public static double? MaxCentreSpacing(IEnumerable<double> positionsAlongTheSet_mm)
    {
        var sorted = positionsAlongTheSet_mm.OrderBy(v => v).ToList();
        double? maximum = null;
        for (int i = 1; i < sorted.Count; i++)
        {
            // The values are sorted, so each gap is zero or positive, and duplicate positions give
            // a gap of 0.
            double gap = sorted[i] - sorted[i - 1];
            maximum = maximum is { } held ? Math.Max(held, gap) : gap;
        }

        return maximum;
    }

    /// <summary>
    /// Groups <paramref name="bars"/> into rows by their Y, rounded to <see cref="RowToleranceMm"/>.
    /// </summary>
    internal static IEnumerable<IGrouping<long, T>> IntoRows<T>(IEnumerable<T> bars, Func<T, double> y_mm) =>
        bars.GroupBy(b => (long)Math.Round(y_mm(b) / RowToleranceMm));

    // Mean local Y of a row's bar centroids at angle theta, mm.
    private static double MeanLocalY_mm(IEnumerable<RebarGeometry> row, Angle theta) =>
        row.Average(b => PointExtensions.ToLocal(b.Centroid, theta).Y.Millimeters);

    // X/Y: bar centroid, mm. Phi: nominal bar diameter, mm. Lap: lap this bar belongs to (null = unspliced).
    private readonly record struct Bar(double X, double Y, double Phi, int? Lap);

    // Row: index into the Y-ordered rows. RowIsHorizontalLayer: the bar's row counts as a horizontal layer.
    private readonly record struct RowBar(
        Bar Bar,
        int Row,
        bool RowIsHorizontalLayer);

    /// <summary>Two bars and the clear spacing between them, mm.
    /// <see cref="Layer"/> and <see cref="Lap"/> say what geometry the two bars share.</summary>
    public readonly record struct GoverningBarPair(
        double X1, double Y1, double Phi1,
        double X2, double Y2, double Phi2,
        BarLayerRelation Layer,
        BarLapRelation Lap)
    {
        /// <summary>
        /// For example, bars at (0, 0) with Phi 16 and (40, 30) with Phi 20 are 50 apart centre to
        /// centre. Their clear spacing is 50 - 18 = 32.
        /// </summary>
        public double CentreDistance_mm => Math.Sqrt((X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1));
        public double ClearSpacing_mm => CentreDistance_mm - (Phi1 + Phi2) / 2.0;
        public double LargerDiameter_mm => Math.Max(Phi1, Phi2);
    }

    // Who the challenger governs against: its utilisation, and its clear spacing where the two are tied.
    private static bool Outranks(GoverningBarPair challenger, double challengerUtilization,
        GoverningBarPair held, double heldUtilization)
    {
        // The tolerance is applied both ways, so ratios within 1e-9 of each other, including two
        // infinities, fall through to the clear-spacing comparison.
        if (challengerUtilization > heldUtilization + UtilizationTieTolerance)
            return true;
        if (heldUtilization > challengerUtilization + UtilizationTieTolerance)
            return false;

        return challenger.ClearSpacing_mm < held.ClearSpacing_mm - PolygonReadBackNoiseMm;
    }

    // The utilisation is the demanded minimum clear spacing over the provided one. A pair with no positive clear
    // spacing is infinitely utilised.
    private static double Utilization(GoverningBarPair pair, double aggregateSize_mm, BarClearSpacingK1 k1) =>
        pair.ClearSpacing_mm > 0
            ? EC2DetailingChecker.MinimumClearSpacing(pair, aggregateSize_mm, k1) / pair.ClearSpacing_mm
            : double.PositiveInfinity;

    // Enumerates every pair of lumped bars, except bars of one lap that touch or stand apart.
    private static IEnumerable<GoverningBarPair> Pairs(ConcreteSection section, MemberOrientation orientation, SectionLaps? laps)
    {
        var bars = section.LumpedReinforcementGeometries
            .Select(b => new Bar(
                b.Centroid.X.Millimeters,
                b.Centroid.Y.Millimeters,
                b.Diameter.Millimeters,
                laps?.LapOf((b.Geom as BarGeom)?.BarId)))
            .ToList();
        // With fewer than two bars nothing is yielded, which is what makes Evaluate and
        // SmallestClearGapPair return null.
        if (bars.Count < 2)
            yield break;

        // Row indices follow ascending Y, and bars within a row run by ascending X. A different
        // index therefore always means a different row.
        var rows = IntoRows(bars, b => b.Y)
            .Select(g => g.OrderBy(b => b.X).ToList())
            .OrderBy(r => r[0].Y)
            .ToList();

        // A row counts as a horizontal layer when the orientation stacks horizontal layers, no level cuts two webs,
        // and the row holds at least FewestBarsInAHorizontalLayer bars.
        bool stacksLayers = orientation.StacksHorizontalLayers && !ConcreteSlices.AnyLevelCutsTwoWebs(section.ConcreteGeometries, section.ReinforcementCentroids);

        // The flag is per row, so with three as the minimum, a two-bar row never counts as a
        // horizontal layer, even when layers stack.
        var ordered = rows
            .SelectMany((row, index) => row.Select(bar => new RowBar(
                bar,
                index,
                RowIsHorizontalLayer: stacksLayers && row.Count >= FewestBarsInAHorizontalLayer)))
            .ToList();

        for (int i = 0; i < ordered.Count; i++)
        {
            // Starting j after i yields each unordered pair once.
            for (int j = i + 1; j < ordered.Count; j++)
            {
                var a = ordered[i];
                var b = ordered[j];
                var pair = new GoverningBarPair(
                    a.Bar.X, a.Bar.Y, a.Bar.Phi,
                    b.Bar.X, b.Bar.Y, b.Bar.Phi,
                    Relation(a, b),
                    Lap: a.Bar.Lap is int lap && b.Bar.Lap is int otherLap && lap != otherLap
                        ? BarLapRelation.AdjacentLaps
                        : BarLapRelation.NotLapped);
                if (!LappedBarsTouchingOrApart(a, b, pair))
                    yield return pair;
            }
        }
    }

    // Bars of one lap whose clear spacing is not negative beyond noise contribute no governing value.
    private static bool LappedBarsTouchingOrApart(RowBar a, RowBar b, GoverningBarPair pair) =>
        a.Bar.Lap is int lap && lap == b.Bar.Lap &&
        pair.ClearSpacing_mm >= -TouchingBarsCentroidNoiseMm;

    // Bars on different horizontal layers, vertically aligned within the row tolerance, relate Between the layers;
    // every other pair relates Within.
    private static BarLayerRelation Relation(RowBar a, RowBar b)
    {
        // A vertical gap alone is not enough: both rows must be horizontal layers and the bars
        // aligned within 1 mm in X.
        if (a.Row != b.Row && a.RowIsHorizontalLayer && b.RowIsHorizontalLayer
            && Math.Abs(b.Bar.X - a.Bar.X) < RowToleranceMm)
            return BarLayerRelation.Between;

        return BarLayerRelation.Within;
    }
}
