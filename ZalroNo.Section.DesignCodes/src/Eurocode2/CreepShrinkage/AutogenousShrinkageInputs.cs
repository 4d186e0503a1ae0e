using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// There is no notional size, humidity or drying start: autogenous shrinkage here depends only on
/// strength, cement class and age.
/// </summary>
public sealed record AutogenousShrinkageInputs(
    Pressure Fck,             // Characteristic compressive cylinder strength
    Pressure Fcm,             // Mean compressive strength
    CementClass CementClass,  // N, R, or S
    double T_days,             // Age of concrete at calculation (days)
    ExprNote TNote);           // Age of concrete at calculation in days (e.g. "t = 7300 days")
