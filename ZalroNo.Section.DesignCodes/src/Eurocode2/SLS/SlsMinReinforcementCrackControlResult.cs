using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The result of the §7.3.2 minimum‑reinforcement area check.
///
/// Carries both the calculated minimum and the area that was provided, together with the utilization check.
///
/// Implements <see cref="IPopupDesignResult"/> so it can be queried through the popup machinery; <see cref="Reading"/>
/// defaults to empty and <see cref="UtilizationExpr"/> is the utilization check's η expression.
/// </summary>
public sealed record SlsMinReinforcementCrackControlResult(CalcValue<Area> As_min, CalcValue<Area> As_provided, RatioCheck Utilization)
    : IPopupDesignResult
{
    /// <summary>
    /// Defaults to an empty array rather than a default (uninitialised) ImmutableArray, so callers
    /// can enumerate it without a check.
    /// </summary>
    public ImmutableArray<Expr> Reading { get; init; } = [];

    public StepExpr PrestressAtTheSection { get; init; } = null!;

    /// <summary>
    /// The η expression, the ratio and the pass state all come from the one RatioCheck, so they
    /// cannot disagree.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;

    /// <summary>The §7.3.4 path that governed the minimum area.</summary>
    public CrackControlKcForm? GoverningPart { get; init; }

    /// <summary>
    /// Whether the bonded tendons were credited in the minimum area.
    /// </summary>
    public bool CreditsBondedTendons { get; init; }

    /// <summary>
    /// True when bonded tendons are credited and a non-zero provided area is counted.
    /// </summary>
    public bool CountsBarsBesideTheTendons => CreditsBondedTendons && As_provided.Value > Area.Zero;
}
