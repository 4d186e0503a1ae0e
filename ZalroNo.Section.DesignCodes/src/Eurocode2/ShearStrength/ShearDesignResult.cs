using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// AtTheFace is not a positional parameter, so the constructor leaves it null until an initializer
/// or with-expression sets it. UtilizationRatio is passed in separately and is not derived from
/// UtilizationExpr here.
/// </summary>
public sealed record ShearDesignResult(
    /// <summary>Design shear force.</summary>
    CalcValue<Force> V_Ed,

    /// <summary>Shear capacity comparison result.</summary>
    ShearCapacityResult Capacity,

    /// <summary>Whether shear reinforcement is required.</summary>
    bool RequiresReinforcement,

    /// <summary>Whether the section exceeds the upper shear strength limit.</summary>
    bool ExceedsUpperLimit,

    /// <summary>
    /// Additional tensile force ΔF_td from §6.2.3(8) for longitudinal reinforcement.
    /// Only applicable for members without shear reinforcement (V_Rd,c path).
    /// </summary>
    Force AdditionalTensileForce,

    /// <summary>Shear utilization ratio: V_Ed / capacity.</summary>
    Expr UtilizationExpr,

    /// <summary>Numeric utilization value.</summary>
    double UtilizationRatio,

    /// <summary>Calculation notes.</summary>
    string CalculationNotes) : IPopupDesignResult
{
    /// <summary>
    /// Support-face shear values for display (§NA EC2-1-1 CN/2 rule).
    /// Populated by <see cref="ShearDesignCalcParts"/> when a support profile is set.
    /// <c>null</c> when the beam has no supports.
    /// </summary>
    public SupportFaceShear? AtTheFace { get; init; }
}

/// <summary>
/// Only V_Rdmax keeps its CalcValue; V_Ed here is a bare Force with no calculation detail.
/// </summary>
public sealed record SupportFaceShear(
    /// <summary>Design shear force V_Ed at the support face (end-specific: V⁺ for left end, V⁻ for right end).</summary>
    Force V_Ed,

    /// <summary>Web concrete compression struts — V_Rdmax at the support face.</summary>
    CalcValue<Force> V_Rdmax);
