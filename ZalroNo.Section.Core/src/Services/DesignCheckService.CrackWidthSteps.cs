/*
 * Builds the calculation rows shown for two checks: crack width, and the gate that decides whether
 * torsion may be neglected. The crack-width iterator yields rows in this order: applied forces,
 * inputs, cracking-inspection steps, the allowable-width header, the combination header, the popup
 * derivation, and finally a table of cases. The torsion iterator yields the applied actions, the
 * inputs, and then the gate derivation, with a verdict note attached to its last step. Both
 * methods are lazy, so no step is built until a caller enumerates the result.
 */
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Models;
using UnitsNet;
using UnitsNet.Units;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    private static IEnumerable<CalculationStep> GetCrackWidthCalculationSteps(
        DesignCheckResult result,
        DesignCheckBasis basis,
        RichResults rich)
    {
        var state = basis.State;
        var crackWidth = result.Popup as CrackWidthDesignResult;
        var withoutLimit = result.Popup as CrackWidthWithoutLimitResult;

        // Applied forces are shown only for a passing row with no popup whose governing load case
        // name matches a case in the basis. If no case matches, the forces are skipped without any
        // error.
        if (result.Popup is null && result.Status == DesignCheckStatus.Pass
            && basis.LoadCases.FirstOrDefault(c => c.Name == result.GoverningLoadCaseName) is { } loadCase)
            foreach (var step in AppliedForcesSteps(
                         DesignActions.For(loadCase.CachedForces, state.MemberType),
                         basis.AxisLetters))
                yield return step;

        var mode = state.ExposureClassParameters.IsAutomatic
            ? "auto mode"
            : "manual override";

        // Absent values become empty arrays, so InputSteps receives only expressions that exist.
        // f_ct,eff is included only when the cracking verdict has been established.
        Expr[] utilization = result.Popup is { } popup ? [popup.UtilizationExpr] : [];
        Expr[] fCtEff = rich.Cracking is { Verdict: not CrackingVerdict.NotEstablished } cracking
            ? [cracking.FCtEffExpr]
            : [];

        foreach (var step in PopupBuilder.InputSteps([.. utilization, .. fCtEff], "Inputs"))
            yield return step;

        if (rich.Cracking is { } inspection)
            foreach (var step in BuildCrackingCheckSteps(inspection))
                yield return step;

        // A row without a popup ends here, after the inputs and any cracking steps.
        if (result.Popup is null)
            yield break;

        // A null crackWidth means there is no maximum width. The explanation then depends on the
        // mode: automatic mode cites the national annex reference, and manual mode points to the
        // Exposure Class settings.
        yield return crackWidth is null
            ? new CalculationStep(
                CrackWidthCopy.NoMaximumAllowableCrackWidthHeader(state.ExposureClassParameters.ExposureClass),
                "",
                state.ExposureClassParameters.IsAutomatic
                    ? CrackControlCopy.NoCrackWidthRequirement(
                        basis.DesignCode.NationalAnnex.MaxCrackWidthReference,
                        state.ExposureClassParameters.ExposureClass, basis.Engine.Project.Exposure.ManualMaxSetIn)
                    : "No max crack width is set in Exposure Class settings.")
            : new CalculationStep(
                CrackWidthCopy.MaximumAllowableCrackWidthHeader(state.ExposureClassParameters.ExposureClass, mode),
                $"{crackWidth.W_max.Symbol} = {crackWidth.W_max.Result}",
                SectionCheckEngine.CrackWidthLimit(basis.Engine.Project, basis.DesignCode.NationalAnnex)?.Item1?.Premise);

        // The governing limit state is preferred, with the evaluated one as the fallback. A popup
        // row carrying neither throws rather than showing a header with no limit state.
        var limitState = result.GoverningLimitState
                         ?? result.EvaluatedLimitState
                         ?? throw new InvalidOperationException(
                             "A crack-width row with a popup carries its evaluated limit state.");
        var fronted = FrontedCase(result, rich.CrackWidthCases);

        // When FrontedCase returns a case, the header names its face and the description shows
        // that case's name. Otherwise the description falls back to the governing load case name.
        yield return new CalculationStep(
            fronted is { } frontedCase
                ? CrackWidthCopy.CombinationHeaderOnFace(limitState, frontedCase.Item2)
                : CrackWidthCopy.CombinationHeader(limitState),
            "",
            fronted?.Item1 ?? result.GoverningLoadCaseName);

        var popupSteps = crackWidth is null
            ? PopupBuilder.Build(
                withoutLimit!,
                utilizationTitle: "Utilisation ratio",
                includeInputs: false)
            : PopupBuilder.Build(
                crackWidth,
                utilizationTitle: "Utilisation ratio",
                includeInputs: false);

        foreach (var step in popupSteps)
        {
            // For Eq. 7.11 and Eq. 7.14 steps, the annotation is moved onto the first line of the
            // description and then cleared. The `with` expression produces this altered copy of
            // the step.
            if (step.Annotation is not null
                && step.Reference is "EC2 Eq. 7.11" or "EC2 Eq. 7.14")
            {
                yield return step with
                {
                    Description = $"{step.Annotation}\n{step.Description}",
                    Annotation = null
                };
                continue;
            }

            yield return step;
        }

        // The case table appears only with two or more cases. A single case is already covered by
        // the rows above.
        if (rich.CrackWidthCases.Count < 2)
            yield break;

        // Only the first row carries the "Every evaluated case" title, so the rows read as one
        // group. For example, the first row's annotation is "Every evaluated case\n" followed by
        // its case and face, and later rows show only their own annotation.
        var leading = true;

        foreach (var kase in rich.CrackWidthCases)
        {
            // One row per case: the case and its tension face, the width (against its limit where
            // there is one) or the fact or reason that leaves it unsized.
            var (annotation, description, reference) = kase.Match<(string, string, string?)>(
                c => (CrackWidthCopy.CaseOnFace(c.LoadCaseName, c.Face),
                      $"w_k = {c.Result.W_k.Value.Millimeters:0.###} mm ≤ w_max = {c.Result.W_max.Value.Millimeters:0.###} mm",
                      "EC2 7.3.4"),
                c => (CrackWidthCopy.CaseOnFace(c.LoadCaseName, c.Face),
                      $"w_k = {c.Result.W_k.Value.Millimeters:0.###} mm",
                      "EC2 7.3.4"),
                c => (c.LoadCaseName, c.Fact, null),
                c => (c.LoadCaseName, c.Reason, null));

            yield return new CalculationStep(
                leading ? $"Every evaluated case\n{annotation}" : annotation,
                description,
                reference);

            leading = false;
        }
    }

    private static IEnumerable<CalculationStep> GetTorsionNeglectedGateCalculationSteps(
        ShearTorsionNeglectGateResult gate)
    {
        var action = Expr.Var("T_{Ed}", gate.T_Ed, TorqueUnit.KilonewtonMeter)
            with { Label = "design torsional moment" };

        // When shear is present, it is shown together with the torque. Otherwise the torque alone
        // goes through the generic builder, using its value in newton metres.
        var appliedSteps = gate.Shear is { } appliedShear
            ? AppliedShearAndTorque(appliedShear.V_Ed, action, null)
            : BuildAppliedForcesAndMomentsSteps(
                [(action, gate.T_Ed.NewtonMeters)],
                "Applied forces and moments",
                null,
                1e-10);

        foreach (var step in appliedSteps)
            yield return step;

        // V_Rdc is listed as an input only when the gate also carries a shear term.
        IReadOnlyList<Expr> inputs = gate.Shear is { } shearTerm
            ? [gate.T_Rdc.Expr, shearTerm.V_Rdc.Expr]
            : [gate.T_Rdc.Expr];

        foreach (var step in PopupBuilder.InputSteps(inputs, "Inputs"))
            yield return step;

        // The derivation is materialised into a list so that its last index is known. Only that
        // final step gets the annotation, which combines the verdict note (built from the
        // evaluated gate, the regime and T_Rdc) with the gate expression's own annotation.
        var gateSteps = PopupBuilder.DerivationSteps(gate.GateExpr).ToList();
        for (var i = 0; i < gateSteps.Count; i++)
            yield return i == gateSteps.Count - 1
                ? gateSteps[i] with
                {
                    Annotation = TorsionCheckCopy.GateNoteWithItsSources(
                        NeglectedGateVerdictNote(
                            gate.GateExpr.Evaluate(),
                            gate.Regime,
                            gate.T_Rdc),
                        gate.GateExpr.Annotation)
                }
                : gateSteps[i];
    }
}
