namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>
/// The declared outcome of a neutral-axis root search.
/// </summary>
public enum NeutralAxisOutcome
{
    /// <summary>A root was found; the value is a genuine equilibrium solution.</summary>
    Converged,
    /// <summary>The bracket endpoints do not straddle a sign change — a root is not guaranteed.</summary>
    NoRootInBracket,
    /// <summary>The root search failed for any other reason.</summary>
    SolverFailed,
}
