using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Member;
using ZalroNo.UI.Models;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The derivation of one member check's design result – every cell of its table worked
/// through. A design result already resolves, once it has been checked, the verification it
/// evaluated, each of the checks on that verification with its substituted form, the design
/// value that makes its utilization, and the value each input came to carry. What it does not
/// resolve is how those inputs and that design value were derived, each from the value
/// upstream of it. That chain is exactly what <see cref="Check"/> walks to: each value's
/// derivation, and one step at a time, the derivation of what fed it.
/// </summary>
public static class MemberDerivations
{
    /// <summary>
    /// The derivation of <paramref name="check"/>'s design result.
    /// </summary>
    public static DesignCheckDetails Check(DesignCheckResult check)
    {
        ArgumentNullException.ThrowIfNull(check);

        // A minimum-reinforcement result whose reading is default or empty is not read here and
        // falls through to the general assembly.
        if (check.Popup is SlsMinReinforcementCrackControlResult { Reading: { IsDefaultOrEmpty: false } } minimum)
        {
            return Details(check, [.. ReadFromItsEquation(minimum, check.Bond?.Line)]);
        }

        // NaN and negative infinity never take this route, and neither does a popup with no
        // governing equation of its own. Both fall through to the general assembly below.
        if (check.Popup is { UtilizationRatio: var ratio } popup
            && (double.IsFinite(ratio) || double.IsPositiveInfinity(ratio))
            && ItsOwnEquation(check, popup) is { } citation)
        {
            return Details(check, [.. WithTheBondLine(check, ReadDown(check, popup, citation.Description, citation.Reference))]);
        }

        List<CalculationStep> steps = [];

        var beamVersions = CombinationMoment(check);

        steps.AddRange(beamVersions);

        if (check.Bond is { Walk.IsEmpty: false } bond)
        {
            steps.AddRange(PopupBuilder.DerivationSteps([.. bond.Walk]));
        }

        if (check.Bond?.Gate is { } gate)
        {
            steps.Add(new CalculationStep(gate.Description, gate.ToLaTeX(), null, IsFirstSection: false, gate.EurocodeRef, null, null));
        }

        // The bond reading's line is named on the last step before the body's own chain, so the
        // later steps can refer back to its value without writing it out again.
        if (check.Bond?.Line is { } bondLine && steps.Count > 0)
        {
            // This annotates whichever step currently comes last, which may be a bond-walk or gate
            // step rather than a moment step.
            steps[^1] = steps[^1] with { Annotation = steps[^1].Annotation is { } annotation ? $"{annotation} {bondLine}" : bondLine };
        }

        // Torsion is assembled off the beam body before the chain below walks it, so its
        // steps are appended once here: they sit beside the body in the design result, and
        // are no part of any of its derivations.
        if (check.MemberAppliedTorque is { } memberTorque)
        {
            steps.AddRange(PopupBuilder.DerivationSteps(memberTorque));
        }

        if (check.ShearTakenAt is { } shearTakenAt)
        {
            steps.AddRange(PopupBuilder.DerivationSteps(shearTakenAt));
        }

        // Values the body names that no equation of it derives, and the non-linear creep factor.
        IReadOnlyList<Expr>? offChain = OffChain(check);

        // Several checks feed one quantity – the wide table rows get the bending popup and
        // the bar popup separately – so values already named are skipped, whatever holds
        // them.
        var walked = steps.Select(step => (step.Description, step.LaTeX)).ToHashSet();

        // The arms are tried in order, so top-fibre tension must come before the general finite
        // case. Any non-finite ratio lands in the last arm, which lists inputs and derivations
        // without a utilization line.
        IEnumerable<CalculationStep> body = check.Popup switch
        {
            null => [],

            { UtilizationRatio: var utilization } shown when double.IsFinite(utilization) && check.CheckType == DesignCheckType.MemberTopFibreTension =>
                PopupBuilder.Build(shown, "Tensile stress over tensile strength", true, null, null, null, null, null),

            { UtilizationRatio: var utilization } shown when double.IsFinite(utilization) =>
                PopupBuilder.Build(shown, "Utilisation ratio", true, null, null, offChain, shown is MemberDeflectionResult deflection ? [deflection.Limit] : null, null),

            var shown => PopupBuilder
                .InputSteps([shown.UtilizationExpr, .. offChain ?? []], "Inputs")
                .Concat(PopupBuilder.DerivationSteps([shown.UtilizationExpr, .. offChain ?? []])),
        };

        // Only steps already in the list are filtered out, matched on description and expression
        // together. A step with the same description but a different expression is kept.
        steps.AddRange(body.Where(step => !walked.Contains((step.Description, step.LaTeX))));

        return Details(check, [.. steps]);
    }

