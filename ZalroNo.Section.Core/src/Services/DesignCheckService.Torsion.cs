using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

/// <summary>The decision-panel steps of the torsion rows.</summary>
public partial class DesignCheckService
{
    /// <summary>The torsion row: the applied torque, then the resistance's derivation and the utilisation.</summary>
    private static IEnumerable<CalculationStep> GetTorsionCalculationSteps(TorsionDesignResult torsion) =>
        AppliedTorque(torsion.T_Ed)
            .Concat(PopupBuilder.Build(torsion, includeInputs: true));

    /// <summary>The combined shear and torsion row: the applied actions, then the interaction's derivation.</summary>
    private static IEnumerable<CalculationStep> GetShearTorsionInteractionCalculationSteps(
        CombinedShearTorsionResult interaction, TorsionClauses clauses) =>
        AppliedShearAndTorque(interaction.V_Ed,
                Expr.Var("T_{Ed}", interaction.T_Ed, TorqueUnit.KilonewtonMeter) with { Label = "design torsional moment" },
                null)
            .Concat(PopupBuilder.Build(interaction, TorsionCheckCopy.InteractionCheckTitle(clauses), includeInputs: true));

    /// <summary>The torsion links row: the applied torque, then the links' resistance and the utilisation.</summary>
    private static IEnumerable<CalculationStep> GetTorsionLinksCalculationSteps(
        TorsionLinksResult links, TorsionClauses clauses) =>
        AppliedTorque(links.T_Ed)
            .Concat(PopupBuilder.Build(links, includeInputs: true));

    private static IEnumerable<CalculationStep> AppliedTorque(Torque t_Ed)
    {
        var action = Expr.Var("T_{Ed}", t_Ed, TorqueUnit.KilonewtonMeter) with { Label = "design torsional moment" };
        return BuildAppliedForcesAndMomentsSteps([(action, t_Ed.NewtonMeters)], "Applied forces and moments", null, 1e-10);
    }

    /// <summary>The applied shear and torque as one step section; a zero entry is left out.</summary>
    private static IEnumerable<CalculationStep> AppliedShearAndTorque(CalcValue<Force> v_Ed, Var torque, string? annotation)
    {
        var shear = Expr.Var("V_{Ed}", v_Ed.Value, ForceUnit.Kilonewton) with { Label = "design shear force" };
        return BuildAppliedForcesAndMomentsSteps(
            [(shear, v_Ed.Value.Newtons), (torque, torque.Evaluate())],
            "Applied forces and moments",
            annotation,
            1e-10);
    }

    /// <summary>The gate's verdict: torsion neglected (with the regime's note) or not.</summary>
    private static string NeglectedGateVerdictNote(double gateRatio, CrackedUncrackedRegime regime, CalcValue<Torque> t_Rdc) =>
        t_Rdc.Value.NewtonMeters == 0
            ? TorsionCheckCopy.GateVerdictZeroResistance("T_{Rd,c}")
            : gateRatio <= ShearTorsionNeglectGateResult.NeglectLimit
                ? TorsionCheckCopy.NeglectedGateVerdict(gateRatio, regime.AnnotationText)
                : TorsionCheckCopy.GateVerdictNotNeglected(gateRatio);
}
