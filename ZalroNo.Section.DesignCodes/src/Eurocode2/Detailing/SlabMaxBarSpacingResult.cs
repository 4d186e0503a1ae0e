using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

#region Slab Max Bar Spacing Result

/// <summary>
/// Pure-data result of the slab maximum bar spacing check of Clause 9.3.1.1(3). Bundles the
/// three values needed to render the check: the computed $S_{max,slabs}$ cap, the slab's
/// provided bar spacing, and the <see cref="RatioCheck"/> value object built from the two
/// <see cref="CalcValue{TUnit}"/>s.
///
/// <see cref="UtilizationExpr"/>, <see cref="UtilizationRatio"/> and <see cref="IsPassing"/>
/// are read straight from <see cref="Utilization"/>.
/// </summary>
public sealed record SlabMaxBarSpacingResult(
    CalcValue<Length> S_max_slabs,
    CalcValue<Length> S_provided,
    RatioCheck Utilization
) : IPopupDesignResult
{
    /// <inheritdoc />
    public Expr UtilizationExpr => Utilization.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Utilization.Ratio;

    /// <inheritdoc />
    public bool IsPassing => Utilization.IsPassing;
}

#endregion