    /// <summary>The beam's combination moment, its derivation followed by its load effects.</summary>
    private static IEnumerable<CalculationStep> CombinationMoment(DesignCheckResult check)
    {
        if (check.MemberCombinationMoment is not { } moment)
        {
            return [];
        }

        return PopupBuilder.DerivationSteps(moment).Concat(PopupBuilder.InputSteps(moment, "Load effects"));
    }

    private static DesignCheckDetails Details(DesignCheckResult check, ImmutableArray<CalculationStep> steps) => new(
        check.CheckType,
        check.DisplayName,
        check.Ec2Paragraph,
        check.Status,
        check.Disclosure?.Caveat,
        check.Utilization,
        check.GoverningLoadCaseName,
        new PopupContent("", "", "", "", [], steps),
        []
    )
    {
        FlaggedUtilization = check.FlaggedUtilization,
        Standing = check.Standing,
        BreakdownNote = check.BreakdownNote,
    };

    /// <summary>
    /// The description and clause of the popup's own governing equation for the popups that
    /// have one, and <see langword="null"/> for every other popup.
    /// </summary>
    private static (string Description, string Reference)? ItsOwnEquation(DesignCheckResult check, IPopupDesignResult popup) => popup switch
    {
        ShearDesignResult => ("Design shear force over the shear resistance", "EC2 6.2.1"),

        TorsionDesignResult => (
            "Design torsional moment over the maximum torsional resistance",
            ClauseCitation.Reference(check.Ec2Paragraph)),

        TorsionLinksResult { Shear: null } => ("Torsion over the resistance of the closed links", ClauseCitation.Reference(check.Ec2Paragraph)),

        TorsionLinksResult => ("Shear and torsion over the resistance of the closed links", ClauseCitation.Reference(check.Ec2Paragraph)),

        TorsionContributingResult => ("Torsion and shear over the crushing resistance of the concrete struts", ClauseCitation.Reference(check.Ec2Paragraph)),

        // Neglect is not a limit expressed by a comparison of two equations, nor anything one
        // can be read down to. Its gate's own description and clause stand here instead,
        // which the head line otherwise cites for it.
        ShearTorsionNeglectGateResult { GateExpr: { Description: { } description, EurocodeRef: { } reference } } => (description, reference),

        BeamEndAnchorageResult => ("Tension force to anchor over the total anchored force", ClauseCitation.Reference(check.Ec2Paragraph)),

        SlsConcreteStressResult or TransferConcreteStressResult => ("Concrete stress over its limit", ClauseCitation.Reference(check.Ec2Paragraph)),

        SlsSteelStressResult => (
            check.CheckType == DesignCheckType.SlsPrestressTendonStress ? "Tendon stress over its limit" : "Steel stress over its limit",
            ClauseCitation.Reference(check.Ec2Paragraph)),

        TopFibreTensionResult => ("Tensile stress over tensile strength", ClauseCitation.Reference(check.Ec2Paragraph)),

        CrackWidthDesignResult => ("Crack width over its limit", ClauseCitation.Reference(check.Ec2Paragraph)),

        BendingDesignResult { IsValid: true, Regime: BendingRegime.PureBending } mid => (
            mid.CrackingProximity is null
                ? "Design moment over the moment resistance"
                : "The larger of the design moment over the moment resistance and how close the section is to cracking",
            ClauseCitation.Reference(check.Ec2Paragraph)),

        _ => null,
    };

