/*
 * Holds shared static state for the check engine: fixed lists of check types per member kind,
 * reusable missing-input reasons, per-input caches and async-local overrides. The nested
 * BeamFireOutline describes a beam cross-section as straight segments in millimetres, with the
 * origin at the bottom-left corner and y measured up from the bottom face. Its factories build
 * rectangular, T and inverted-T outlines. The exposure then chooses whether the top face counts
 * when measuring a point's distance to the nearest face or to the soffit. The remaining helpers
 * are small predicates and expression builders for minimum fire moments, concrete stress limits
 * and shear and torsion outcomes.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using MathNet.Numerics.LinearAlgebra;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using Serilog;
using Serilog.Context;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private static readonly DesignCheckType[] BeamFireChecks = [DesignCheckType.FireBeamAxisDistance];
    private static readonly MissingInputReason NoExposureReason = MissingInputReason.FireExposure("No exposed sides are set.");

    internal static readonly MissingInputReason NoBendingDemandReason = MissingInputReason.BendingDemand("No axial force or bending moment has been entered.");
    private static readonly EC2BendingStrengthCalculator BendingCalculator = new();
    /// <summary>
    /// ConditionalWeakTable ties each cached dictionary to the lifetime of its SectionCheckInput,
    /// so the cache does not keep an input alive and is dropped with it. The inner
    /// ConcurrentDictionary lets concurrent checks on the same input read and add StepExpr entries
    /// keyed by ActionValues.
    /// </summary>
    private static readonly ConditionalWeakTable<SectionCheckInput, ConcurrentDictionary<ActionValues, StepExpr>> ShiftLengths = new();

    private static readonly DesignCheckType[] ColumnFireChecks = [DesignCheckType.FireColumn];
    private static readonly DesignCheckType[] WallFireChecks = [DesignCheckType.FireWall];
    private static readonly MissingInputReason NoBucklingLengthReason = MissingInputReason.BucklingLengthInFire("No buckling length in fire is set.");
    private static readonly MissingInputReason NoClearHeightReason = MissingInputReason.BucklingLengthInFire("No clear height is set.");
    private static readonly MissingInputReason NoBracingReason = MissingInputReason.Bracing("No bracing is set.");
    private static readonly MissingInputReason NoWallExposureReason = MissingInputReason.WallFireExposure("No exposed sides of the wall are set.");
    private static readonly MissingInputReason NoUlsCompressionReason = MissingInputReason.Combination(LimitState.ULS, "No ULS combination compresses the section, which $\\mu_{fi}$ divides by.");
    internal static readonly MissingInputReason NoSlsCharacteristicCombinationReason = MissingInputReason.Combination(LimitState.SLS_Characteristic, "No characteristic SLS load combination: choose a characteristic SLS equation or enter the forces directly.");
    internal static readonly MissingInputReason NoQuasiPermanentCombinationReason = MissingInputReason.Combination(LimitState.SLS_QuasiPermanent, "No quasi-permanent SLS load combination: choose a quasi-permanent SLS equation or enter the forces directly.");
    internal static readonly MissingInputReason NoReinforcementReason = MissingInputReason.Reinforcement("No reinforcement has been added.");
    internal static readonly MissingInputReason NoSlabLayersReason = MissingInputReason.SlabReinforcementLayers("No slab reinforcement layers have been entered.");
    internal static readonly MissingInputReason SectionUnavailableReason = MissingInputReason.AnalysableSection("The section could not be built from the geometry and reinforcement entered.");
    private static readonly MissingInputReason BarsOnOneSideReason = MissingInputReason.BarsOnBothSides("The link spacing limits are measured to h′, which needs bars on both sides of the section's centroid.");
    internal static readonly DesignCheckType[] HollowCoreFireChecks =
    [
        DesignCheckType.FireSlabThickness,
        DesignCheckType.FireStrandAxisDistance,
        DesignCheckType.FireShearAtSupport,
    ];
    private static readonly DesignCheckType[] SlabStripFireChecks = [DesignCheckType.FireSolidSlabThickness, DesignCheckType.FireAxisDistance];
    internal static readonly DesignCheckType[] HollowCoreSectionFireChecks =
    [
        DesignCheckType.FireStrandAxisDistance,
        DesignCheckType.FireShearAtSupport,
    ];
    internal static readonly MissingInputReason NoFireCombinationReason = MissingInputReason.FireCombination("No fire combination: enter the characteristic loads it is combined from.");
    private static readonly MissingInputReason NoShearInFireCombinationReason = MissingInputReason.ShearForce("No fire combination carries a shear force.");
    /// <summary>
    /// Only the three Swedish editions carry a reference text. General, Norwegian, Danish and
    /// Finnish hold null.
    /// </summary>
    private static readonly NationalAnnexEditionTable<string> ArmScaledVerticalLinkFactor = new()
    {
        General = null,
        Norwegian = null,
        Danish = null,
        Finnish = null,
        SwedishEks11 = "EKS 11 Avd. D kap. 2.1.1 J.3(3) Allmänt råd",
        SwedishEks12 = "EKS 12 Avd. D kap. 2.1.1 J.3(3) Allmänt råd",
        SwedishBfs2024_6 = "SS-EN 1992, gen. 1/NA:2025 J.3(3)",
    };

    internal static readonly MissingInputReason NoUlsCombinationReason =
            MissingInputReason.Combination(LimitState.ULS, "No ULS load combination: choose a ULS equation or enter the forces directly.");
    private static readonly MissingInputReason NoShearForceReason = MissingInputReason.ShearForce("No shear force has been entered.");
    private sealed partial record BeamFireOutline(
        double B, double H, double A_c, double X_left, double X_right, bool IsTSection,
        IReadOnlyList<(double X1, double Y1, double X2, double Y2)> ThreeSides,
        IReadOnlyList<(double X1, double Y1, double X2, double Y2)> AllSides,
        FireOutline.InvertedT? BottomFlange)
    {
        /// <summary>
        /// Bottom, left and right faces make up the three-sided set, and the top face at y = height
        /// is added for all sides. For example, 300 by 500 gives A_c = 150000, X_left = 0 and
        /// X_right = 300.
        /// </summary>
        public static BeamFireOutline Rectangle(double width, double height) => new(
                width,
                height,
                width * height,
                0,
                width,
                false,
                [(0, 0, width, 0), (0, 0, 0, height), (width, 0, width, height)],
                [(0, 0, width, 0), (0, 0, 0, height), (width, 0, width, height), (0, height, width, height)],
                null
                );

        /// <summary>
        /// The flange sits on top of a centred web. B is recorded as the web width, and the area is
        /// taken from the input rather than recomputed.
        /// </summary>
        public static BeamFireOutline TSection(FireOutline.TSection t)
        {
            // Half the difference between flange and web widths is the flange projection on each
            // side. For example, a flange of 1000 and a web of 300 give sloping = 350 and corner =
            // 650, so the web spans x = 350 to 650.
            var sloping = (t.FlangeWidth - t.WebWidth) / 2;
            var corner = sloping + t.WebWidth;
            var depth = t.OverallHeight;
            var top = (X1: 0D, Y1: depth, X2: t.FlangeWidth, Y2: depth);
            // The eight faces run round the outline: web bottom, right web side, right flange
            // underside, right flange end, flange top, left flange end, left flange underside,
            // left web side. Segment direction does not matter, because DistanceToSegment is
            // symmetric in the end points.
            List<(double X1, double Y1, double X2, double Y2)> faces =
            [
                (sloping, 0, corner, 0),
                (corner, 0, corner, t.WebDepth),
                (corner, t.WebDepth, t.FlangeWidth, t.WebDepth),
                (t.FlangeWidth, t.WebDepth, t.FlangeWidth, depth),
                top,
                (0, t.WebDepth, 0, depth),
                (0, t.WebDepth, sloping, t.WebDepth),
                (sloping, 0, sloping, t.WebDepth),
            ];
            // Three-sided exposure drops only the flange top, found by tuple value equality with
            // top. The flange undersides stay as heated faces.
            return new BeamFireOutline(
                t.WebWidth,
                depth,
                t.Area_mm2,
                sloping,
                corner,
                true,
                [.. faces.Where(f => f != top)],
                faces,
                null);
        }
        /// <summary>
        /// The lower block spans x = 0 to stem, with height lowerDepth. The upper block spans x =
        /// overhang to overhang + flange, with height upperDepth. Equal widths go to Rectangle, so
        /// that result has no BottomFlange. For example, stem 400, lowerDepth 200, flange 200,
        /// upperDepth 300 and overhang 100 give overall depth 500, A_c = 80000 + 60000 = 140000,
        /// X_left = 100 and X_right = 300.
        /// </summary>
        public static BeamFireOutline InvertedT(FireOutline.InvertedT t)
        {
            var (stem, lowerDepth, flange, upperDepth, overhang) = t;
            var overall = lowerDepth + upperDepth;
            if (stem == flange)
            {
                return Rectangle(stem, overall);
            }
            var top = (overhang, overall, overhang + flange, overall);
            // A horizontal ledge is added only where the lower block sticks out beyond the upper
            // one. That is on the right when overhang + flange < stem, and on the left when
            // overhang > 0. With the example above, ledges run from x = 400 to 300 and from x =
            // 100 to 0, both at y = 200.
            List<(double X1, double Y1, double X2, double Y2)> outline =
            [
                (0, 0, stem, 0), (stem, 0, stem, lowerDepth),
                .. (overhang + flange < stem ? new[] { (stem, lowerDepth, overhang + flange, lowerDepth) } : []),
                (overhang + flange, lowerDepth, overhang + flange, overall),
                (overhang, overall, overhang, lowerDepth),
                .. (overhang > 0 ? new[] { (overhang, lowerDepth, 0, lowerDepth) } : []),
                (0, lowerDepth, 0, 0),
            ];
            // The top segment is left out of the three-sided list and appended last for all sides.
            // The input shape is kept as BottomFlange and IsTSection is false.
            return new BeamFireOutline(
                stem, overall, stem * lowerDepth + flange * upperDepth, overhang, overhang + flange, false,
                outline, [.. outline, top], t);
        }
        /// <summary>
        /// The switch has no default arm, so any exposure value other than these two throws
        /// SwitchExpressionException.
        /// </summary>
        public IReadOnlyList<(double X1, double Y1, double X2, double Y2)> Faces(BeamFireExposure exposure) => exposure switch
        {
            BeamFireExposure.ThreeSides => ThreeSides,
            BeamFireExposure.AllSides => AllSides,
        };
        /// <summary>
        /// Three-sided exposure measures only from the bottom, while all sides take the nearer of
        /// bottom and top. For example, with H = 500 and y = 450, ThreeSides gives 450 and AllSides
        /// gives 50.
        /// </summary>
        public double SoffitDistance(double y, BeamFireExposure exposure) => exposure switch
        {
            BeamFireExposure.ThreeSides => y,
            BeamFireExposure.AllSides => Math.Min(y, H - y),
        };
        /// <summary>
        /// This is the smallest point-to-segment distance over the faces that the exposure selects.
        /// </summary>
        public double NearestFace(double x, double y, BeamFireExposure exposure) => Faces(exposure).Min(f => DistanceToSegment(x, y, f));

        /// <summary>
        /// The point is projected onto the segment's line, and the parameter t is clamped to [0, 1]
        /// so that a projection beyond either end falls back to the nearer end point. For example,
        /// with segment (0,0)-(300,0) the point (50,40) gives t ≈ 0.167, foot (50,0) and distance
        /// 40. The point (-30,40) gives a negative t, clamped to 0, and distance 50 to (0,0).
        /// </summary>
        private static double DistanceToSegment(double x, double y, (double X1, double Y1, double X2, double Y2) f)
        {
            var dx = f.X2 - f.X1;
            var dy = f.Y2 - f.Y1;
            var t = Math.Clamp(((x - f.X1) * dx + (y - f.Y1) * dy) / (dx * dx + dy * dy), 0, 1);
            return Math.Sqrt(Math.Pow(x - (f.X1 + t * dx), 2) + Math.Pow(y - (f.Y1 + t * dy), 2));
        }
    }

    private static readonly MissingInputReason NoUlsMomentForLoadLevelReason = MissingInputReason.Combination(LimitState.ULS, "No ULS combination carries a moment in the fire combination's sense, which $\\eta_{fi}$ divides by.");
    private static readonly MissingInputReason NoSupportConditionReason = MissingInputReason.SupportCondition("No support condition is set.");
    private static readonly FireRow SlabCompressionRow = new("Fire resistance, wall", true);
    /// <summary>
    /// Like ShiftLengths, these tables hold per-input state only while the input object is
    /// reachable.
    /// </summary>
    private static readonly ConditionalWeakTable<SectionCheckInput, ShearGates> ShearGatesByInput = new();
    private static readonly ConditionalWeakTable<SectionCheckInput, SlsHistory> SlsHistories = new();
    private static readonly ConditionalWeakTable<SectionCheckInput, SlsHistory> LongTermHistories = new();
    /// <summary>
    /// Keyed by section and then by a double, each entry is a Lazy, so its ShearLeverArm is
    /// computed when Value is first read rather than when the entry is added.
    /// </summary>
    private static readonly ConditionalWeakTable<ConcreteSection, ConcurrentDictionary<double, Lazy<ShearLeverArm>>> PeakLevers = new();
    /// <summary>
    /// An AsyncLocal value flows with the current async context and is null until set, so an
    /// override set in one flow does not affect checks running in another.
    /// </summary>
    internal static readonly AsyncLocal<Func<UlsDesignActions, ShearLeverArm>?> LeverArmOverride = new();
    internal static readonly AsyncLocal<ShearLeverArmReading?> LeverArmReadingOverride = new();
    internal static readonly MissingInputReason NoCombinedShearTorsionReason = MissingInputReason.CombinedShearAndTorsion("No load combination carries both a shear force and a torsion moment.");
    private static readonly Length SameBondedLength = Length.FromMicrometers(1);
    private static readonly ConditionalWeakTable<SectionCheckInput, ShearTorsionGates> GatesByRun = new();
    internal static readonly AsyncLocal<TorsionNeglectGate?> TorsionNeglectGateOverride = new();

    private static readonly SymbolDef FlowSymbol = new(@"\frac{\Delta F_{\mathrm{d}}}{\Delta x}", null, false);
    private static readonly SymbolDef ShareSymbol = new(@"\beta", "f", true);
    /// <summary>
    /// Both conditions must hold. A negative Mx that Bends rejects does not count as negative
    /// bending.
    /// </summary>
    internal static bool HasNegativeBending(IDesignCase lc) => lc.Forces.Mx_kNm < 0 && Bends(lc.Forces.Mx_kNm);

    /// <summary>
    /// N_Ed,fi times e0 from the section depth forms the floor moment. A reversed sense wraps it
    /// with ReversedDesignMomentExpr, and otherwise DesignMomentExpr sets it against the applied
    /// combined fire moment. Both are built for the options' code version and the given units.
    /// </summary>
    private static StepExpr MinimumMoment(MinimumEccentricityApplication floor, [NaturalNotationAttribute] string symbol, ref FloorActions a)
    {
        var floorExpr = MinimumEccentricityFormula.MinimumMomentExpr(Expr.Var("N_Ed,fi", a.actions.N, ForceUnit.Kilonewton) with { Label = "design axial force in fire" }, MinimumEccentricityFormula.E0Expr(floor.SectionDepth, a.options.Version), a.options.Version, a.units);
        return floor.Sense == MinimumMomentSense.Reversed
            ? MinimumEccentricityFormula.ReversedDesignMomentExpr(symbol, floorExpr, a.options.Version, a.units)
            : MinimumEccentricityFormula.DesignMomentExpr(symbol, "M_Ed,fi,comb", floor.AppliedMoment, floorExpr, a.options.Version, a.units);
    }
    /// <summary>
    /// True when either the slab-alone or the composite loading carries a Vy shear force.
    /// </summary>
    internal static bool SplitCarriesVyShear<TResult>(LoadingConditionSplit.Stated split) where TResult : class, IPopupDesignResult =>
        split.SlabAlone.CarriesShear(ShearAxis.Vy) || split.Composite.CarriesShear(ShearAxis.Vy);

    /// <summary>The area-weighted mean height of the geometries' centroids.</summary>
    internal static double WeightedCentroidHeight(IReadOnlyCollection<CPGeom> geoms) => geoms.Sum(g => g.Area.SquareMillimeters * g.Centroid.Y.Millimeters) / geoms.Sum(g => g.Area.SquareMillimeters);

    /// <summary>Whether the axis carries a shear force while the ducts collapse the web width.</summary>
    internal static bool CarriesShearOnCollapsedWeb(Force axisDemand, SectionShearGeometry geom) => ShearDemands.Carries(axisDemand) && DuctWebReduction.WebWidthCollapses(geom);

    /// <summary>
    /// A null stated label returns the cracked label alone. Otherwise the two are joined with one
    /// space, stated first.
    /// </summary>
    private static string AngleLabel(string? stated, ref CrackedAngleLabel a) =>
        stated is null ? a.cracked : @$"{stated} {a.cracked}";

    /// <summary>
    /// The quasiPermanent flag selects the stress-limit check. The same demand, f_ck and limits go
    /// to either one.
    /// </summary>
    private static SlsConcreteStressResult WorstStressResult(
        StressReading demand, Expr f_ck, ref WebStraight a) => a.quasiPermanent
            ? EC2StressLimitCalculator.CheckConcreteStressQuasiPermanent(demand, f_ck, a.limits)
            : EC2StressLimitCalculator.CheckConcreteStress(demand, f_ck, a.limits);

    /// <summary>
    /// Only fibres whose total stress is below zero are considered, and the most negative is taken.
    /// For example, totals of −3, −8 and +2 MPa pick −8. With no negative fibre, null is returned
    /// and no stress result is produced.
    /// </summary>
    private static SlsConcreteStressResult? WorstDuctStress(
        IEnumerable<StagedFibre> fibres, Expr f_ck, string description, ref WebStraight a)
    {
        var critical = fibres.Where(f => f.Stress.Total.Megapascals < 0).MinBy(f => f.Stress.Total.Megapascals);
        return critical is null ? null : WorstStressResult(
            new StressReading.Staged(StagedStressExpr.Sum("σ_c", critical.Stress, -1, description)), f_ck, ref a);
    }

    /// <summary>The utilisation of a stated outcome; null for any other outcome.</summary>
    internal static double? TorsionShare(CombinedShearTorsionOutcome? axis) =>
        axis is CombinedShearTorsionOutcome.Stated s ? s.Result.UtilizationExpr.Evaluate() : null;

    /// <summary>
    /// Whether a stated outcome that misses a shear chord carries a shear force.
    /// </summary>
    internal static bool TakesShearVariableFloor(CombinedShearTorsionOutcome outcome) =>
        outcome is CombinedShearTorsionOutcome.Stated { Result: { MissingShearChord: not null } result }
        && ShearDemands.Carries((Force)result.V_Ed);
}
