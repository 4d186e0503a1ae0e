using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One rail choice's presentation: its setting title, its visible options in order, their captions, and the reading each value names, derived once from the choice itself.
/// </summary>
public sealed class RailChoiceCopy<TEnum> where TEnum : struct, System.Enum
{
    private readonly Dictionary<TEnum, string> _keyByValue;
    private readonly Dictionary<string, TEnum> _byKey;
    private readonly System.Func<TEnum, string> _name;
    private readonly RailChoiceCaption<TEnum> _caption;

    /// <summary>
    /// Every declared value of TEnum must appear in ordered, and each only once. Otherwise
    /// construction throws before any field is set.
    /// </summary>
    public RailChoiceCopy(string settingTitle, IReadOnlyList<TEnum> ordered, System.Func<TEnum, string> name, RailChoiceCaption<TEnum> caption)
    {
        // Except compares as a set, so a repeated value in ordered passes this check. The repeat
        // is caught by ToDictionary below.
        var uncopied = System.Enum.GetValues<TEnum>().Except(ordered).ToList();
        if (uncopied.Count > 0)
        {
            // The message lists the missing values by name, for example "Grade: no picker option
            // offers A, B."
            throw new System.ArgumentException(settingTitle + ": no picker option offers " + string.Join(", ", uncopied) + ".", nameof(ordered));
        }

        SettingTitle = settingTitle;
        Ordered = ordered;
        _name = name;
        _caption = caption;
        // Keys are the enum member names. Renaming a member changes the key the wire and set-field
        // commands carry. A duplicate in ordered throws here.
        _keyByValue = ordered.ToDictionary(value => value, value => value.ToString());
        // Display names are read once here. Options will not reflect a later change in what name
        // returns.
        Options = [
            .. ordered.Select(value => new RailChoiceOption(_keyByValue[value], name(value))),
        ];
        // The reverse map uses the default string comparer, so FromKey matches keys
        // case-sensitively.
        _byKey = ordered.ToDictionary(value => _keyByValue[value]);
    }

    /// <summary>The setting this choice appears under.</summary>
    public string SettingTitle { get; }

    /// <summary>The values the appearances render, in the order they render: not necessarily the declaration order.</summary>
    public IReadOnlyList<TEnum> Ordered { get; }

    /// <summary>The visible options, in order.</summary>
    public IReadOnlyList<RailChoiceOption> Options { get; }

    /// <summary>The display name of one value, without editor prose: "Not specified", not a sentence steering the designer.</summary>
    public string Name(TEnum value) => _name(value);

    /// <summary>The copy key shared by the wire, a set-field command's value, and this copy.</summary>
    public string Key(TEnum value) =>
        _keyByValue.TryGetValue(value, out var key)
            ? key
            : throw new System.ArgumentOutOfRangeException(nameof(value), value, SettingTitle + ": no picker option offers this value.");

    /// <returns>Null for null or an unknown key.</returns>
    public TEnum? FromKey(string key) => key is not null && _byKey.TryGetValue(key, out var value) ? value : null;

    /// <summary>The note the selection's branch carries.</summary>
    public string SelectionNote(TEnum value) => _caption.Match(
        selected: selected => selected.Note(value),
        both: both => both.Branches,
        figures: figures => figures.Note(value));

    /// <summary>The cited rule a both-branch appearance prints once above its pick, or null wheresoever the caption speaks through its branches.</summary>
    public string? SourceNote => _caption.Match<string?>(
        selected: _ => null,
        both: both => both.Source,
        figures: _ => null);

    /// <summary>A cited rule's figures, or none for a caption without figures.</summary>
    public IReadOnlyList<StandardTableFigure> SourceFigures => _caption.Match(
        selected: _ => [],
        both: _ => [],
        figures: figures => figures.Figures);

    /// <summary>The cited reason behind this choice, or null.</summary>
    public RailChoiceRationale? Rationale { get; init; }
}
