using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.NumericExtensions;
using Serilog;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// Runs the per-member design checks for one member against its ULS load
/// combinations under the project's design code.
///
/// A quantity that cannot be determined for a member comes back as a MissingInput
/// or a could-not-evaluate row with its reason, never as a fabricated figure.
public static partial class SectionCheckEngine
{
    /// Tolerance, in degrees, on the neutral-axis angle within which bending counts as uniaxial.
    private const double UniaxialNaToleranceDeg = 5.0;

    private const double WebShearTieMargin = 1e-12;

    private const double LedgeNodeFactor = 0.85;

    /// The flattest and steepest strut inclinations (cot θ) allowed at a loaded ledge.
    private const double FlattestLedgeStrut = 1.0;
    private const double SteepestLedgeStrut = 2.5;

    private const double HorizontalNibLinkShare = 0.25;
    private const double RecommendedVerticalLinkFactor = 0.5;

    private const double NibStrip_mm = 1000;

    /// The difference beyond which two thicknesses count as unequal.
    private const double SymmetricWithin_mm = 1;

    /// Moment, in kilonewton metres, at or below which a combination counts as free of moment.
    private const double PureTensionMomentToleranceKNm = 1e-6;

    /// The relative amount by which a moment is scaled, `1 ± MomentNudge`, when it is
    /// re-evaluated near a section's bending capacity.
    private const double MomentNudge = 0.001;

    /// The load level at which the tabulated factors are read.
    private const double TableLoadLevel = 0.7;

