using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Models;

/// <summary>
/// One detailing check -- its name, the clause it came from, the segments the panel draws it from, whether it passes and its
/// note. What the panel <i>renders</i>, so the row logic lives here, pure, rather than in the view.
/// </summary>
/// <remarks>
/// The detail is <i>segments</i>, not one string, so the panel can draw formulae beside plain text.
/// </remarks>
public record DetailingCheckDisplay(
    string Name,
    string Clause,
    IReadOnlyList<CheckDetailSegment> DetailSegments,
    DetailingCheckVerdict Verdict)
{
    /// <summary>
    /// NotVerified and Information both leave IsPassing false.
    /// </summary>
    public bool IsPassing => Verdict == DetailingCheckVerdict.Passing;

    /// <summary>
    /// Defaults to empty, so the note is never null unless set so.
    /// </summary>
    public string Note { get; init; } = "";

    /// <summary>
    /// How the check got its number, when it has a derivation to show. Null where there is none.
    /// </summary>
    public PopupContent? Derivation { get; init; }

    public bool HasDerivation => Derivation is not null;

    /// <summary>
    /// Whether this is one of the <i>cover</i> checks -- the only checks with a fix to offer.
    /// </summary>
    public bool IsCoverCheck { get; init; }

    /// <summary>
    /// The text of this check's fix action.
    /// </summary>
    public string FixCoverTooltip { get; init; } = "Fix cover";

    /// <summary>
    /// What <b>Fix cover</b> has left to do where walking the bars comes short: why, and whether the walk changes
    /// anything at all. Null where nothing is known to be left.
    /// </summary>
    public FixCoverRemainder? FixCoverLeaves { get; init; }

    /// <summary>
    /// Null whenever FixCoverLeaves is null. A remainder whose ChangesAnything is true still lets
    /// the fix be offered, with this cause as its hint.
    /// </summary>
    public string? FixCoverHint => FixCoverLeaves?.Cause;

    public bool IsUnverified => Verdict == DetailingCheckVerdict.NotVerified;

    /// <summary>
    /// ShowsCoverViolation rules out NotVerified but not Information, so an Information cover row
    /// with no sawn-face flag counts as a violation.
    /// </summary>
    public bool IsInformation => Verdict == DetailingCheckVerdict.Information;

    /// <summary>Whether this row is a cover check that's failing -- not one waiting on a reading, nor one short only at a sawn face.</summary>
    public bool ShowsCoverViolation => IsCoverCheck && !IsPassing && !IsUnverified && !ShortOnlyAtASawnFace;

    /// <summary>Whether there's a fix to act on: the check fails, and nothing says the fix would leave the section as it is.</summary>
    public bool OffersFixCover => ShowsCoverViolation && FixCoverLeaves is not { ChangesAnything: false };

    /// <summary>
    /// Whether this row's short reading was taken only at a sawn face, so there is no cover violation to show or fix.
    /// </summary>
    public bool ShortOnlyAtASawnFace { get; init; }

    /// <summary>
    /// Whether the row offers a toggle between the <b>support</b> and <b>midspan</b> reading of the check.
    /// </summary>
    public bool ShowRegionToggle { get; init; }
}

/// <summary>
/// What's left once the bars have been walked as far as they go: why it comes short, and whether the walk changes the
/// section at all.
/// </summary>
public sealed record FixCoverRemainder(string Cause, bool ChangesAnything);

/// <summary>
/// A detailing check's answer as the grid paints it (<see cref="DetailingCheckVerdict"/>), from whether it passes.
/// </summary>
public static class DetailingCheckVerdicts
{
    /// <summary>
    /// Maps only to Passing or Failing. NotVerified and Information have to be set directly.
    /// </summary>
    public static DetailingCheckVerdict Of(bool passing) =>
        passing ? DetailingCheckVerdict.Passing : DetailingCheckVerdict.Failing;
}
