using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The total-shrinkage capability of the SLS.1.4 differential-shrinkage check,
/// as the <c>PrestressedSample.ToppingShrinkage</c> channel expects.
/// </summary>
/// <remarks>
/// The per-branch draws mirror <seealso cref="DifferentialShrinkage"/>;
/// the two channels stay separate because shrinkage does not select EC2 §7.3.4's
/// interacting state — the precompressed branch's n_i is the CREEP ratio.
/// </remarks>
public abstract record ToppingShrinkage
{
    /// <summary>
    /// The private constructor limits the variants to Released and NotComputable, so a consumer
    /// gets either the release strain difference or the reason it is missing.
    /// </summary>
    private ToppingShrinkage() { }

    /// <summary>
    /// The precomputed-substitution draw: the total shrinkage strain
    /// difference at release — the
    /// <seealso cref="DifferentialShrinkage.Precomputed"/> pair, independently settable.
    /// </summary>
    public sealed record Released(DifferentialShrinkageRelease Release) : ToppingShrinkage;

    /// <summary>
    /// The loader could not build the channel.
    /// </summary>
    public sealed record NotComputable(MissingInputReason Reason) : ToppingShrinkage;
}