    /// The beam-end anchorage check. Every ULS combination whose peak tension exceeds the
    /// anchorage gate strength is checked for the bottom-chord tension from bending and
    /// shear against the end bars and strands; the combination with the largest required
    /// bar area, then the largest utilization, governs. Where no combination exceeds the
    /// gate, a bearing reports that no anchorage check is needed.
    internal static DesignCheckResult BeamEndAnchorage(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        System.Collections.Immutable.ImmutableArray<StepExpr> caps,
        System.Collections.Immutable.ImmutableArray<Area> strandAreas,
        Pressure f_pd,
        BeamEndBars bars,
        BeamEndReach reach,
        bool left,
        bool atBearing,
        bool endStrandsFollowTheWeb,
        System.Threading.CancellationToken ct)
    {
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(
            basis, rich, DesignCheckType.MemberEndAnchorage);
        var section = basis.Section;
        // The section is checked before the combinations, so a member with neither reports the
        // missing section.
        if (section is null)
        {
            return context.MissingInput(
                SectionUnavailableReasonFor(basis));
        }
        var cases = context.ResistanceCases();
        if (cases.Count == 0)
        {
            // No combination supplies actions to check against.
            return context.MissingInput(NoUlsCombinationReason);
        }
        var actions = basis.UlsActionsFor(section);
        var prestress = basis.Prestress;
        // The peak tension is read on the prestressed slab section where there is one.
        var transferSection = prestress?.UlsSlabSection ?? section;
        // The gate strength is evaluated once, and every combination is compared with the same
        // figure.
        var gateStrength = AnchorageGateStrength(section);
        var gate_MPa = gateStrength.Evaluate();
        // The combination of greatest peak tension, reported where no combination exceeds the gate.
        var governingPeakTension_MPa = double.NegativeInfinity;
        IDesignCase? governingAnchorageCase = null;
        (IDesignCase Case, BeamEndAnchorageResult Result, (double, double) RequiredBars)? governing = null;
        // The first reason a combination above the gate could not be checked.
        string? opposingDemand = null;
        var bottomBars = EndBarSets(bars, reach);
        foreach (var designCase in cases)
        {
            // Cancellation is observed once per combination, before any of its work starts.
            ct.ThrowIfCancellationRequested();
            var caseActions = actions.Of(designCase);
            var peak_MPa = AnchoragePeakTension_MPa(transferSection, caseActions);
            // The comparison is strict, so on equal peak tensions the earliest combination stays
            // the reported one. A NaN peak never compares greater, so it is never recorded here.
            if (peak_MPa > governingPeakTension_MPa)
            {
                governingPeakTension_MPa = peak_MPa;
                governingAnchorageCase = designCase;
            }
            // A peak equal to the gate strength counts as not exceeding it, and that combination
            // is skipped without a reason being recorded.
            if (peak_MPa <= gate_MPa)
            {
                continue;
            }
            // Only combinations above the gate reach the reason checks below. Each keeps only the
            // first reason found, so later combinations never overwrite it.
            if (!endStrandsFollowTheWeb)
            {
                if (opposingDemand is null)
                {
                    opposingDemand =
                        "The bottom strand force does not follow the web " +
                        "centreline. Verify the transverse load path.";
                }
                continue;
            }
            // Any bending about the other axis stops the check for this combination. It does not
            // stop the whole member: the loop moves on to the next combination.
            if (ZalroNo.Section.DesignCodes.Loads.ForceRegime.Bends(caseActions.My.KilonewtonMeters))
            {
                if (opposingDemand is null)
                {
                    opposingDemand =
                        "The end anchorage check requires bending " +
                        "about the horizontal axis.";
                }
                continue;
            }
            var lever = caseActions.ShiftSource.Diagram?.Peaks.Sagging;
            if (lever is null)
            {
                if (opposingDemand is null)
                {
                    opposingDemand =
                        "The lever arm at the peak moment could not be found. " +
                        "Check the bending resistance.";
                }
                continue;
            }
            // A combination whose sagging peak does not bend, and whose axial force is zero or
            // below, leaves no chord tension to anchor. It is skipped silently, with no reason
            // recorded.
            if (!ZalroNo.Section.DesignCodes.Loads.ForceRegime.Bends(lever.Moment.KilonewtonMeters) &&
                caseActions.N <= Force.Zero)
            {
                continue;
            }
            var gates = ShearGatesFor(basis);
            var lq = gates.LeverArm(caseActions, ct);
            var resistance = lq is ShearLeverArm.Truss ? gates.ResistancePartition(caseActions, ShearAxis.Vy) : null;
            // Only a truss lever arm gives a resistance partition. Any other lever-arm kind, a
            // partition without compression at the extreme fibre, or a lever arm of zero or less
            // all end in the same reason.
            if (resistance is null || !resistance.CompressionAtMaxFibre || resistance.Z <= Length.Zero)
            {
                if (opposingDemand is null)
                {
                    opposingDemand =
                        "The lever arm to the bottom chord could not " +
                        "be found. Check the bottom reinforcement.";
                }
                continue;
            }
            // The annotation is rewritten only when the z node already carries one. An unannotated
            // node passes through unchanged.
            var z = resistance.ZNode is { Annotation: not null } zLabeled
                ? zLabeled with { Annotation = $"Not taken below $0.9d$: the tendon force is read on " +
                    "a cracked section." }
                : resistance.ZNode;
            // Shear design for this case, with the project's provided stirrups.
            var shear = basis.DesignCode.CheckShearDesign(
                section,
                Force.FromKilonewtons(System.Math.Abs(caseActions.Vy.Kilonewtons)),
                ShearOptionsForActions.For(gates.ShearOptionsY, caseActions) with
                    {
                        ProvidedStirrups = basis.Project.StirrupsY.Value
                    });
            StepExpr deltaF;
            // The choice of formula follows from whether the project provides stirrups. It does
            // not depend on whether links are needed by calculation.
            if (!shear.Capacity.HasProvidedStirrups)
            {
                // §6.2.2(5), without shear links: Delta F_td = V_Ed * d / z.
                deltaF = Expr.Step(
                        "Δ F_td",
                        shear.V_Ed.Expr
                            * (Expr.Var("d", resistance.D, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "effective depth" })
                            / z,
                        "Additional tension from the shear shift without links",
                        UnitConversion.Kilonewtons)
                    with { EurocodeRef = ClauseCitation.Reference("6.2.2(5)") };
            }
            else
            {
                // §6.2.3(7): Delta F_td = 0.5 * V_Ed * cot(theta).
                deltaF = Expr.Step(
                        "Δ F_td",
                        new Const(0.5, null) * shear.V_Ed.Expr * shear.Capacity.CotTheta,
                        "Additional longitudinal tensile force",
                        UnitConversion.Kilonewtons)
                    with { EurocodeRef = ClauseCitation.Reference("6.2.3(7)") };
            }

            var balance = EC2BeamEndAnchorage.BendingAndShear(caseActions.Mx, z, deltaF);
            // Where the sagging peak bends, the chord term is capped at the resistance
            // peak there; otherwise the chord term is zero.
            PeakChord chord;
            if (ZalroNo.Section.DesignCodes.Loads.ForceRegime.Bends(lever.Moment.KilonewtonMeters))
            {
                chord = gates.ResistancePeakAt(lever, ct) is { } resistancePeak
                    ? new PeakChord.Capped(
                        EC2LongitudinalChordCalculator.PeakCap(resistancePeak, PerMetreUnits.Total))
                    : new PeakChord.PastItsResistance();
            }
            else
            {
                // Where the sagging peak does not bend, the chord term is a literal zero. The
                // balance is then carried by the bending-and-shear term and the axial force.
                chord = new PeakChord.Capped(new Const(0.0, null));
            }
            // The bottom-chord bars are taken from the solved lever arm where there is one.
            var resistanceCurve = lq as ShearLeverArm.Solved;
            // A lever arm that is not solved contributes no bottom-chord bars. Only the provided
            // end bars then resist, and they are computed once before the loop because they do not
            // depend on the combination.
            var bottomBarSets = new BeamEndSteel(
                resistanceCurve is null
                    ? []
                    : BottomChordBars(section, resistanceCurve, reach),
                bottomBars,
                Pressure.FromMegapascals(bars.Grade.Fyk_MPa),
                reach.FromBeamEnd,
                reach.F_ctd);
            var result = EC2BeamEndAnchorage.Check(
                balance, chord, caseActions.N,
                caps, strandAreas, f_pd, bottomBarSets,
                basis.DesignCode.GetSteelSafetyFactor()) with
                { LeftEnd = left };
            // Cases rank by the required bar area, zero where end bars are provided,
            // then by utilization.
            var required = bars.Area > Area.Zero ? 0.0 : result.RequiredBars.Value.SquareMillimeters;
            // Tuples compare element by element: first by required area, then by utilization.
            // Because bars.Area is fixed for the member, either every case has a required area of
            // zero and ranks by utilization alone, or every case ranks first by its required area.
            // For example, (120, 0.9) outranks (80, 1.3).
            var gap = (required, result.UtilizationRatio);
            // The first checked case always becomes governing. After that, a strict greater-than
            // keeps the earlier case on an exact tie.
            if (!governing.HasValue || gap.CompareTo(governing.Value.RequiredBars) > 0)
            {
                governing = (designCase, result, gap);
            }
        }
        // A governing utilization of exactly 1.0 counts as passing, so the recorded reason is
        // still returned in that case.
        if (opposingDemand is not null && (governing is null ||
            governing.Value.Result.UtilizationRatio <= 1.0))
        {
            // A combination that could not be checked is reported unless a checked
            // combination already fails.
            return context.CouldNotEvaluateGeometryRow(
                opposingDemand,
                true);
        }
        if (governing is null)
        {
            // No row is returned off a bearing. None is returned either where no combination's
            // peak was ever recorded, for example when every peak was NaN.
            if (!atBearing || governingAnchorageCase is null)
            {
                return null;
            }
            // No combination exceeds the gate: at a bearing the section stays uncracked.
            return context.NothingToCheck(
                $"The section at the bearing stays uncracked at $f_{{\\mathrm{{ctk}},0.05}}$ " +
                "under every ULS combination, so §8.10.2.3(1) asks for no anchorage check here.",
                null,
                null,
                new AnchorageGateResult(PeakTensionOf(prestress, governingPeakTension_MPa), gateStrength),
                governingAnchorageCase.Id);
        }
        var (governingCase, governingResult, _) = governing.Value;
        var steelReach = bars.Area > Area.Zero
            ? $"Bottom chord from bending and shear. Verify longitudinal torsion " +
                $"reinforcement separately. {EndBarDetailing(bars.Anchorage)}"
            : "Bottom chord from bending and shear. Verify longitudinal torsion reinforcement separately.";
        // The note asking for bars appears only above a utilization of 1.0. A combination at
        // exactly 1.0 carries no note.
        var noteworthy = governingResult.UtilizationRatio > 1.0
            ? BeamEndAnchorageCopy.NeedsBars(governingResult.RequiredBars.Value.SquareMillimeters, left)
            : null;
        return WithItsCarriedValues(basis,
            context.Row(governingResult.UtilizationRatio,
                governingCase.Name,
                governingCase.Id,
                governingResult,
                steelReach,
                null,
                null,
                false,
                noteworthy),
            caps);
    }
    /// The detailing note for the provided end bars, by how they are anchored.
    private static string EndBarDetailing(EndBarAnchorage anchorage) => anchorage switch
    {
        EndBarAnchorage.LoopOrWelded =>
            "Verify that the end bars continue past the section into the span by their anchorage " +
            "length, and that the loop or weld develops their design yield strength.",
        EndBarAnchorage.Straight =>
            "Verify that the end bars continue past the section into the span by their anchorage length.",
    };

