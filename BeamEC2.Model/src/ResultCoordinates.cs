/*
 * Builds the sorted sets of beam positions, as XKey values that pair a coordinate with a section
 * side, where results are evaluated. These are an even grid over the whole beam, keys around
 * supports and point loads, and design sections per span plus reinforcement and dmin-offset
 * boundaries. The constructor fills each set from the BeamModel and the given shear zones, then
 * sorted-merges them into AllCoordinates. IsCoordinateFeasible is the shared filter that drops
 * keys outside the beam or on a support or load axis. AddExtraCoordinates returns a new instance
 * with more design sections and the other sets shared.
 */
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using static MoreLinq.Extensions.SortedMergeExtension;

namespace BeamEC2.Model;

public class ResultCoordinates
{
    /// <summary>
    /// 51 points give 50 equal intervals: for a 10 m beam the grid step is 0.2 m, and the two ends
    /// are held as Right(0) and Left(l).
    /// </summary>
    private const int NumberOfMinimumCalculationPoints = 51;
    /// <summary>
    /// 21 sections per span give 20 intervals, so a 6 m span gets a section every 0.3 m.
    /// </summary>
    private const int NumberOfDesignSectionsPerSpan = 21;
    /// <summary>
    /// 7 points across a support width W give 6 intervals of W/6, from X - W/2 to X + W/2
    /// inclusive.
    /// </summary>
    private const int NumberOfSupportWidthExtraPoints = 7;

    /// <summary>
    /// Shared instance whose five collections are all empty.
    /// </summary>
    public static ResultCoordinates Empty { get; } = new();

    private ResultCoordinates()
    {
        SpanCoordinates = new List<XKey>();
        SupportCoordinates = new List<XKey>();
        LoadCoordinates = new List<XKey>();
        DesignSectionCoordinates = new List<XKey>();
        AllCoordinates = new List<XKey>();
    }

    /// <summary>
    /// Stores the given collections as they are; only AddExtraCoordinates uses it.
    /// </summary>
    private ResultCoordinates(IReadOnlyCollection<XKey> spanCoordinates, IReadOnlyCollection<XKey> supportCoordinates,
        IReadOnlyCollection<XKey> loadCoordinates, IReadOnlyCollection<XKey> designSectionCoordinates,
        IReadOnlyList<XKey> allCoordinates)
    {
        SpanCoordinates = spanCoordinates;
        SupportCoordinates = supportCoordinates;
        LoadCoordinates = loadCoordinates;
        DesignSectionCoordinates = designSectionCoordinates;
        AllCoordinates = allCoordinates;
    }