    /// <summary>
    /// The bond reading's line folded into the derivation it is part of. The reading's steps
    /// lead the resistance they are the numbers of, so its line is folded into the chain's
    /// first link – the annotation its table shows under that link's expression.
    /// </summary>
    private static IEnumerable<CalculationStep> WithTheBondLine(DesignCheckResult check, IEnumerable<CalculationStep> readDown)
    {
        var steps = readDown.ToList();

        // The line is not folded in again if any step already carries it, since the resistance
        // steps may have placed it. The first step always exists, because the read-down yields the
        // utilization step before anything else.
        if (check.Bond is { Walk.IsEmpty: false, Line: { } line } && !steps.Any(step => step.Annotation?.Contains(line, StringComparison.Ordinal) == true))
        {
            steps[0] = steps[0] with { Annotation = steps[0].Annotation is { } annotation ? $"{annotation} {line}" : line };
        }

        return steps;
    }

    /// <summary>
    /// The steps of the bending resistance, followed by the bond's gate where there is one, or
    /// else with the bond's line on the first step.
    /// </summary>
    private static IEnumerable<CalculationStep> ItsResistance(DesignCheckResult check, BendingDesignResult bending)
    {
        var steps = DesignCheckService.BuildResistanceSteps(bending, SectionAxisLetters.Section).ToList();
        var bondLine = check.Bond?.Line;

        if (check.Bond?.Gate is { } gate)
        {
            // With a gate, the bond line goes on the gate step instead of the first resistance
            // step, so it appears only once.
            return [.. steps, new CalculationStep(gate.Description, gate.ToLaTeX(), bondLine, IsFirstSection: false, gate.EurocodeRef, null, null)];
        }

        if (bondLine is not null && steps.Count > 0)
        {
            steps[0] = steps[0] with { Annotation = steps[0].Annotation is { } annotation ? $"{annotation} {bondLine}" : bondLine };
        }

        return steps;
    }

    /// <summary>
    /// The verification read down from its own equation: the utilization under its citation,
    /// the bending resistance where the popup is a bending result, the load effects, the chains
    /// of what the utilization reads, its limit checks and the bending verification's steps.
    /// </summary>
    private static IEnumerable<CalculationStep> ReadDown(DesignCheckResult check, IPopupDesignResult popup, string description, string reference)
    {
        yield return new CalculationStep(
            description,
            PopupBuilder.UtilizationDerivation(popup.UtilizationExpr, popup.UtilizationRatio),
            (popup.UtilizationExpr as NamedExpr)?.Annotation,
            IsFirstSection: false,
            reference,
            null,
            null);

        var bending = popup as BendingDesignResult;

        if (bending is not null)
        {
            foreach (var step in ItsResistance(check, bending))
            {
                yield return step;
            }
        }

        IReadOnlyList<Expr> children = [.. popup.UtilizationExpr.Children];
        // Torsion values that are absent are dropped, so this holds zero, one or two expressions.
        IReadOnlyList<Expr> torsion = [.. new[] { check.ShearTakenAt, check.MemberAppliedTorque }.OfType<Expr>()];

        // Past the bond's gate, the reading's walk carries on beyond what the gate tested.
        IReadOnlyList<Expr> beyondTheGate = bending is not null && check.Bond is { Gate: { } gate } bond
            ? [.. bond.Walk.SkipWhile(link => !ReferenceEquals(link, gate.Subject)).Skip(1)]
            : [];

        foreach (var step in CombinationMoment(check))
        {
            yield return step;
        }

        // Torsion leads, so the shear and torque chains are read before the utilization's own
        // inputs.
        IReadOnlyList<Expr> roots = [.. torsion, .. children, .. beyondTheGate, .. OffChain(check) ?? []];

        foreach (var step in PopupBuilder.TopDown(roots, check.Carried))
        {
            yield return step;
        }

        foreach (var limit in popup.LimitChecks)
        {
            yield return new CalculationStep(limit.Description, limit.ToLaTeX(), null, IsFirstSection: false, limit.EurocodeRef, null, null);
        }

        if (bending?.Verification is { } verification)
        {
            foreach (var step in PopupBuilder.VerificationSteps(verification))
            {
                yield return step;
            }
        }
    }

