namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Estimate flag for a section candidate. It declares whether the section falls in the
/// strict-feasible set (<see cref="Exact"/>), the near-feasible set bounded by a positive
/// <see cref="EstimateWithMargin.Margin"/> (<see cref="EstimateWithMargin"/>), or is too far from
/// feasibility to estimate at all (<see cref="NoEstimate"/>).
/// </summary>
public abstract record EstimateKind
{
    /// <summary>
    /// The private constructor keeps the set of kinds closed. Only the nested records can call it,
    /// so code matching on an EstimateKind can rely on Exact, EstimateWithMargin and NoEstimate
    /// being the only cases.
    /// </summary>
    private EstimateKind() { }

    /// <summary>
    /// Strict-feasible. The section passes with no violations.
    /// </summary>
    public sealed record Exact()
        : EstimateKind;

    /// <summary>
    /// Near-feasible. The strongest ratio is at most <c>1 + <see cref="Margin"/></c>.
    /// </summary>
    /// <param name="Margin">
    /// Allowance above each check utilization, expressed as a fraction.
    /// </param>
    public sealed record EstimateWithMargin(double Margin)
        : EstimateKind;

    /// <summary>
    /// Far from feasibility. <paramref name="Reason"/> carries a short readable description of
    /// why no estimate could be given.
    /// </summary>
    public sealed record NoEstimate(string Reason)
        : EstimateKind;
}
