/*
 * Results of a combined shear and torsion check are kept as immutable records. An abstract base
 * holds the demands, capacities, gate and strut-angle data that both outcomes share. Two sealed
 * variants cover the case where torsion contributes to the check and the case where it doesn't,
 * and they differ mainly in the governing mechanism they report. Both report NoTensionChord ahead
 * of their own mechanism when a missing shear chord is set and ShearDemands.Carries accepts V_Ed.
 * The popup interface reads InteractionRatio as the utilization.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

public abstract record CombinedShearTorsionResult(
                Torque T_Ed,
                CalcValue<Torque> T_Rdmax,
                CalcValue<Force> V_Ed,
                CalcValue<Force>? V_Rdmax,
                Expr UtilizationExpr,
                double ShearUtilization,
                double InteractionRatio,
                bool IsPassing,
                string CalculationNotes,
                CalcValue<Torque> T_Rdc,
                CalcValue<Force>? V_Rdc,
                double GateRatio,
                TorsionNeglectGateApplicability NeglectGate,
                CrackedUncrackedRegime Regime,
                double CotTheta,
                double StrutAngle_deg)
        : IPopupDesignResult
{
    /// <summary>
    /// Not a positional parameter, so it stays null unless it is set in an object initializer or a
    /// with expression; only when it is non-null can GoverningMechanism become NoTensionChord.
    /// </summary>
    public ShearCapacityResult.NoTensionChord? MissingShearChord { get; init; }

    /// <summary>
    /// Explicit implementation, so this ratio is reachable only through the interface; it reports
    /// InteractionRatio, not ShearUtilization.
    /// </summary>
    double IPopupDesignResult.UtilizationRatio => InteractionRatio;

    public abstract ShearTorsionGoverningMechanism GoverningMechanism { get; }
}

/// <summary>
/// Adds TorsionUtilization, which is kept on this variant only and is not passed to the base
/// record.
/// </summary>
public sealed record TorsionContributingResult(
                Torque T_Ed,
                CalcValue<Torque> T_Rdmax,
                CalcValue<Force> V_Ed,
                CalcValue<Force>? V_Rdmax,
                Expr UtilizationExpr,
                double TorsionUtilization,
                double ShearUtilization,
                double InteractionRatio,
                bool IsPassing,
                string CalculationNotes,
                CalcValue<Torque> T_Rdc,
                CalcValue<Force>? V_Rdc,
                double GateRatio,
                TorsionNeglectGateApplicability NeglectGate,
                CrackedUncrackedRegime Regime,
                double CotTheta,
                double StrutAngle_deg)
        : CombinedShearTorsionResult(T_Ed, T_Rdmax, V_Ed, V_Rdmax, UtilizationExpr, ShearUtilization, InteractionRatio, IsPassing, CalculationNotes, T_Rdc, V_Rdc, GateRatio, NeglectGate, Regime, CotTheta, StrutAngle_deg)
{
    /// <summary>
    /// Example: if MissingShearChord is set but ShearDemands.Carries is false for V_Ed, the result
    /// is CombinedInteraction.
    /// </summary>
    public override ShearTorsionGoverningMechanism GoverningMechanism => MissingShearChord is not null && ShearDemands.Carries(V_Ed)
           ? ShearTorsionGoverningMechanism.NoTensionChord
           : ShearTorsionGoverningMechanism.CombinedInteraction;
}

public sealed record TorsionNotContributingResult(
                Torque T_Ed,
                CalcValue<Torque> T_Rdmax,
                CalcValue<Force> V_Ed,
                CalcValue<Force>? V_Rdmax,
                Expr UtilizationExpr,
                double ShearUtilization,
                double InteractionRatio,
                bool IsPassing,
                string CalculationNotes,
                CalcValue<Torque> T_Rdc,
                CalcValue<Force>? V_Rdc,
                double GateRatio,
                TorsionNeglectGateApplicability NeglectGate,
                CrackedUncrackedRegime Regime,
                double CotTheta,
                double StrutAngle_deg)
        : CombinedShearTorsionResult(T_Ed, T_Rdmax, V_Ed, V_Rdmax, UtilizationExpr, ShearUtilization, InteractionRatio, IsPassing, CalculationNotes, T_Rdc, V_Rdc, GateRatio, NeglectGate, Regime, CotTheta, StrutAngle_deg)
{
    /// <summary>
    /// Same chord test as the torsion-contributing variant, but it falls back to ShearAlone.
    /// </summary>
    public override ShearTorsionGoverningMechanism GoverningMechanism => MissingShearChord is not null && ShearDemands.Carries(V_Ed)
        ? ShearTorsionGoverningMechanism.NoTensionChord
        : ShearTorsionGoverningMechanism.ShearAlone;
}
