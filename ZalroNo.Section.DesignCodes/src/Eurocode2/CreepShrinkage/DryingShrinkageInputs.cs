using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// There is no Fck here, only Fcm. Ts_days is the age at which drying starts, distinct from T_days,
/// the age at which shrinkage is read.
/// </summary>
public sealed record DryingShrinkageInputs(
    double H0_mm,              // Notional size in mm
    Pressure Fcm,             // Mean compressive strength
    double RH,                 // Relative humidity (%)
    double T_days,             // Age of concrete at calculation (days)
    double Ts_days,            // Age of concrete at start of drying shrinkage (days)
    CementClass CementClass,  // N, R, or S
    ExprNote TNote);           // Age of concrete at calculation in days (e.g. "t = 7300 days")