    /// The bars in tension of a solved lever arm that lie below the section's elastic
    /// centroid, grouped as bottom-chord bar sets.
    private static System.Collections.Immutable.ImmutableArray<BeamBarSet> BottomChordBars(
        ConcreteSection section, ShearLeverArm.Solved lever, BeamEndReach reach)
    {
        return BottomBars(section, lever.BarsInTension, reach);
    }

    /// The bottom-face bar sets of a section, read from its lumped reinforcement.
    internal static System.Collections.Immutable.ImmutableArray<BeamBarSet>
        BottomBars(ConcreteSection section, BeamEndReach reach)
    {
        return BottomBars(section, section.LumpedReinforcementGeometries, reach);
    }

    private static System.Collections.Immutable.ImmutableArray<BeamBarSet> BottomBars(
        ConcreteSection section,
        System.Collections.Generic.IEnumerable<ZalroNo.Section.Analysis.RebarGeometry> bars,
        BeamEndReach reach)
    {
        // Each bottom bar's area, characteristic yield strength and development: a bar
        // with an anchorage-capped profile states its anchorage, any other is straight.
        return Sets(
            bars.Where(bar => bar.Centroid.Y < section.ElasticCentroid.Y)                   // bottom face
                .Select(bar =>
                {
                    // Only bars strictly below the elastic centroid reach this point. A bar
                    // exactly at centroid height is left out of the bottom chord.
                    var area = bar.Area;
                    var yield = CharacteristicYieldOf(bar);
                    // Whether a bar is stated or straight is read from its material profile only.
                    // The bar's position does not affect that classification.
                    var development = bar.Material.StressStrainProfile is
                        ZalroNo.Section.DomainObjects.StressStrainProfiles.AnchorageCappedBarProfile capped
                        ? (BarDevelopment)new BarDevelopment.Stated(capped.Anchorage)
                        : new BarDevelopment.Straight(
                            bar.Diameter,
                            reach.BondOf(new BeamBar(bar.Centroid, bar.Diameter)));
                    return (area, yield, development);
                }));
    }

