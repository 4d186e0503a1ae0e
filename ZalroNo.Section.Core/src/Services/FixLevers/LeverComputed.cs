using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// How a lever increase affected one check row: the change that was applied, the state
/// after the change, and the verdict for the checked row.
/// </summary>
public sealed record LeverTrial(
    LeverChange Change, ApplicationState Changed, TrialVerdict Verdict);

/// <summary>
/// What a trial found for the checked row:
/// <code>
/// Verdict switch
/// {
///     Passes first =&gt; ...,
///     StillFails first =&gt; ...,
///     BreaksARow first =&gt; ...,
///     RowGone =&gt; ...,
///     NoSection =&gt; ...
/// }
/// </code>
/// </summary>
public abstract record TrialVerdict
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the five cases listed
    /// above are the whole set a switch must handle.
    /// </summary>
    private TrialVerdict() { }

    /// <summary>The row passes after the change; carries the check run it came from.</summary>
    public sealed record Passes(DesignCheckResult Row, DesignCheckRun Run) : TrialVerdict;

    /// <summary>The row is still listed and still fails.</summary>
    public sealed record StillFails(DesignCheckResult Row) : TrialVerdict;

    /// <summary>The row is listed, but the change broke another row.</summary>
    public sealed record BreaksARow(DesignCheckResult Row, DesignCheckResult Broken) : TrialVerdict;

    /// <summary>The row is no longer listed after the change.</summary>
    public sealed record RowGone : TrialVerdict
    {
        /// <summary>
        /// This case carries no data, so every instance compares equal; the shared instance avoids
        /// allocating one per trial.
        /// </summary>
        public static RowGone Instance { get; } = new();
    }

    /// <summary>No section — the check table was not built.</summary>
    public sealed record NoSection : TrialVerdict
    {
        /// <summary>
        /// Like RowGone, this case has no payload and uses one shared instance.
        /// </summary>
        public static NoSection Instance { get; } = new();
    }
}
