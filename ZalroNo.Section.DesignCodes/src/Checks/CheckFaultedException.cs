namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Thrown when the evaluation of a design check faulted.
/// </summary>
/// <param name="check">The faulted check; <c>null</c> when the fault cannot be tied to a single check.</param>
/// <param name="inner">The fault itself.</param>
public sealed class CheckFaultedException(DesignCheckType? check, Exception inner)
    : Exception($"Design check '{check?.ToString() ?? "member-scope"}' faulted.", inner)
{
    /// <summary>
    /// Gets the faulted check; <c>null</c> when the fault cannot be tied to a single check.
    /// </summary>
    public DesignCheckType? Check { get; } = check;
}
