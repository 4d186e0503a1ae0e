/*
 * Bundles the outcome of one minimum-reinforcement check into a positional record, pairing the
 * required minimum with the provided area, and the pass verdict with its clause.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Eurocode2.Insights;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// As_providedIsTotal tells whether As_provided counts all the steel or only a partition of it, and
/// As_max and As_tot may be null.
/// </summary>
public record MinReinforcementCheckResult(
    MinimumArea As_min,
    CalcValue<Area> As_provided,
    bool As_providedIsTotal,
    CalcValue<Area>? As_max,
    CalcValue<Area>? As_tot,
    bool IsPassing,
    string? Clause,
    ReinforcementRatioBasis GoverningRatioBasis,
    Expr RowRatioArea,
    CompressionMemberMinReinforcement CompressionMemberMinimum);
