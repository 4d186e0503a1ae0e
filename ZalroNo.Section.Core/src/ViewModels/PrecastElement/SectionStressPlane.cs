using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.StageSteps;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Builds the strain, force and stress diagram data of the serviceability
/// stress plane card, either from a member's carried stage state or from an
/// explicit checked-stress read, over the committed member's frame.
/// </summary>
public static class SectionStressPlane
{
    // One depth level (strand and bar alike are grouped by depth to build the chart).
    private const double SameLevel_m = 0.001;

    /// <summary>
    /// Draws the diagrams a member's <see cref="SectionStageState"/> describes:
    /// the carried chain's concrete stresses, strain plane and tendon stresses,
    /// with no carried neutral-axis depth.
    /// </summary>
    public static (StrainForceDiagramData Diagrams, NeutralAxisPlace? Place) Of(SectionStageState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        var chain = state.CarriedChain;
        bool cracked = state.Carried.Crack is CrackState.Cracked;
        SectionFrame frame = state.Frame;
        // Compressive stress is negative here, so the fibre with the lower stress is the
        // compressed one; on equal stresses the top fibre is taken as compressed.
        bool compressionAtBottom = chain.ConcreteStressAt_MPa(frame.Bottom_m)
                                   < chain.ConcreteStressAt_MPa(frame.Top_m);
        var anchors = Drawn(frame, cracked, compressionAtBottom,
            chain.ConcreteStressAt_MPa, chain.Plane.StrainAt,
            level => chain.Tendons[level].Stress.Value.Megapascals,
            BarStresses(state.Bars),
            null, TotalStrainAxis(chain.Plane.StrainAt(frame.Top_m), chain.Plane.StrainAt(frame.Bottom_m)));
        // The chain's strain plane is the total response, creep and shrinkage included.
        return (anchors.Diagrams with { StrainIncludesCreepAndShrinkage = true }, anchors.Place);
    }

