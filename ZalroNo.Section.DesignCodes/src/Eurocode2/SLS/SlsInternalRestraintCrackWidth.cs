using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// One episode of the restrained slab's crack width on the §7.3.4(3) method.
/// </summary>
/// <param name="W_k">The crack width.</param>
/// <param name="Utilization">The crack width against its limit.</param>
/// <param name="Cracked">Whether the section cracked in this episode.</param>
public sealed record SlsRestraintCrackWidthEpisodeResult(
    CalcValue<Length> W_k,
    RatioCheck Utilization,
    bool Cracked)
    : IPopupDesignResult
{
    /// <summary>The crack width against its limit, as the utilization ratio the limit-state menu groups on.</summary>
    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>The crack width against its limit, as a ratio.</summary>
    public double UtilizationRatio => Utilization.Ratio;
}

/// <summary>
/// The section's internal-restraint crack width, as a single episode on the §7.3.4(3) method.
/// </summary>
/// <param name="Episode">The section's restrained crack width episode.</param>
public sealed record SlsInternalRestraintCrackWidthResult(SlsRestraintCrackWidthEpisodeResult Episode)
    : IPopupDesignResult
{
    /// <summary>The episode's crack width.</summary>
    public CalcValue<Length> W_k => Episode.W_k;

    /// <summary>The crack width against its limit, as the utilization ratio the limit-state menu groups on.</summary>
    public Expr UtilizationExpr => Episode.Utilization.Eta;

    /// <summary>The crack width against its limit, as a ratio.</summary>
    public double UtilizationRatio => Episode.Utilization.Ratio;

    /// <summary>Whether the crack's width is within its limit.</summary>
    public bool IsPassing => Episode.Utilization.IsPassing;
}
