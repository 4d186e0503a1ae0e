using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// Strength carries its unit as Pressure, but notional size, ages and RH are bare doubles in mm,
/// days and percent, so callers must convert them first.
/// </summary>
public sealed record CreepCoefficientInputs(
    double H0_mm,             // Notional size in mm
    Pressure Fcm,            // Mean compressive strength (f_cm)
    double RH,                // Relative humidity (%)
    double T_days,            // Age of concrete at calculation (days)
    double T0_days,           // Age of concrete at loading (days)
    CementClass CementClass,  // N, R, or S
    ExprNote TNote);          // Age of concrete at calculation in days