    /// <summary>
    /// Draws the diagrams of an explicit checked-stress read, interpolating
    /// its fibre stresses and strains linearly over the depth, with the
    /// zero-stress depth carried when it lies inside the section; the state
    /// supplies the frame only.
    /// </summary>
    public static (StrainForceDiagramData Diagrams, NeutralAxisPlace? Place) Read(
        SectionStageState state, CheckedStressState read)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(read);
        SectionFrame frame = state.Frame;
        bool compressionAtBottom = read.Bottom_MPa < read.Top_MPa;
        // Linear between the fibres: with Top_m 0.5, Bottom_m 0, top −10 and bottom 2, y 0.25
        // gives −10 + 12·0.25/0.5 = −4. A zero-height frame divides by zero.
        double YAt(double y_m, double top, double bottom) => top + ((bottom - top) * (frame.Top_m - y_m) / (frame.Top_m - frame.Bottom_m));
        double stressAt_MPa(double y_m) => YAt(y_m, read.Top_MPa, read.Bottom_MPa);
        double strainAt(double y_m) => YAt(y_m, read.TopStrain, read.BottomStrain);
        // A zero depth is kept only strictly between 0 and H mm. A missing or outside depth
        // becomes NaN, never null, so this path always yields a place: the wholly-compressed or
        // wholly-in-tension one.
        return Drawn(frame, read.IsCracked, compressionAtBottom, stressAt_MPa, strainAt,
            level => read.StrandStress_MPa[level],
            BarStresses(read.Bars),
            read.ZeroStressDepth_m is { } zero
                && zero * 1000 is var zero_mm && zero_mm > 0 && zero_mm < (frame.Top_m - frame.Bottom_m) * 1000
                ? zero_mm : double.NaN,
            ElasticStrainAxis(read.ZeroStressDepth_m is { } d && d * 1000 is var d_mm && d_mm > 0
                && d_mm < (frame.Top_m - frame.Bottom_m) * 1000 ? d_mm : double.NaN,
                compressionAtBottom, compressionAtBottom ? read.Bottom_MPa : read.Top_MPa));
    }

    // The bars' centroid height, steel area, strain and stress as plain doubles.
    private static ImmutableArray<(double Bar_m, double Area_m2, double Strain, double Stress_MPa)> BarStresses(
        IEnumerable<WorkingReinforcementState> bars) =>
        ImmutableCollectionsMarshal.AsImmutableArray(bars
            .Select(bar => (bar.Centroid.Y.Meters, bar.Area.SquareMeters, bar.Strain, bar.Stress.Megapascals)).ToArray());

    // The drawn total strain's axis: a wholly-compressed or wholly-in-tension
    // regime when both fibres share a sign, otherwise a crossing with no
    // carried depth.
    private static SectionAxis TotalStrainAxis(double top, double bottom)
    {
        // With both fibres at zero strain the section counts as wholly compressed, because this
        // test runs first.
        if (top <= 0 && bottom <= 0)
            return new SectionAxis.WhollyCompressed(SectionPanelCopy.WholeSection("total ε",
                new NeutralAxisPlace.WhollyCompressed()));
        if (top >= 0 && bottom >= 0)
            return new SectionAxis.WhollyInTension(SectionPanelCopy.WholeSection("total ε",
                new NeutralAxisPlace.WhollyInTension()));
        return new SectionAxis.CrossesWithNoCarriedDepth();
    }

    // The elastic strain plane's axis: carried at the zero-stress depth when
    // there is one, otherwise a wholly-regime axis set by the compressed
    // fibre's stress sign.
    private static SectionAxis ElasticStrainAxis(double carriedZero_mm, bool compressionAtBottom,
        double compressedFibre_MPa) =>
        double.IsNaN(carriedZero_mm)
            ? compressedFibre_MPa >= 0
                ? new SectionAxis.WhollyInTension(SectionPanelCopy.WholeSection("elastic ε",
                    new NeutralAxisPlace.WhollyInTension()))
                : new SectionAxis.WhollyCompressed(SectionPanelCopy.WholeSection("elastic ε",
                    new NeutralAxisPlace.WhollyCompressed()))
            : new SectionAxis.CarriedAt(carriedZero_mm, SectionPanelCopy.SectionAxisDepth(carriedZero_mm, compressionAtBottom));

    /// <summary>
    /// Builds the diagram data and the neutral-axis place from the fibre
    /// stress and strain functions over the frame: steel layers grouped by
    /// depth, the linear stress block, and the drawn concrete, bar and strand
    /// positions.
    /// </summary>
    private static (StrainForceDiagramData Diagrams, NeutralAxisPlace? Place) Drawn(SectionFrame frame, bool cracked,
        bool compressionAtBottom,
        Func<double, double> stressAt_MPa, Func<double, double> strainAt,
        Func<int, double> strandStress_MPa,
        ImmutableArray<(double Bar_m, double Area_m2, double Strain, double Stress_MPa)> barStresses,
        double? carriedZeroStress_mm, SectionAxis drawnStrainAxis)
    {
        double top = frame.Top_m;
        double bottom = frame.Bottom_m;
        double compression_m = compressionAtBottom ? bottom : top;
        double H_mm = (top - bottom) * 1000;

        // Depths run from the compression fibre; x is mirrored when the bottom
        // fibre is the compressed one.
        double DepthOf(double y_m) => Math.Abs(y_m - compression_m) * 1000;
        // Mirroring x keeps the outline in step with depths measured up from the bottom fibre.
        double XOf(double x_m) => (compressionAtBottom ? -x_m : x_m) * 1000;
        IReadOnlyList<(double X_mm, double Depth_mm)> Outline(ImmutableArray<SectionPoint> loop) =>
            [.. loop.Select(point => (XOf(point.X_m), DepthOf(point.Y_m)))];

        // The compression- and tension-fibre concrete stresses.
        double compressionStress_MPa = stressAt_MPa(compression_m);
        double tensionStress_MPa = stressAt_MPa(compressionAtBottom ? top : bottom);
        // The strand index is taken before grouping. It must match the tendon or strand-stress
        // order of the source, so StrandsInStateOrder cannot be reordered.
        ImmutableArray<(double Depth_mm, int Count, double Area_mm2, double Force_kN, double Stress_MPa, double Strain, bool OnThePlane)> levels = [
            .. frame.StrandsInStateOrder.Select((strand, i) =>
                    (strand.Y_m, strand.Area_m2, Stress_MPa: strandStress_MPa(i)))
                .GroupBy(strand => Math.Round(strand.Y_m / SameLevel_m))
                .Select(level =>
                {
                    double y_m = level.Average(strand => strand.Y_m);
                    double area_mm2 = level.Sum(strand => strand.Area_m2) * 1e6;
                    // MPa times mm² gives N, and dividing by 1000 gives kN. For example, 1200 MPa
                    // on 100 mm² gives 120 kN. The level stress that follows is this force over
                    // the summed area, an area-weighted mean. A zero total area gives NaN or
                    // infinity.
                    double force_kN = level.Sum(strand => strand.Stress_MPa * strand.Area_m2 * 1e6) / 1000;
                    return (
                        Depth_mm: DepthOf(y_m),
                        Count: level.Count(),
                        Area_mm2: area_mm2,
                        Force_kN: force_kN,
                        Stress_MPa: force_kN * 1000 / area_mm2,
                        Strain: -strainAt(y_m),
                        OnThePlane: true);
                }),
            .. barStresses
                .GroupBy(bar => Math.Round(bar.Bar_m / SameLevel_m))
                .Select(level =>
                {
                    double area_mm2 = level.Sum(bar => bar.Area_m2) * 1e6;
                    double force_kN = level.Sum(bar => bar.Stress_MPa * bar.Area_m2 * 1e6) / 1000;
                    return (
                        Depth_mm: DepthOf(level.Average(bar => bar.Bar_m)),
                        Count: level.Count(),
                        Area_mm2: area_mm2,
                        Force_kN: force_kN,
                        Stress_MPa: force_kN * 1000 / area_mm2,
                        Strain: -level.Average(bar => bar.Strain),
                        OnThePlane: false);
                })
        ];
        // Layers run from the compression fibre down. OrderBy is stable, so a strand level and a
        // bar level at the same depth stay separate, with the strand level first. The layer-force
        // indices follow this order.
        levels = [.. levels.OrderBy(level => level.Depth_mm)];

        // The stress plane's N.A.: inside at the carried depth when there is
        // one, the stress regime of the compression fibre when the carried
        // depth is not a number, and no place when none is carried.
        double carriedZero_mm = carriedZeroStress_mm.GetValueOrDefault(double.NaN);
        // For example, H 500 with depth 120 and compression at the bottom gives Inside at 380.
        NeutralAxisPlace? place = carriedZeroStress_mm switch
        {
            { } kcd when double.IsNaN(kcd) => compressionStress_MPa >= 0
                ? new NeutralAxisPlace.WhollyInTension()
                : new NeutralAxisPlace.WhollyCompressed(),
            { } kcd => new NeutralAxisPlace.Inside(compressionAtBottom ? H_mm - kcd : kcd),
            null => null
        };
        AnalysisStageInfo stage = new(cracked ? 2 : 1, "SLS", cracked);

        // A wholly compressed section puts the axis at H and a wholly tensioned one at 0. With no
        // carried depth, as from Of, the axis depth is NaN.
        NeutralAxisInfo neutral = place switch
        {
            NeutralAxisPlace.Inside => new NeutralAxisInfo(carriedZero_mm, 0, H_mm),
            NeutralAxisPlace.WhollyCompressed => new NeutralAxisInfo(H_mm, 0, H_mm),
            NeutralAxisPlace.WhollyInTension => new NeutralAxisInfo(0, 0, H_mm),
            null => new NeutralAxisInfo(double.NaN, 0, H_mm)
        };
        // Fibre strains, sign-flipped like the layers'.
        double compressionStrain = -strainAt(compression_m);
        double tensionStrain = -strainAt(compressionAtBottom ? top : bottom);
        var strain = new StrainDistributionData(
            compressionStrain, tensionStrain,
            [
                .. levels.Select(level => new ReinforcementLayerStrain(
                    level.Depth_mm, level.Strain, level.Count, level.Area_mm2))
            ]);
        var layerForces = new ReinforcementLayerForce[levels.Length];
        for (int i = 0; i < levels.Length; i++)
        {
            var level = levels[i];
            // Only a positive layer force sets this flag.
            layerForces[i] = new ReinforcementLayerForce(
                i, level.Depth_mm, level.Force_kN, level.Stress_MPa, level.Force_kN > 0, level.OnThePlane);
        }
        // The block depth is H whenever the axis is not inside, in tension as well as in
        // compression. A cracked section gets no linear profile.
        StressBlockData stressBlock = new StressBlockData(StressBlockType.Linear, Math.Abs(compressionStress_MPa),
            place is NeutralAxisPlace.Inside ? carriedZero_mm : H_mm,
            null,
            cracked ? null : new LinearStressProfile(compressionStress_MPa, tensionStress_MPa));
        var anchors = new StrainForceDiagramData(
            stage, neutral, strain, null, layerForces, stressBlock, H_mm,
            [.. frame.ConcreteLoops_m.Select(loop => Outline(loop))],
            [
                .. frame.Bars.Concat(frame.ToppingBars).Select(bar =>
                    new DiagramBarPosition(XOf(bar.X_m), DepthOf(bar.Y_m),
                        EquivalentDiameter.Of(Area.FromSquareMeters(bar.Area_m2)).Millimeters))
            ],
            [
                .. frame.DrawnStrands.Select(strand =>
                    new DiagramBarPosition(XOf(strand.X_m), DepthOf(strand.Y_m),
                        EquivalentDiameter.Of(Area.FromSquareMeters(strand.Area_m2)).Millimeters))
            ],
            compressionAtBottom, null) { ZeroLineName = "σ = 0", SectionAxisOfDrawnStrain = drawnStrainAxis,
            AbsentStrandPositions = [
                .. frame.AbsentStrands.Select(strand =>
                    new DiagramBarPosition(XOf(strand.X_m), DepthOf(strand.Y_m),
                        EquivalentDiameter.Of(Area.FromSquareMeters(strand.Area_m2)).Millimeters))
            ],
            UncutOutlines = [.. frame.SlabLoops_m.Select(loop => Outline(loop))] };
        return (anchors, place);
    }
}
