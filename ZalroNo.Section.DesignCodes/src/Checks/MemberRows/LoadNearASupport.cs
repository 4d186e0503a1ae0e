using System;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// One concentrated load near an end support. It holds the load position X_m, the near
/// support's centre Centre_m (both in metres along the member) and the applied shear V_kN.
/// </summary>
public sealed record LoadNearASupport(double X_m, double Centre_m, double V_kN)
{
    /// <summary>
    /// The load's distance from its near support, A_v = |X_m − Centre_m|.
    /// </summary>
    public double A_v_m => Math.Abs(X_m - Centre_m);
}

/// <summary>
/// The shear verdict on a member's end support: the utilisation <c>Eta</c>, the reduced
/// design shear V_EdReduced, the shear resistance V_Rds and a label for the route taken.
/// </summary>
public sealed record LinksNearASupportResult(
    NamedExpr Eta,
    StepExpr V_EdReduced,
    StepExpr V_Rds,
    string Route) : IPopupDesignResult
{
    /// <summary>
    /// The utilisation expression, which is <c>Eta</c> itself.
    /// </summary>
    public Expr UtilizationExpr => Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Eta.Evaluate();
}

/// <summary>
/// The member-deflection verdict: |Deflection| over the deflection limit.
/// </summary>
public sealed record MemberDeflectionResult(
    Expr Deflection,
    StepExpr Limit) : IPopupDesignResult
{
    /// <summary>
    /// The deflection enters as its absolute value, so a deflection of either sign is held against
    /// the same limit. The check is built once from the constructor arguments. A with-copy carries
    /// this Check over unchanged, so a new Deflection or Limit needs a new instance.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Expr.Abs(Deflection), Limit);

    /// <inheritdoc />
    public Expr UtilizationExpr => Check.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Check.Ratio;
}

/// <summary>
/// The cracked-state verdict: the tensile stress over the tensile strength.
/// </summary>
public sealed record CrackedStateResult(
    StepExpr TensileStress,
    Expr TensileStrength) : IPopupDesignResult
{
    /// <summary>
    /// Built once at construction, so the expression and the ratio below come from the same stress
    /// and strength.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(TensileStress, TensileStrength);

    /// <inheritdoc />
    public Expr UtilizationExpr => Check.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Check.Ratio;
}

/// <summary>
/// The top-fibre-tension verdict: the tensile stress over the tensile strength.
/// </summary>
public sealed record TopFibreTensionResult(
    StepExpr TensileStress,
    Expr TensileStrength) : IPopupDesignResult
{
    /// <summary>
    /// Built once at construction. A with-copy keeps it, so pass new values through the
    /// constructor.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(TensileStress, TensileStrength);

    /// <inheritdoc />
    public Expr UtilizationExpr => Check.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Check.Ratio;
}

/// <summary>
/// The end-anchorage verdict: the tensile force over the anchored force.
/// </summary>
public sealed record EndAnchorageResult(
    StepExpr TensileForce,
    StepExpr AnchoredForce) : IPopupDesignResult
{
    /// <summary>
    /// Both the expression and the ratio read this one check, built once from the force pair. A
    /// with-copy keeps it unchanged.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(TensileForce, AnchoredForce);

    /// <inheritdoc />
    public Expr UtilizationExpr => Check.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Check.Ratio;
}
