/*
 * Holds a compression chord's force demand, capacity, reinforcement area, utilization check and
 * tension flag.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The chord result ignores this check when its ratio is zero and its capacity is not positive.
/// </summary>
public sealed record CompressionChordCheck(
    CalcValue<Force> Demand,
    CalcValue<Force> Capacity,
    Area A_sl,
    ZalroNo.Section.DesignCodes.Checks.RatioCheck Utilization,
    bool InTension);
