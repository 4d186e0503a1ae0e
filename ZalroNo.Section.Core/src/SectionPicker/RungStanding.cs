using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// Where a section sits on the design-code appraisal ladder. Each rung states what is known
/// about the section, so the uncheckable tail (Eurocode 5 / 9 elements with no destructive
/// test) is represented rather than an empty compliance column.
/// </summary>
public abstract record RungStanding
{
    /// <summary>
    /// The private constructor means only the records nested here can derive from RungStanding. The
    /// set of standings therefore stays fixed, and a switch that covers every nested record covers
    /// every possible standing. IsSettled relies on this: any standing other than NotAppraised or
    /// Running counts as settled, including NotMeasured, FailsWithoutRatio and Awaits.
    /// </summary>
    private RungStanding()
    {
    }

    /// <summary>Nothing appraised yet: options exist, no design code has run.</summary>
    public sealed record NotAppraised : RungStanding;

    /// <summary>An appraisal is in flight; its verdict is not settled yet.</summary>
    public sealed record Running : RungStanding;

    /// <summary>Every check was decidable and met. WorstUtilisation is the lowest headroom, for display.</summary>
    public sealed record Passes(RowUtilization WorstUtilisation, string GoverningCheck) : RungStanding;

    /// <summary>At least one check was decidable and did not pass.</summary>
    public sealed record Fails(RowUtilization WorstFailing, string GoverningCheck) : RungStanding;

    /// <summary>A check did not pass, but no utilisation ratio is reported for it.</summary>
    public sealed record FailsWithoutRatio : RungStanding;

    /// <summary>The action reached the appraisal but no usable load was available.</summary>
    public sealed record NotMeasured : RungStanding;

    /// <summary>
    /// Deliberately not computed, with the reason (uncheckable EC5 / EC9 elements
    /// awaiting a destructive test). A germane standing, not an error and not a failure.
    /// </summary>
    /// <param name="Standing">Short label the badge shows (e.g. "not assessed").</param>
    /// <param name="Reason">The catalogue's own sentence, shown alongside the badge.</param>
    public sealed record Awaits(string Standing, string Reason) : RungStanding;

    /// <summary>True once the standing is no longer provisional.</summary>
    public bool IsSettled =>
        this is not (NotAppraised or Running);
}
