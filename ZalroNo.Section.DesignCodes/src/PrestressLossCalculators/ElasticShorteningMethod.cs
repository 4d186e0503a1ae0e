namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>How the tendons are stressed — which selects the shortening-loss formula.</summary>
public abstract record ElasticShorteningMethod
{
    /// <summary>
    /// Private, so only the nested records can derive. That keeps the method switch in the
    /// calculator exhaustive.
    /// </summary>
    private ElasticShorteningMethod()
    {
    }

    /// <summary>
    /// Pre-tensioned — EC2 5.10.4(1)(iii): the loss is the modular ratio times the concrete
    /// stress at the tendon.
    /// </summary>
    public sealed record Pretensioned : ElasticShorteningMethod;

    /// <summary>
    /// Post-tensioned — the tendons are stressed one after another, and EC2 Eq. 5.44 scales
    /// the loss by the averaging factor <c>j</c>.
    /// </summary>
    /// <param name="StrandCount">The number of tendons — the averaging factor <c>j</c> is
    /// <c>(n - 1) / 2n</c> (Eq. 5.44).</param>
    public sealed record PostTensioned(int StrandCount) : ElasticShorteningMethod;
}