    /// <summary>
    /// shearReinforcementZones feeds only the design sections.
    /// </summary>
    public ResultCoordinates(BeamModel model, List<ShearReinforcementZone> shearReinforcementZones)
    {
        Length l = model.Length;
        var spans = model.Spans;
        var supports = model.Supports;
        List<ConcentratedLoadBase> pointLoads = model.PointLoads.Concat<ConcentratedLoadBase>(model.PointMoments).ToList();
        var sri = model.ShearReinforcementOption;
        var li = model.LongitudinalReinforcementOption;

        // Range(1, 49) yields interior indices only; the end keys are added separately so each end
        // uses the side lying inside the beam.
        SpanCoordinates = Enumerable.Range(1, NumberOfMinimumCalculationPoints - 2).Select(i => i / (NumberOfMinimumCalculationPoints - 1.0) * l)
            .Select((x) => new XKey(x, SectionSide.Middle)).Prepend(XKey.Right(Length.Zero)).Append(XKey.Left(l))
            .ToList();
        // Each support gives its Left and Right keys, and wider supports add Middle points across
        // the width. Keys not strictly between the Center keys at zero and at the beam length are
        // dropped, which removes what falls outside end supports.
        SupportCoordinates = supports.SelectMany((sup) =>
            {
                XKey[] baseKeys = [XKey.Left(sup.X), XKey.Right(sup.X)];
                if (sup.Width.Millimeters <= 10) // totally arbitrary number
                {
                    return baseKeys;
                }

                return baseKeys.Concat(
                    Enumerable.Range(0, NumberOfSupportWidthExtraPoints).Select(i =>
                    {
                        // For W = 300 mm and i = 0..6 this gives offsets -150, -100, -50, 0, 50,
                        // 100, 150 mm; the i = 3 point lies on the support axis, where
                        // IsCoordinateFeasible drops it if it equals the support's Middle key.
                        Length deltaX = -sup.Width / 2 + i * sup.Width / (NumberOfSupportWidthExtraPoints - 1);
                        return new XKey(sup.X + deltaX, SectionSide.Middle);
                    }));
            }).OrderBy(x => x)
            .Where((x) => x > XKey.Center(Length.Zero) && x < XKey.Center(model.Length))
            .ToList();
        // Point forces and point moments both give a Left and a Right key at their global
        // position, so results on both sides of the jump are kept.
        LoadCoordinates = pointLoads
            .SelectMany(cl => new[]
            {
                XKey.Left(cl.X_Global), XKey.Right(cl.X_Global)
            }).OrderBy(x => x)
            .Where((x) => x > XKey.Center(Length.Zero) && x < XKey.Center(model.Length))
            .ToList();

        {
            // The set holds Middle keys only, which matches the way IsCoordinateFeasible
            // excludes points where results jump.
            var discontinuities = supports.Select(x => new XKey(x.X, SectionSide.Middle))
                .Concat(pointLoads.Select(x => new XKey(x.X_Global, SectionSide.Middle))).ToHashSet();

            // For each span, one point lies dmin beyond the left support's edge X1 and one lies
            // dmin before the right support's edge X0, with dmin taken on the side facing into the
            // span.
            List<XKey> dmin_before = new();
            foreach (var span in spans)
            {
                dmin_before.Add(new XKey(span.LeftSupport.X1 + model.dmin(XKey.Right(span.LeftSupport.X1)),
                    SectionSide.Middle));
                dmin_before.Add(new XKey(span.RightSupport.X0 - model.dmin(XKey.Left(span.RightSupport.X0)),
                    SectionSide.Middle));
            }

            // Per span: Right(X0), 19 Middle points and Left(X1), followed by the dmin points, the
            // load keys and both-side keys at each shear reinforcement zone boundary.
            var spanSectionsNear0dmin =
                spans.SelectMany(span => Enumerable.Range(1, NumberOfDesignSectionsPerSpan - 2)
                    .Select(i => span.X0 + i / (NumberOfDesignSectionsPerSpan - 1.0) * span.Length)
                    .Select((x) => new XKey(x, SectionSide.Middle))
                    .Prepend(XKey.Right(span.X0)).Append(XKey.Left(span.X1))).Concat(dmin_before)
                .Concat(LoadCoordinates).Concat(shearReinforcementZones.SelectMany(x => new[]
                    { XKey.Left(x.X0), XKey.Right(x.X0),XKey.Left(x.X1), XKey.Right(x.X1) }));

            // A null shear reinforcement option contributes no keys.
            var shearReinforcementGroupZonesNear0dmin = sri?.ReinforcementGroups.SelectMany(x => new[]
            {
                XKey.Left(x.X0), XKey.Right(x.X0), XKey.Left(x.X1), XKey.Right(x.X1)
            }) ?? Enumerable.Empty<XKey>();

            // Each upper-edge group adds Center keys one anchorage length (relative length times
            // diameter) inside each end. A bent end adds a Left key 0.01 mm outside the end and a
            // Right key at it, while a straight end adds one Center key.
            var longitudinalReinforcementGroupZonesNear0dmin = li?.UpperEdgeReinforcementGroups.SelectMany(x =>
            {
                XKey[] baseKeys =
                [
                    XKey.Center(x.X0 + model.ConcreteMaterial.Ue_ActualRelativeAnchorageLength * x.Diameter),
                    XKey.Center(x.X1 - model.ConcreteMaterial.Ue_ActualRelativeAnchorageLength * x.Diameter),
                ];

                return baseKeys
                    .Concat(x.LeftAnchorage == EndAnchorageType.Bent
                        ? [XKey.Left(x.X0 - 0.01.Millimeters()), XKey.Right(x.X0)]
                        : [XKey.Center(x.X0)])
                    .Concat(x.RightAnchorage == EndAnchorageType.Bent
                        ? [XKey.Left(x.X1), XKey.Right(x.X1 + 0.01.Millimeters())]
                        : [XKey.Center(x.X1)]);
            }) ?? Enumerable.Empty<XKey>();
            // Same key pattern for lower-edge groups, using the lower-edge relative anchorage
            // length.
            var longitudinalReinforcementGroupZonesNear0dmin2 = li?.LowerEdgeReinforcementGroups.SelectMany(x =>
            {
                XKey[] baseKeys =
                [
                    XKey.Center(x.X0 + model.ConcreteMaterial.Le_ActualRelativeAnchorageLength * x.Diameter),
                    XKey.Center(x.X1 - model.ConcreteMaterial.Le_ActualRelativeAnchorageLength * x.Diameter),
                ];

                return baseKeys
                    .Concat(x.LeftAnchorage == EndAnchorageType.Bent
                        ? [XKey.Left(x.X0 - 0.01.Millimeters()), XKey.Right(x.X0)]
                        : [XKey.Center(x.X0)])
                    .Concat(x.RightAnchorage == EndAnchorageType.Bent
                        ? [XKey.Left(x.X1), XKey.Right(x.X1 + 0.01.Millimeters())]
                        : [XKey.Center(x.X1)]);
            }) ?? Enumerable.Empty<XKey>();
            // The last support's position serves as the beam end here; Distinct before sorting
            // leaves one key for positions given by several sources.
            DesignSectionCoordinates = spanSectionsNear0dmin.Concat(shearReinforcementGroupZonesNear0dmin)
                .Concat(longitudinalReinforcementGroupZonesNear0dmin).Concat(longitudinalReinforcementGroupZonesNear0dmin2)
                .Where(x => IsCoordinateFeasible(x, supports.Last().X, discontinuities))
                .Distinct().OrderBy(x => x).ToList();

            // Filter out discontinuous cross-section points
            AllCoordinates = SpanCoordinates
                .SortedMerge(MoreLinq.OrderByDirection.Ascending, [DesignSectionCoordinates, SupportCoordinates, LoadCoordinates])
                .Distinct().Where(x => IsCoordinateFeasible(x, supports.Last().X, discontinuities)).ToList().AsReadOnly();
        }
    }