    /// <summary>
    /// The minimum reinforcement read from its own equation: the cracking force over what takes
    /// it up, then the reading head first, the prestress at the section carrying the bond's line.
    /// </summary>
    private static IEnumerable<CalculationStep> ReadFromItsEquation(SlsMinReinforcementCrackControlResult minimum, string? bondLine)
    {
        yield return new CalculationStep(
            minimum.CountsBarsBesideTheTendons
                ? "Cracking force over what the bars and bonded tendons take up"
                : "Cracking force over what the bonded tendons take up",
            PopupBuilder.UtilizationDerivation(minimum.UtilizationExpr, minimum.UtilizationRatio),
            (minimum.UtilizationExpr as NamedExpr)?.Annotation,
            IsFirstSection: false,
            "EC2 7.3.2(3) Eq. 7.1",
            null,
            null);

        // Both the utilization and the minimum area are handed to the reading's walk alongside the
        // reading itself.
        foreach (var step in PopupBuilder.HeadFirst(minimum.Reading, [minimum.UtilizationExpr, minimum.As_min.Expr]))
        {
            // A step is matched to the prestress on both description and clause. A step sharing
            // only the description stays unannotated.
            yield return bondLine is not null
                && minimum.PrestressAtTheSection is { } prestress
                && step.Description == prestress.Description
                && step.Reference == prestress.EurocodeRef
                    ? step with { Annotation = step.Annotation is { } annotation ? $"{annotation} {bondLine}" : bondLine }
                    : step;
        }
    }

    /// <summary>
    /// The expressions one stage's cross-section split is the derivation of. Beginning of stage
    /// to end of stage is one walk, and the traversal keeps each expression's first place, so
    /// every step a stage brought in is read under the step that first applied the input it
    /// derives from.
    /// </summary>
    public static ImmutableArray<Expr> StepRoots(StageState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        var reported = state.Reported;
        List<Expr> roots = [];

        roots.AddRange(PlaneRoots(reported.Plane));
        roots.AddRange(reported.Tendons.Select(tendon => tendon.Stress.Expr));
        roots.Add(reported.Distribution.Expr);

        if (reported.Deformation.AtEnd.StrainAtSlabCentroid is { } strain)
        {
            roots.Add(strain.Expr);
        }

        return [.. roots];
    }

    /// <summary>
    /// The derivation of one section station's split at one stage: the steps the stage brought
    /// in beyond those every earlier stage already carried, under the stage's own title and
    /// description.
    /// </summary>
    public static PopupContent StageStep(
        double x_m,
        Stage stage,
        SectionStageState state,
        SectionStageState? before)
    {
        ArgumentNullException.ThrowIfNull(state);

        // For the first stage nothing is excluded. Later stages exclude the earlier stage's roots
        // from both the uncracked and the cracked chains, so a step carried by either is not shown
        // again.
        var earlier = before is null ? ImmutableArray<Expr>.Empty : EveryRoot(before.Carried);

        var steps = PopupBuilder
            .DerivationStepsBeyond(StepRoots(state.Carried), earlier)
            .ToImmutableArray();

        if (!steps.IsEmpty)
        {
            // Only the first step is flagged, and an empty list is left as it is.
            steps = steps.SetItem(0, steps[0] with { IsFirstSection = true });
        }

        return new(
            SectionPanelCopy.StepTitle(x_m, stage),
            "",
            "Age-adjusted effective modulus, one step per stage",
            SectionPanelCopy.StepDescription(stage),
            [],
            steps);
    }

