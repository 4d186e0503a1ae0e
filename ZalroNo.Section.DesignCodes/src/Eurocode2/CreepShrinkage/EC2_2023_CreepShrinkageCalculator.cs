using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ExprNote = ZalroNo.Section.DomainObjects.Expressions.ExprNote;
using UnitsNet;
#pragma warning disable S1133

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// EN 1992-1-1:2023 creep and shrinkage calculator. The formulas live in
/// <see cref="AnnexBCreepShrinkageExprs2023"/>; this class evaluates their step expressions.
/// </summary>
public static class EC2_2023_CreepShrinkageCalculator
{
    /// <summary>Creep coefficient, evaluated from the chained step expression.</summary>
    public static double CalculateCreepCoefficient(double h0_mm, Pressure fcm, double RH,
                                                   double t_days, double t0_days, CementClass cementClass) =>
        AnnexBCreepShrinkageExprs2023.CreepCoefficient(h0_mm, fcm, RH, t_days,
                                                       t0_days, cementClass, ExprNote.None).Value;

    /// <summary>Shrinkage strain, the sum of the evaluated basic and drying parts.</summary>
    public static double CalculateShrinkageStrain(double h0_mm, Pressure fcm, double RH,
                                                  double t_days, double ts_days, CementClass cementClass) =>
        CalculateBasicShrinkageStrain(fcm, t_days, cementClass) +
        CalculateDryingShrinkageStrain(h0_mm, fcm, RH, t_days, ts_days, cementClass);

    /// <summary>Basic (internal, autogenous) part — the named step expression, evaluated.</summary>
    public static double CalculateBasicShrinkageStrain(Pressure fcm, double t_days, CementClass cementClass) =>
        AnnexBCreepShrinkageExprs2023.BasicShrinkageStep(fcm, t_days, cementClass, ExprNote.None).Inner.Evaluate();

    /// <summary>Drying part — the named step expression, evaluated.</summary>
    public static double CalculateDryingShrinkageStrain(double h0_mm, Pressure fcm, double RH,
                                                        double t_days, double ts_days, CementClass cementClass) =>
        AnnexBCreepShrinkageExprs2023.DryingShrinkageStep(h0_mm, fcm, RH, t_days,
                                                                      ts_days, cementClass, ExprNote.None).Inner.Evaluate();
}
#pragma warning restore S1133
