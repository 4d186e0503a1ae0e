namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The rows and notes a <see cref="LoadCaseHoverCard"/> carries that are copy rather than a force or a
/// stress.
/// </summary>
public static class LoadCaseHoverCardCopy
{
    /// <summary>The withheld outcome's clause.</summary>
    public const string CannotCarry = "The section cannot carry this load.";

    /// <summary>The working state's note when the stress block was replaced by the parabola-rectangle law.</summary>
    public const string SolvedOnTheParabolaRectangle = "Solved with the parabola-rectangle law.";

    /// <summary>The clause of a working state that did not converge.</summary>
    public const string NotSolved = "The working state at this load did not converge.";

    /// <summary>The clause of a working state that could not be computed.</summary>
    public const string NotComputed = "The working state at this load could not be computed.";

    /// <summary>
    /// The cause of a working state the section has none for - the shared cause clause, not a solve
    /// failure: the card withholds its section rows with it, exactly as a non-convergent solve does.
    /// </summary>
    public const string StressBlockHasNoWorkingState = "The rectangular stress block has no working state. Choose the parabola-rectangle law for the concrete to draw one.";

    /// <summary>The cause of the section without a single-working-state solution.</summary>
    public const string UnbondedTendonHasNoWorkingState = "An unbonded tendon's stress depends on the whole member, so the section alone has no working state.";

    /// <summary>The cause of the section without a single-working-state solution: no bars to read.</summary>
    public const string NoBondedReinforcement = "A section without bars or bonded strands has no working state.";

    /// <summary>The concrete row's sentinel where no concrete is in compression.</summary>
    public const string NoConcreteInCompression = "None (fully cracked)";

    /// <summary>The steel row's sentinel where the section shows none in tension.</summary>
    public const string NoBarInTension = "None in tension";

    /// <summary>The design-check utilisation row label.</summary>
    public const string BendingUtilisation = "Utilisation, $\\eta$";

    /// <summary>The normal-force row label, with its axis symbol notated as a Typst math atom.</summary>
    public static string NormalForce(string symbol) => $"Normal force, {symbol}";

    /// <summary>The bending row label, with its axis symbol notated as a Typst math atom.</summary>
    public static string Bending(string symbol) => $"Bending, {symbol}";
}
