namespace ZalroNo.Section.Analysis;

/// <summary>
/// The result of solving a working state: <see cref="Converged"/> with the resulting
/// <see cref="WorkingState"/>, <see cref="NoEquilibrium"/> when no finite depth satisfies equilibrium,
/// <see cref="Unavailable"/> with a typed reason, or <see cref="NonConvergence"/> when the iteration
/// did not reach tolerance.
/// </summary>
/// <remarks>
/// A closed hierarchy rather than a flag, so that a depth can only be obtained from the
/// <see cref="Converged"/> case.
/// </remarks>
public abstract record WorkingStateOutcome
{
    /// <summary>
    /// A converged result.
    /// </summary>
    /// <param name="State">The converged <see cref="WorkingState"/>.</param>
    public sealed record Converged(WorkingState State) : WorkingStateOutcome;

    /// <summary>
    /// No finite depth can satisfy equilibrium.
    /// </summary>
    public sealed record NoEquilibrium : WorkingStateOutcome;

    /// <summary>
    /// The working state is not available.
    /// </summary>
    /// <param name="Reason">The typed unavailability reason.</param>
    public sealed record Unavailable(WorkingStateUnavailability Reason) : WorkingStateOutcome;

    /// <summary>
    /// The iteration stopped before satisfying the tolerance.
    /// </summary>
    public sealed record NonConvergence : WorkingStateOutcome;

    /// <summary>
    /// Private, so only the cases nested inside this record can chain to it. A new outcome has to
    /// be declared here.
    /// </summary>
    private WorkingStateOutcome() { }
}
