using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// Fields are the union of the drying and autogenous input sets, so both parts can be built from
/// this one record; only the autogenous set needs Fck.
/// </summary>
public sealed record ShrinkageStrainInputs(
    double H0_mm,             // Notional size in mm
    Pressure Fck,             // Characteristic compressive cylinder strength
    Pressure Fcm,             // Mean compressive strength
    double RH,                // Relative humidity (%)
    double T_days,            // Age of concrete at calculation (days)
    double Ts_days,           // Age of concrete at start of drying shrinkage (days)
    CementClass CementClass,  // N, R, or S
    ExprNote TNote);          // Age of concrete at calculation in days (e.g. "t = 7300 days")
