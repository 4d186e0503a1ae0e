/*
 * Methods of the section check engine for brittle failure of prestressed sections, the tensile
 * force shift and fire regime wording. CalculatePrestressBrittleFailureCheck collects the
 * evaluated ULS cases and turns away sections it does not evaluate. It then settles the composite
 * staging, ranks every case through a local brittle failure calculation and reports the governing
 * row, beside any withheld cases. CrackingArmOf and TensileShiftLength attach a tensile shift a_l
 * to design actions, caching it per input and action values. The fire helpers sort cases into
 * flexural and compression regimes to build their explanatory lines.
 */
using System.Collections.Concurrent;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Returns null unless the actions carry no tensile shift, no eccentricity floor and no
    /// alternates, the strand anchorage is capped, a ULS slab section exists and that section
    /// yields a scale for these forces at f_ctk. Otherwise the actions are scaled by that factor,
    /// given their tensile shift and rated through the supplied utilization function.
    /// </summary>
    internal static CrackingArm? CrackingArmOf(SectionCheckInput basis, SectionPrestress prestress, UlsDesignActions actions, double f_ctk_MPa, Func<UlsDesignActions, double> cappedUtilization)
    {
        if (actions is
            {
                TensileShift: null,
                EccentricityFloor: null,
                Alternates.IsEmpty: true,
            } arm
        && prestress.Anchorage is StrandAnchorage.Capped capped
        && prestress.UlsSlabSection is { } uncappedSection
        && uncappedSection.CrackingScaleUnder(arm.N, arm.Mx, arm.My, Pressure.FromMegapascals(f_ctk_MPa), 1d) is { } cappedRatio)
        {
            var cappedAction = arm.ScaledBy(cappedRatio)
                .WithTensileShift(shifted => TensileShiftLength(basis, shifted));
            var utilization = cappedUtilization(cappedAction);
            // A capped utilization above 1 ends here as a Limit, for example 1.2, so the uncapped
            // actions are never rated.
            if (utilization > 1)
                return new CrackingArm.Limit(cappedAction, utilization);

            // Uses the original actions, not the scaled ones, so NoLimit can report the capped and
            // uncapped readings side by side.
            var uncapped = actions.WithTensileShift(shifted => TensileShiftLength(basis, shifted));
            return new CrackingArm.NoLimit(cappedAction, utilization, capped, uncapped, cappedUtilization(uncapped));
        }

        return null;
    }

    /// <summary>
    /// Wraps the given peak tension value as a step in MPa. The explanation depends only on whether
    /// the prestress has a topping, and a null prestress leaves it unset.
    /// </summary>
    internal static StepExpr PeakTensionOf(SectionPrestress prestress, double sigma_ct_MPa)
    {
        var stress = Expr.Step(
            "σ_ct",
            new Const(sigma_ct_MPa),
            "Peak tension of the uncracked section",
            UnitConversion.Megapascals) with
        {EurocodeRef = ClauseCitation.Reference("8.10.2.3(1)")};

        stress = stress with { Explanation = prestress switch
        {
            { Topping: null } => "Prestress at $l_{\\mathrm{pt2}}$.",
            { Topping: not null } => "Prestress at $l_{\\mathrm{pt2}}$. Read on the slab alone under the whole combination. This over-states the tension under the loads on the composite section (condition II), so it is on the safe side.",
            null => null,
        } };

        return stress;
    }

    /// <summary>
    /// Exposes the section's characteristic tensile strength as a labelled variable in MPa.
    /// </summary>
    internal static Expr AnchorageGateStrength(ConcreteSection section)
    {
        return Expr.Var(
            "f_ctk,0.05",
            section.ConcreteCharacteristicTensileStrength,
            PressureUnit.Megapascal) with {Label = "characteristic tensile strength"};
    }

    // The tensile force shift for the given actions, computed once per input and set of actions.
    private static StepExpr TensileShiftLength(SectionCheckInput basis, UlsDesignActions actions)
    {
        // Each input gets its own cache, created on first use.
        var cache = ShiftLengths.GetValue(basis, static _ => new());
        // The key is the action values with T reset to default, so actions that differ only in T
        // share one shift. The input and actions travel as factory state, which keeps the lambda
        // static.
        return cache.GetOrAdd(
            ActionValues.Of(actions) with {T = default(ExactValue)},
            static (_, state) => TensileShiftLengthOf(state.basis, state.actions),
            (basis, actions));
    }

    /// <summary>
    /// The lever arm depth is read on the composite section when the prestress has a topping,
    /// otherwise on the plain section. With provided stirrups, a_l = 0.9·d·cotθ/2; for example, d =
    /// 500 mm and cotθ = 2.5 give z = 450 and a_l = 562.5 mm. Without them, a_l equals d.
    /// </summary>
    private static StepExpr TensileShiftLengthOf(SectionCheckInput basis, UlsDesignActions actions)
    {
        var section = basis.Section;

        var design = basis.Prestress is { Topping: { } topping } prestress
            ? topping.On(prestress.FinalSection)
            : null;

        var arm = design?.Composite ?? section;

        // If no bar or strand lies on the side Mx puts in tension, d falls back to 0.9·h, with h
        // taken from the concrete extent along the Vy axis.
        Expr depth = EffectiveDepthCalculator.TensionSideDepth(arm, actions.Mx) is { } side
            ? Expr.Var("d", side, LengthUnit.Millimeter) with
            {
                Label = "effective depth",
                Explanation = design is null ? null : "Effective depth of the composite section, on which $M_{\\mathrm{Rd}}$ is read.",
            }
            : Expr.Step(
                  "d",
                  new Const(0.9) * (Expr.Var(
                      "h",
                      SectionHeight(arm),
                      LengthUnit.Millimeter) with {Label = "section depth"}),
                  "Effective depth",
                  UnitConversion.Millimeters) with
              {Annotation = "No bar or strand on the side $M_x$ puts in tension."};

        var stirrups = basis.Project.StirrupsY.Value;
        var gates = ShearGatesFor(basis);
        // Shear is checked on the plain section, not the composite one, using the magnitude of Vy.
        // The project's stirrups are forced into the options as the provided stirrups.
        var shear = stirrups is null
            ? null
            : basis.DesignCode.CheckShearDesign(
                section,
                Force.FromKilonewtons(Math.Abs(actions.Vy.Kilonewtons)),
                gates.ShearGeometry(ShearAxis.Vy),
                ShearOptionsForActions.For(gates.ShearOptionsY, actions) with
                {
                    ProvidedStirrups = stirrups,
                });
        var capacity = shear?.Capacity;

        // Only a capacity that reports provided stirrups leads to the cotθ form. A missing shear
        // result falls through to a_l = d.
        if (capacity is {HasProvidedStirrups: true })
        {
            var innerLeverArm = Expr.Step("z", new Const(0.9) * depth, "Inner lever arm", UnitConversion.Millimeters) with
            {EurocodeRef = ClauseCitation.Reference("6.2.3(1)")};

            return Expr.Step("a_l", innerLeverArm * capacity.CotTheta / new Const(2.0), "Tensile force shift", UnitConversion.Millimeters) with
                {
                    EurocodeRef = ClauseCitation.Reference("9.2.1.3(2)"),
                    Explanation = "Vertical links: $\\cot\\alpha = 0$.",
                };
        }

        return Expr.Step("a_l", depth, "Tensile force shift", UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.2(5)"),
            Explanation = "No shear reinforcement.",
        };
    }

    private static Length SectionHeight(ConcreteSection section)
    {
        // The extent is taken as metres when converted to a Length.
        return Length.FromMeters(EffectiveDepthCalculator.ConcreteExtent(
            section,
            ShearAxis.Vy));
    }

    /// <summary>
    /// Only a section within a strand's transmission length has a bond copy at the upper bound. Any
    /// other bond passes null and an empty share list.
    /// </summary>
    internal static PrestressBondReading AnchorageBond(SectionCheckInput basis, AnchorageReading reading)
    {
        var bond = basis.Prestress?.Bond as SectionBond.Within;

        var short_ = bond is null
            ? null
            : PrestressBondCopy.AtUpperBound(
                bond.Upper.FinalShare,
                bond.BondedLengths);

        return reading.Bond(
            short_,
            bond?.Upper.Shares ?? []);
    }

    internal static DesignCheckResult CalculatePrestressBrittleFailureCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, CancellationToken ct = default)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.PrestressBrittleFailure);
        var lcs = ctx.EvaluatedCases(LimitState.ULS);
        // No evaluated ULS combination means the check reports missing input before anything else
        // is built.
        if (lcs.Count == 0)
            return ctx.MissingInput(MissingInputReason.Combination(
                    LimitState.ULS,
                    EvaluatedCombinationProjection.MissingCombinationMessage(LimitState.ULS)));

        // These two exclusions come before any material or section work, so those sections return
        // NotImplemented at no cost.
        if (prestress.Bond is SectionBond.Within)
            return ctx.NotImplemented("Brittle failure by method E is not evaluated for a section within a strand's transmission length.");
        if (prestress.Anchorage is StrandAnchorage.Capped)
            return ctx.NotImplemented("Brittle failure by method E is not evaluated for a section where a strand's anchorage limits the stress it can develop.");

        var section = prestress.FinalSection;
        var f_ctm = MaterialExprs.Fctm(Pressure.FromMegapascals(ctx.Basis.ConcreteGrade.Fck_MPa));
        var factors = AccidentalPartialFactors.Of(ctx.Basis.DesignCode.NationalAnnex);
        var units = PerMetreUnits.For(ctx.Basis.Project.IsSlab);
        // Shared by the calculation of every case, so each case's calculation sees entries added
        // by earlier ones.
        var reducedSections = new Dictionary<double, PrestressedSection>();

        SectionStaging.Composite? staged = null;
        // Waiting staging stops the check with its own reason. Composite staging is handed to
        // every case's calculation, and Monolithic leaves it null.
        switch (StagingOf(basis, lcs))
        {
            case SectionStaging.Waiting waiting:
                return ctx.MissingInput(waiting.Reason);
            case SectionStaging.Composite composite:
                staged = composite;
                break;
            case SectionStaging.Monolithic:
                break;
        }

        // Filled during ranking by WhereTheGroutSettles, then turned into withheld cases.
        var groutWithheld = new List<string>();
        var subject = CheckRunner<SectionCheckInput, IDesignCase>.Rank(
            ctx,
            lcs,
            CheckRunner<SectionCheckInput, IDesignCase>.WhereTheGroutSettles(BrittleFailure, groutWithheld),
            GoverningPick.FirstEvaluated,
            ct);
        var grout = CheckRunner<SectionCheckInput, IDesignCase>.GroutWithheld(groutWithheld);

        // Every case was withheld, so only the missing input row remains, shown beside the
        // withheld list.
        if (grout is not null && subject is null) return Unreadable(grout);

        // Reaching here with no subject and no withheld cases breaks the expectation that ranking
        // yields a case, so this throws.
        if (subject is not (var governingCase, var governingUtilization, var governingResult)) throw new InvalidOperationException($"{ctx.Type} governing case unresolved despite an evaluated case being expected; invariant violated.");
        return grout is not null
            ? ctx.BesideWithheld(Governing(governingCase, governingUtilization, governingResult), grout, MissingInput)
            : Governing(governingCase, governingUtilization, governingResult);

        // The same departure note is attached to the governing row.
        const string Departure = "Where the National Annex also requires method D, it is verified outside this section. Redistribution of moments along the member, which EN 1992-2 §6.1(109) allows, is not taken.";

        // Evaluated once per case by the ranking, with the case's own forces and its accidental
        // forces built from the input's accidental partner.
        BrittleFailureResult BrittleFailure(IDesignCase lc) =>
            PrestressBrittleFailure.Calculate(prestress,
                section,
                lc.Forces,
                AccidentalForces.Of(lc, basis.AccidentalPartner, lc.Forces),
                f_ctm,
                factors,
                reducedSections,
                staged,
                ct,
                units);

        DesignCheckResult MissingInput() =>
            ctx.MissingInput(MissingInputReason.Combination(
                LimitState.ULS,
                EvaluatedCombinationProjection.MissingCombinationMessage(LimitState.ULS)));

        DesignCheckResult Unreadable(WithheldCases withheld) =>
            ctx.BesideWithheld(MissingInput(), withheld, MissingInput);

        DesignCheckResult Governing(IDesignCase lc, double utilization, BrittleFailureResult result) => ctx.Row(
            utilization,
            lc.Name,
            lc.Id,
            result,
            Departure);
    }

    /// <summary>
    /// The bending axis is chosen from the two moments, and only the magnitude of the resulting
    /// capacity is kept. The catches turn analysis failures into result variants instead of letting
    /// them escape.
    /// </summary>
    private static LoadAxisMomentResistance ReducedResistance(PrestressedSection reduced, Force N, Torque Mx, Torque My)
    {
        var bendingAxis = UlsFailureStateResolver.BendingAxisFromLoads(Mx, My);

        try
        {
            var M = reduced.UltimateBendingCapacity(N, bendingAxis).M_xy;
            return new LoadAxisMomentResistance.Solved(Torque.FromKilonewtonMeters(Math.Abs(M.KilonewtonMeters)));
        }
        catch (AxialCapacityExceededError)
        {
            return new LoadAxisMomentResistance.AxialCapacityExceeded();
        }
        catch (AnalysisError)
        {
            return new LoadAxisMomentResistance.NotConverged();
        }
    }

    private static bool ReadsACompressionMember(DesignCheckType type) =>
        ColumnFireChecks.Contains(type) || WallFireChecks.Contains(type);

    /// <summary>
    /// The switch has no default arm, so a shape value outside these eight throws
    /// SwitchExpressionException.
    /// </summary>
    public static bool ReadsColumnFireFacts(SectionShape shape) => shape switch
    {
        SectionShape.TSection => true,
        SectionShape.Rectangular => true,
        SectionShape.SlabStrip => false,
        SectionShape.HollowCore => false,
        SectionShape.Circular => true,
        SectionShape.InvertedT => false,
        SectionShape.IGirder => false,
        SectionShape.CustomOutline => false,
    };

    private static ForceRegime? Regime(SectionCheckInput basis, IDesignCase lc) => RegimeBasis(basis).Of(lc);

    private static bool IsCompressionMember(SectionCheckInput basis, IDesignCase lc) =>
        Regime(basis, lc) is ForceRegime.Compression;

    private static bool IsPureCompressionMember(SectionCheckInput basis, IDesignCase lc) =>
        RegimeBasis(basis).IsPureCompressionMember(lc, basis.Project.MemberType);

    /// <summary>
    /// Returns the not-required result only when there is at least one fire case and every one is a
    /// pure compression member. An empty list returns null, which lets the caller go on.
    /// </summary>
    private static DesignCheckResult? PureCompressionMemberDoor(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        IReadOnlyList<IDesignCase> fireCases,
        FireRow compressionRow)
    {
        if (fireCases.Count == 0 || !fireCases.All(lc => IsPureCompressionMember(ctx.Basis, lc)))
            return null;

        return ctx.NotRequired(FireCheckCopy.EveryCombinationCompressionMember(
            compressionRow.Name,
            compressionRow.HasTable));
    }

    /// <summary>
    /// Flexural cases that are not compressed share one line, placed first. Compressed flexural
    /// cases are grouped by how their negated axial force and Nu_d print, so cases that print alike
    /// share a line using the first case's values.
    /// </summary>
    private static List<string> FlexuralLines(
        SectionCheckInput basis,
        IEnumerable<IDesignCase> fireCases,
        string forceUnit)
    {
        var readings = fireCases
            .Select(lc => (lc.Name, Regime: Regime(basis, lc)))
            .Where(c => c.Regime is ForceRegime.Flexural)
            .Select(c => (c.Name, Flexural: (ForceRegime.Flexural)c.Regime!))
            .ToList();

        var separate = readings
            .Where(c => !c.Flexural.IsCompressed)
            .Select(c => c.Name)
            .ToList();

        var compressed = readings
            .Where(c => c.Flexural.IsCompressed)
            .GroupBy(c => FireCheckCopy.AsPrintedWithinNu_d(
                -c.Flexural.N_kN,
                c.Flexural.Nu_d))
            .Select(g => FireCheckCopy.ReadAsFlexuralWithinNu_d(
                -g.First().Flexural.N_kN,
                forceUnit,
                g.Select(c => c.Name),
                g.First().Flexural.Nu_d))
            .ToList();

        // With no uncompressed flexural cases, only the grouped lines are returned.
        return separate.Count == 0
            ? compressed
            :
            [
                FireCheckCopy.ReadAsFlexural(separate), ..compressed,
            ];
    }

    /// <summary>
    /// Lazy iterator, so regimes are worked out only when the result is enumerated. Each
    /// compression case that is not pure compression gets its own line with |N|, and all pure
    /// compression cases then share one trailing line.
    /// </summary>
    private static IEnumerable<string> CompressionMemberRegime(
        SectionCheckInput basis,
        IEnumerable<IDesignCase> fireCases,
        string forceUnit,
        FireRow compressionRow)
    {
        var compressionMember = fireCases.Where(lc => IsCompressionMember(basis, lc)).ToList();

        foreach (var lc in compressionMember.Where(lc => !IsPureCompressionMember(basis, lc)))
            yield return FireCheckCopy.ReadAsFlexuralUnderCompression(
                Math.Abs(lc.Forces.N_kN),
                forceUnit,
                lc.Name,
                compressionRow.Name,
                compressionRow.HasTable);

        var pureCompressionMember = compressionMember
            .Where(lc => IsPureCompressionMember(basis, lc))
            .Select(lc => lc.Name)
            .ToList();

        // The trailing line is skipped when no case is pure compression.
        if (pureCompressionMember.Count > 0)
            yield return FireCheckCopy.CompressionReadByRow(
                pureCompressionMember,
                compressionRow.Name,
                compressionRow.HasTable);
    }
}
