using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A saved strand pattern as one row of the shop's list: its id, its name, one plain line of what it is -
/// how many strands (or layers) and which section it was saved from - and the labels of its rename and
/// delete actions.
/// </summary>
public sealed record SavedStrandPatternRow
{
    /// <summary>The saved pattern's id - what apply and forget address.</summary>
    public required Guid Id { get; init; }

    /// <summary>The name the shop gave the pattern when it saved it.</summary>
    public required string Name { get; init; }

    /// <summary>How many strands (or layers), and which section it was saved from.</summary>
    public required string Subtitle { get; init; }

    /// <summary>The row's own Rename entry.</summary>
    public required string RenameLabel { get; init; }

    /// <summary>The row's own Delete entry.</summary>
    public required string DeleteLabel { get; init; }

    /// <summary>The row for a saved pattern, phrased.</summary>
    public static SavedStrandPatternRow For(SavedStrandPattern pattern)
    {
        // A null pattern throws rather than giving a blank row.
        ArgumentNullException.ThrowIfNull(pattern);

        // The subtitle counts strands for a discrete layout and layers for a smeared one, and both
        // name the section it was saved from and when. Rows are told apart by Id: nothing here
        // keeps names unique, and both action labels are built from the name.
        return new SavedStrandPatternRow
        {
            Id = pattern.Id,
            Name = pattern.Name,
            Subtitle = pattern.Layout.Match(
                discrete => SectionPickerCopy.SavedStrandPatternSubtitleStrands(
                    discrete.StrandCount, pattern.SavedFromSection, pattern.SavedOn),
                smeared => SectionPickerCopy.SavedStrandPatternSubtitleLayers(
                    smeared.Layers.Count, pattern.SavedFromSection, pattern.SavedOn)),
            RenameLabel = SectionPickerCopy.RenameSavedStrandPattern(pattern.Name),
            DeleteLabel = SectionPickerCopy.DeleteSavedStrandPattern(pattern.Name),
        };
    }
}
