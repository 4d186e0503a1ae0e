using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The §7.2(2) and §7.2(5) limit coefficients, copied across once.
/// </summary>
/// <remarks>
/// The §7.2 stress check is constructed from the national annex it runs under, so
/// the four values are copied across once instead of taking the annex a second
/// time.
/// </remarks>
public sealed record StressLimitCoefficients(
    double K1Characteristic,
    double K2QuasiPermanent,
    SteelStressFactor K3Steel,
    double K5Prestressing)
{
    /// <summary>
    /// The annex-free set: every figure is the EC2 recommendation.
    /// </summary>
    public static readonly StressLimitCoefficients Recommended =
        From(ServiceabilityStressLimits.Recommended);

    /// <summary>
    /// The four EC2 §7.2 coefficients under a national annex.
    /// </summary>
    public static StressLimitCoefficients For(IEurocode2NationalAnnex nationalAnnex) =>
        From(nationalAnnex.ServiceabilityStressLimits);

    /// <summary>
    /// Maps the annex library's factor onto the closed SteelStressFactor. The Recommended case
    /// takes its figure from the local constant, not from limits. Any other SteelStressLimitFactor
    /// subtype throws SwitchExpressionException.
    /// </summary>
    private static StressLimitCoefficients From(ServiceabilityStressLimits limits) => new(
        limits.K1Characteristic,
        limits.K2QuasiPermanent,
        limits.K3Steel switch
        {
            SteelStressLimitFactor.Recommended => new SteelStressFactor.Recommended(),
            SteelStressLimitFactor.AnnexChoice { Value: var value, Citation: var citation } =>
                new SteelStressFactor.AnnexChoice(value, citation),
        },
        limits.K5Prestressing);
}

/// <summary>
/// The §7.2(5) steel stress factor <c>k₃</c>.
/// </summary>
/// <remarks>
/// The wrapper carries whether the figure is the code's recommendation or an
/// annex choice.
/// </remarks>
public abstract record SteelStressFactor
{
    /// <summary>
    /// With a private constructor only the nested records can derive, so Recommended and
    /// AnnexChoice are the only cases a switch over this type has to handle.
    /// </summary>
    private SteelStressFactor()
    {
    }

    public abstract double Value { get; }

    public sealed record Recommended : SteelStressFactor
    {
        /// <summary>
        /// This is the fixed recommended k₃; no annex figure reaches this case.
        /// </summary>
        public override double Value => 0.8;

        /// <summary>
        /// The unit is null because k₃ is a dimensionless factor.
        /// </summary>
        internal override Var Leaf() =>
            Expr.Var("k_3", Value, null) with
            {
                Label = "steel stress limit factor",
            };
    }

    public sealed record AnnexChoice(double Value, string Citation) : SteelStressFactor
    {
        /// <summary>
        /// The positional parameter alone would not override the abstract Value, so this explicit
        /// override is initialised from it.
        /// </summary>
        public override double Value { get; } = Value;

        /// <summary>
        /// Only an annex choice carries an Annotation; the recommended leaf has none.
        /// </summary>
        internal override Var Leaf() =>
            Expr.Var("k_3", Value, null) with
            {
                Label = "steel stress limit factor",
                Annotation = Citation,
            };
    }

    /// <summary>
    /// The §7.2(5) factor as a citable leaf.
    /// </summary>
    /// <remarks>
    /// Always <c>k₃</c> with the figure it is; when an annex set it, the annex's
    /// citation goes with it.
    /// </remarks>
    internal abstract Var Leaf();
}