    /// The provided end bars as bar sets, at the grade's characteristic yield strength.
    private static System.Collections.Immutable.ImmutableArray<BeamBarSet> EndBarSets(
        BeamEndBars bars, BeamEndReach reach)
    {
        // A grade-level yield strength applies to every provided end bar, unlike bottom-chord
        // bars, which read theirs from their own profile.
        var fykResult = UnitsNet.Pressure.FromMegapascals(bars.Grade.Fyk_MPa);
        // A loop- or weld-anchored arrangement becomes one set holding the total area bars.Area,
        // or no set when there are no bars. An anchorage value that is not listed throws from the
        // switch.
        return bars.Anchorage switch
        {
            // Loop- or weld-anchored bars develop their strength within their own legs,
            // so no development length enters.
            EndBarAnchorage.LoopOrWelded =>
                bars.Bars.IsEmpty
                    ? ImmutableArray<BeamBarSet>.Empty
                    : [new(bars.Area, fykResult, new BarDevelopment.LoopOrWelded())],
            EndBarAnchorage.Straight =>
                Sets(bars.Bars.Select(bar => (bar.Area, fykResult,
                    (BarDevelopment)new BarDevelopment.Straight(
                        bar.Diameter,
                        reach.BondOf(bar))))),
        };
    }

    /// One capacity sum per distinct yield strength and development.
    private static System.Collections.Immutable.ImmutableArray<BeamBarSet> Sets(
        System.Collections.Generic.IEnumerable<(Area Area, Pressure Yield, BarDevelopment Development)> bars) =>
        [.. bars.GroupBy(bar => (bar.Yield.Megapascals, SameDevelopment(bar.Development)))
            .Select(set => new BeamBarSet(Area.FromSquareMillimeters(set.Sum(bar => bar.Area.SquareMillimeters)),
                set.First().Yield, set.First().Development))];

    /// The key a development's bars group by: each variant's own equality, a straight
    /// bar's rounded diameter, cover, clear spacing and bond condition.
    private static object SameDevelopment(BarDevelopment development) => development switch
    {
        BarDevelopment.LoopOrWelded loopOrWelded => loopOrWelded,
        BarDevelopment.Stated stated => stated,
        BarDevelopment.Straight straight => (Diameter: System.Math.Round(straight.Diameter.Millimeters, 2),
            Cover: System.Math.Round(straight.Bond.Cover.Millimeters, 1),
            ClearSpacing: straight.Bond.ClearSpacing is { } clear
                ? (double?)System.Math.Round(clear.Millimeters, 1)
                : null,
            Condition: straight.Bond.Condition),
    };

    /// The characteristic yield strength of a bottom-chord bar, read from its EC2
    /// stress-strain profile.
    private static Pressure CharacteristicYieldOf(ZalroNo.Section.Analysis.RebarGeometry bar) =>
        bar.Material.StressStrainProfile.Eurocode2?.F_yk
        ?? throw new System.InvalidOperationException(
            "A bar in the bottom chord carries no EC2 characteristic yield strength (f_yk).");

    /// Whether a section shape's row reads the project's fire-exposure selection. The
    /// switch is exhaustive: a newly added shape must be classified here.
    public static bool ReadsBeamFireExposure(SectionShape shape) => shape switch
    {
        SectionShape.TSection or
        SectionShape.Rectangular or
        SectionShape.InvertedT => true,

        SectionShape.HollowCore or
        SectionShape.SlabStrip or
        SectionShape.IGirder or
        SectionShape.Circular => false,

        SectionShape.CustomOutline => false,
    };
}