    /// <summary>
    /// What a section station's camber is the sum of – the named age's equation and each
    /// part's rows section by section – as the data the panel's section tables are built from.
    /// </summary>
    /// <remarks>
    /// One <see cref="CamberPartDerivation"/> per camber part, in the order the panel lists
    /// them in, the topping and the differential shrinkage only when the member has them.
    /// </remarks>
    public static CamberDerivation Camber(NamedAge age, MemberCamber camber, ImmutableArray<double> sections_m, StageSupports supports)
    {
        ArgumentNullException.ThrowIfNull(camber);
        ArgumentNullException.ThrowIfNull(supports);

        var total = camber.Total;

        // The total must be a StepExpr that is also a NamedExpr, because its symbol is read below.
        // Any other expression throws a cast exception.
        var equation = (StepExpr)total.Expr;

        // This order is the order the panel lists the parts in. Topping and differential shrinkage
        // slot in only when present, without shifting the others.
        List<(string Name, CalcValue<Length> Value)> parts =
        [
            ("Prestress", camber.Parts.Prestress),
            ("Self-weight", camber.Parts.SelfWeight),
        ];

        if (camber.Parts.Topping is { } topping)
        {
            parts.Add(("Topping", topping));
        }

        parts.AddRange([
            ("Added loads", camber.Parts.AddedLoads),
            ("Creep", camber.Parts.Creep),
            ("Shrinkage", camber.Parts.Shrinkage)]);

        if (camber.Parts.DifferentialShrinkage is { } differential)
        {
            parts.Add(("Differential shrinkage between topping and slab", differential));
        }

        return new CamberDerivation(
            new PopupContent(
                SectionPanelCopy.CamberTitle(age),
                equation.Symbol.ToLaTeX(),
                SectionPanelCopy.CamberReference,
                SectionPanelCopy.CamberSupports(NamedAges.Stage(age), supports.Left.X_m, supports.Right.X_m, sections_m.Length),
                [],
                [new CalculationStep(equation.Description, equation.ToDerivation(), null, IsFirstSection: true, equation.EurocodeRef, null, null)]),
            [.. parts.Select(part => Part(part.Name, part.Value, sections_m))]);
    }

    /// <summary>
    /// The derivation of <see cref="MemberCamber.Range">the range</see>: the low and high
    /// ends' equations.
    /// </summary>
    public static PopupContent CamberRange(MemberCamber camber)
    {
        ArgumentNullException.ThrowIfNull(camber);

        CamberRange range = camber.Range;

        // Low comes before high, and a step shared by both is derived once under the low end.
        var steps = PopupBuilder.DerivationSteps([range.Low.Expr, range.High.Expr]).ToImmutableArray();

        if (!steps.IsEmpty)
        {
            steps = steps.SetItem(0, steps[0] with { IsFirstSection = true });
        }

        return new(
            "Range of the final camber",
            "",
            SectionPanelCopy.CamberRangeReference,
            SectionPanelCopy.CamberRangeCaption,
            [],
            steps);
    }

    /// <summary>
    /// One part's total and its rows. Each part is a minus sign over one sum with a term per
    /// section; walking it to the first section that splits the terms reads one row each, and
    /// nothing below that depth is inspected because every term is the same shape. The light
    /// destructuring is the shape's contract and must fail loudly if the engine changes it.
    /// </summary>
    private static CamberPartDerivation Part(string name, CalcValue<Length> value, ImmutableArray<double> sections_m)
    {
        var equation = (StepExpr)value.Expr;

        // Only the outer negation is unwrapped. Any other top-level shape throws rather than
        // yielding rows that no longer add up to the part's value.
        var body = equation.Inner is Neg { Inner: var sum } ? sum
            : throw new InvalidOperationException($"A camber part is the negated sum of its sections; got {equation.Inner.ToSymbol()}.");

        var terms = Terms(body);

        // Rows are paired with sections by position, so a count mismatch would misplace every row
        // after the first missing one.
        if (terms.Count != sections_m.Length)
        {
            throw new InvalidOperationException($"A camber part holds one term per section; got {terms.Count} terms for {sections_m.Length} sections.");
        }

        // This wraps the array without copying it. That is sound only because the array built here
        // is never touched again.
        var rows = ImmutableCollectionsMarshal.AsImmutableArray([.. terms.Select((term, i) =>
        {
            // Each term must be (rate · length) · elapsed, nested left-first exactly so. The row
            // reports elapsed, length and rate separately, and shows the negated term, because the
            // part is the negation of the sum. For example, terms 0.001 and 0.002 make a part of
            // −0.003, and its rows show −0.001 and −0.002.
            if (term is not Mul { Left: Mul { Left: NamedExpr rate, Right: Var length }, Right: Var elapsed })
            {
                throw new InvalidOperationException($"A camber part's term is κ·m̄·Δx at each section; got {term.ToSymbol()}.");
            }

            return new CamberSectionRow(
                sections_m[i].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                elapsed.Evaluate().ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                length.Evaluate().ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                SectionPanelCopy.PerKilometre(rate.Evaluate()),
                SectionPanelCopy.Millimetres(-term.Evaluate()));
        })]);

        return new CamberPartDerivation(name, equation.Description, SectionPanelCopy.Millimetres(value.Value.Meters), value.Value.Millimeters, rows);
    }

