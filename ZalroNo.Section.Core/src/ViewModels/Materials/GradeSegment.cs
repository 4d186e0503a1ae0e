using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
///     One clickable button inside a grade item row, which can carry its own tooltip and click action.
/// </summary>
/// <param name="Value">Clipboard payload for this revision.</param>
/// <param name="Label">Button text.</param>
/// <param name="IsDoor">
///     True for the door chip, which fires the method-picker flyout instead of writing to the
///     clipboard.
/// </param>
/// <param name="Unlisted">
///     The <see cref="UnlistedGrade" /> this revision carries, or null when it agrees with the selected
///     library. Its explanation is the tooltip; its spoken text is appended to the accessible name.
/// </param>
public sealed record GradeSegment(string Value, string Label, bool IsDoor, UnlistedGrade? Unlisted = null)
{
    /// <summary>
    ///     True when this revision is not in the selected library.
    /// </summary>
    public bool IsUnlisted => Unlisted is not null;

    /// <summary>
    ///     Tooltip text; null where there is nothing to show.
    /// </summary>
    public string? Tooltip => Unlisted?.Explanation;

    /// <summary>
    ///     Automation name; where the revision is unlisted, the label followed by the spoken
    ///     explanation, otherwise the label alone.
    /// </summary>
    public string AccessibleName => Unlisted is null ? Label : $"{Label}, {Unlisted.Spoken}";
}
