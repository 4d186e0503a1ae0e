namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Whether a concrete-beam proposal stack passed (<see cref="Feasible" />) — the only one admittable into
/// the solver's proposal stack. <see cref="Infeasible" /> carries no per-stack detail: under the strict
/// end-to-end evaluation model no rejected stack is ever surfaced.
/// </summary>
public abstract record ProposalFeasibility
{
    /// <summary>
    /// The private constructor means only the nested Feasible and Infeasible records can derive
    /// from this type. That is what lets Match list two arms with no default. A further nested
    /// subtype would reach neither arm and throw SwitchExpressionException at runtime.
    /// </summary>
    private ProposalFeasibility()
    {
    }

    /// <summary>
    /// Structural pattern-match dispatcher over the closed set of subtypes.
    /// </summary>
    public T Match<T>(Func<T> feasible, Func<T> infeasible) => this switch
    {
        Feasible => feasible(),
        Infeasible => infeasible(),
    };

    /// <summary>The concrete-beam stack passed; admittable into the solver's proposal stack.</summary>
    public sealed record Feasible : ProposalFeasibility
    {
        /// <summary>Shared <see cref="Feasible" /> instance — carries no per-instance state.</summary>
        public static readonly Feasible Instance = new();
    }

    /// <summary>
    /// The concrete-beam stack did not pass. No per-stack detail is surfaced — under the strict
    /// end-to-end evaluation model a rejected stack is not admitted to the proposal stack and the matrix
    /// records no reason for it.
    /// </summary>
    public sealed record Infeasible : ProposalFeasibility
    {
        /// <summary>Shared <see cref="Infeasible" /> instance — carries no per-instance state.</summary>
        public static readonly Infeasible Instance = new();
    }
}
