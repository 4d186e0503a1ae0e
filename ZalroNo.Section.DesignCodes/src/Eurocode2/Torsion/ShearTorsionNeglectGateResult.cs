using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using Force = UnitsNet.Force;
using Torque = UnitsNet.Torque;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>Eq. 6.31 → the torsion-neglect gate: a utilisation against 1, with the shear term added when shear is carried.</summary>
public sealed record ShearTorsionNeglectGateResult(
    Torque T_Ed, CalcValue<Torque> T_Rdc, Eq631ShearTerm? Shear, StepExpr GateExpr, CrackedUncrackedRegime Regime
) : IPopupDesignResult
{
    /// <summary>The gate's limit — torsion may be neglected while the ratio does not exceed it.</summary>
    public const double NeglectLimit = 1.0;

    /// <summary>
    /// The expression is built from the same inputs stored beside it, so GateExpr always reflects
    /// the recorded fields.
    /// </summary>
    public static ShearTorsionNeglectGateResult For(
        Torque T_Ed, CalcValue<Torque> T_Rdc, Eq631ShearTerm? shear, CrackedUncrackedRegime regime
    ) => new(T_Ed, T_Rdc, shear, BuildGateExpr(T_Ed, T_Rdc, shear, regime), regime);

    Expr IPopupDesignResult.UtilizationExpr => GateExpr;

    double IPopupDesignResult.UtilizationRatio => GateExpr.Evaluate();

    /// <summary>The ratio η_6.31 itself, compared against <see cref="NeglectLimit"/>.</summary>
    public static double GateRatio(Torque T_Ed, CalcValue<Torque> T_Rdc, Eq631ShearTerm? shear)
    {
        double cracking = T_Rdc.Value.KilonewtonMeters;
        // Zero or negligible cracking resistance fails the gate with infinity instead of dividing
        // by zero.
        if (cracking <= 1e-10) return double.PositiveInfinity;

        // Only the torque's magnitude counts: T_Ed = -12 kNm against T_Rd,c = 30 kNm gives 0.4.
        double torsion = Math.Abs(T_Ed.KilonewtonMeters) / cracking;
        if (shear is null) return torsion;                       // torsion carried alone

        double shearCracking = shear.V_Rdc.Value.Kilonewtons;
        // V_Ed needs no Math.Abs because Eq631ShearTerm rejects negatives. With V_Ed = 50 kN and
        // V_Rd,c = 100 kN the sum is 0.4 + 0.5 = 0.9, within NeglectLimit.
        return shearCracking > 1e-10
            ? torsion + shear.V_Ed.Value.Kilonewtons / shearCracking
            : double.PositiveInfinity;
    }

    /// <summary>The gate as an expression: torsion plus shear, under a 1.0 limit. The shear term
    /// is a separate sub-expression — <c>|V_Ed|/V_Rd,c</c> belongs to Clause 6.2, and restating
    /// it here would make Clause 6.3 the home of someone else's equation.</summary>
    public static StepExpr BuildGateExpr(Torque T_Ed, CalcValue<Torque> T_Rdc, Eq631ShearTerm? shear, CrackedUncrackedRegime regime)
    {
        // The magnitude is printed so the step reads a negative torque the same way GateRatio
        // does.
        Expr torsion = Expr.Var("T_Ed", Torque.FromKilonewtonMeters(Math.Abs(T_Ed.KilonewtonMeters)), TorqueUnit.KilonewtonMeter)
            with { Label = "design torsional moment" };

        Expr gate = torsion / T_Rdc.Expr;
        if (shear is not null) gate += shear.V_Ed.Expr / shear.V_Rdc.Expr;

        return Expr.Step("η_6.31", gate, "Torsion-neglect gate", UnitConversion.Dimensionless) with
        {
            EurocodeRef = "EC2 6.3.2(5)",
            Annotation = regime == CrackedUncrackedRegime.Eq631Gate
                ? "$V_{Rd,c}$ from Eq. 6.2 and $T_{Rd,c}$ at $f_{ctd}$, whatever the shear regime" : null,
        };
    }
}