    public IReadOnlyCollection<XKey> SpanCoordinates { get; }
    public IReadOnlyCollection<XKey> SupportCoordinates { get; }
    public IReadOnlyCollection<XKey> LoadCoordinates { get; }
    public IReadOnlyCollection<XKey> DesignSectionCoordinates { get; }
    /// <summary>
    /// SortedMerge needs every input ascending, which holds because the grid is generated in order
    /// and the other three are sorted; Distinct then keeps that order. AddExtraCoordinates does not
    /// update this list.
    /// </summary>
    public IReadOnlyList<XKey> AllCoordinates { get; }

    /// <summary>
    /// Example: Left(0) and a Middle key at a support are rejected, while Right(0) and Left/Right
    /// keys beside a support are kept.
    /// </summary>
    private static bool IsCoordinateFeasible(XKey xKey, Length maxLength, IReadOnlySet<XKey> discontinuities)
    {
        if (xKey < XKey.Center(Length.Zero) || xKey > XKey.Center(maxLength))
        {
            return false;
        }

        // At the left beam end only the right-hand section lies inside the beam, so Left and
        // Middle keys at zero are rejected.
        if (xKey.X.AboutEqual(Length.Zero) && xKey.SectionSide is not SectionSide.Right)
        {
            return false;
        }

        // At the right end only the Left section lies inside the beam.
        if (xKey.X.AboutEqual(maxLength) && xKey.SectionSide is not SectionSide.Left)
        {
            return false;
        }

        // Supports and point loads are stored as Middle keys, so only the exact grid point is
        // dropped and the Left/Right keys beside it remain.
        if (discontinuities.Contains(xKey))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Extras join only when strictly between the first and last design sections, so
    /// DesignSectionCoordinates must be non-empty for First and Last. Extras skip
    /// IsCoordinateFeasible, and the other four collections are passed through unchanged.
    /// </summary>
    internal ResultCoordinates AddExtraCoordinates(List<XKey> extraResultCoordinates)
    {
        return new ResultCoordinates(SpanCoordinates, SupportCoordinates, LoadCoordinates,
            DesignSectionCoordinates.Concat(extraResultCoordinates
                    .Where(x => x > DesignSectionCoordinates.First() && x < DesignSectionCoordinates.Last())).Distinct()
                .OrderBy(x => x).ToList(), AllCoordinates);
    }
}
