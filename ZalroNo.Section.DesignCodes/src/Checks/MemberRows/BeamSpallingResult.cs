using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// Popup results for the beam local-zone (spalling) check, FIB EC2 (2008) 
/// 8.10.4.2(2). The variants are mutually exclusive (FIB EC2 (2008) 8.10.4.2(1)).
/// </summary>
public abstract record BeamSpallingResult : IPopupDesignResult
{
    /// <summary>
    /// Each variant must report the same utilization both as an expression and as a number.
    /// </summary>
    public abstract Expr UtilizationExpr { get; }
    public abstract double UtilizationRatio { get; }

    /// <summary>No tie/mesh required (FIB EC2 (2008) 8.10.4.2(1)) — the concrete zone stands on its own.</summary>
    public sealed record Compression(StepExpr FarFacePressure) : BeamSpallingResult
    {
        /// <summary>
        /// Zero utilization, because the concrete carries the zone without ties.
        /// </summary>
        public override Expr UtilizationExpr { get; } = new Const(0d);
        public override double UtilizationRatio => 0d; // matches Const(0) by construction
    }

    /// <summary>
    /// Hanger ties in the loaded zone (FIB EC2 (2008) 8.10.4.2(2)).
    /// </summary>
    /// <param name="FarFacePressure">The pressure on the loaded zone's far face.</param>
    /// <param name="StrutCotangent">The cotangent of the strut angle.</param>
    /// <param name="Required">The required tie area.</param>
    /// <param name="CentroidLimit">The limit for the no-in-plane-moment assumption (FIB EC2 (2008) 8.10.4.2(3)).</param>
    /// <param name="Placed">The tie area placed by the zone's vertical stirrups.</param>
    /// <param name="MomentDemand">The moment the ties must resist.</param>
    /// <param name="MomentResistance">The moment resistance of the ties.</param>
    public sealed record Ties(
        StepExpr FarFacePressure,
        Expr StrutCotangent,
        StepExpr Required,
        StepExpr CentroidLimit,
        Expr Placed,
        StepExpr MomentDemand,
        StepExpr MomentResistance
    ) : BeamSpallingResult
    {
        /// <summary>
        /// Both checks are fixed at construction. A with-copy that changes their inputs keeps them
        /// unchanged.
        /// </summary>
        public RatioCheck Vertical { get; } = RatioCheck.For(Required, Placed);
        public RatioCheck Longitudinal { get; } = RatioCheck.For(MomentDemand, MomentResistance);
        /// <summary>
        /// On equal ratios the vertical check governs. Other is always the check not chosen.
        /// </summary>
        public RatioCheck Governing => Vertical.Ratio >= Longitudinal.Ratio ? Vertical : Longitudinal;
        public RatioCheck Other => Vertical.Ratio >= Longitudinal.Ratio ? Longitudinal : Vertical;

        /// <summary>
        /// For example, a vertical ratio of 0.80 and a moment ratio of 0.95 report 0.95.
        /// </summary>
        public override Expr UtilizationExpr => Governing.Eta;
        public override double UtilizationRatio => Governing.Ratio;
    }
}