    /// <summary>The terms of a left-nested sum, in the order the sum was assembled.</summary>
    private static List<Expr> Terms(Expr sum) => sum is Add { Left: var left, Right: var right } ? [.. Terms(left), .. Terms(right)] : [sum];

    /// <summary>
    /// The roots of every cross-section split <paramref name="state"/> carries: the stage's
    /// own roots, the uncracked chain's and, once cracked, the cracked chain's with its
    /// carried ratio.
    /// </summary>
    private static ImmutableArray<Expr> EveryRoot(StageState state)
    {
        List<Expr> roots = [];

        foreach (var root in StepRoots(state))
        {
            roots.Add(root);
        }

        roots.AddRange(ChainRoots(state.Uncracked));

        // There is no default arm, so a crack state other than these two throws at runtime instead
        // of being silently skipped.
        IEnumerable<Expr> chain = state.Crack switch
        {
            CrackState.Uncracked => [],
            CrackState.Cracked cracked => [.. ChainRoots(cracked.Chain), cracked.CarriedRatio.Expr],
        };

        roots.AddRange(chain);

        return ImmutableCollectionsMarshal.AsImmutableArray([.. roots]);
    }

    /// <summary>One condition chain's derived values, in stage order.</summary>
    private static IEnumerable<Expr> ChainRoots(ChainState chain) =>
        [
            ..PlaneRoots(chain.Plane),
            ..chain.Tendons.Select(tendon => tendon.Stress.Expr),
            ..chain.TendonsAtStart.Select(tendon => tendon.Stress.Expr),
        ];

    /// <summary>One strain plane's derived values, in stage order: axial strain, curvature.</summary>
    private static IEnumerable<Expr> PlaneRoots(StrainPlaneByPart plane) =>
        [.. new[] { plane.Elastic, plane.Creep, plane.Shrinkage, plane.Relaxation }.SelectMany(part => new Expr[] { part.AxialStrain.Expr, part.Curvature.Expr })];

    /// <summary>
    /// Values a popup names that no equation of its own derives, with the check's non-linear
    /// creep factor last.
    /// </summary>
    internal static IReadOnlyList<Expr>? OffChain(DesignCheckResult check)
    {
        var rows = check.Popup is { } popup ? OffChain(popup) : null;

        // The creep factor is appended even when the popup names no values of its own. The result
        // is null only when both are absent.
        return check.NonLinearCreepFactor is { } creep ? [.. rows ?? [], creep] : rows;
    }

    private static IReadOnlyList<Expr>? OffChain(IPopupDesignResult popup) => popup switch
    {
        HollowCoreFireThicknessResult hollowCore => [.. hollowCore.LimitChecks.Select(limit => limit.Limit)],

        FireAxisDistanceResult axis =>
            [.. axis.LimitChecks.SelectMany(limit => new Expr[] { limit.Subject, limit.Limit })],

        BearingLengthResult bearing => [bearing.RelativeStress],

        BeamEndAnchorageResult anchorage => [anchorage.RequiredBars.Expr],

        SlsMinReinforcementCrackControlResult minimum => [minimum.As_min.Expr],

        BeamBurstingResult.Ties ties => [ties.Stress],

        BeamBurstingGroupsResult groups => [.. groups.Groups
            .Select(group => group.Result)
            .OfType<BeamBurstingResult.Ties>()
            .Select(ties => ties.Stress)],

        BeamSpallingResult.Compression compression => [compression.FarFacePressure],

        BeamSpallingResult.Ties ties => [ties.CentroidLimit, ties.Other.Eta],

        BeamLateralStabilityResult { Imperfection: { } imperfection } => [imperfection],

        BrittleFailureResult brittle => [brittle.ReducedTendonArea],

        _ => null,
    };
}
