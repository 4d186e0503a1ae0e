using System.Collections.Generic;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What a picker says above its single or combined branches, decided once and matched at every site.
/// </summary>
public abstract record RailChoiceCaption<TEnum> where TEnum : struct, System.Enum
{
    /// <summary>
    /// The only constructor is private, so only the three nested records can derive, and Match's
    /// switch covers every case. Adding a case means adding a Match parameter and updating every
    /// call site.
    /// </summary>
    private RailChoiceCaption()
    {
    }

    /// <summary>Calls the function that matches this caption's case.</summary>
    public T Match<T>(
        System.Func<SelectedOption, T> selected,
        System.Func<BothBranches, T> both,
        System.Func<SourceFigures, T> figures) => this switch
    {
        SelectedOption option => selected(option),
        BothBranches branches => both(branches),
        SourceFigures sourceFigures => figures(sourceFigures),
    };

    /// <summary>
    /// What the designer has selected says, beside the branch it has lit.
    /// </summary>
    /// <param name="Note">What a value's branch says about the selection; called with the lit value.</param>
    public sealed record SelectedOption(System.Func<TEnum, string> Note) : RailChoiceCaption<TEnum>;

    /// <summary>
    /// The branches refuse to combine, so every appearance prints the same two sentences: what the branches refuse, and the rule they refuse under.
    /// </summary>
    /// <param name="Branches">The branches that cannot combine.</param>
    /// <param name="Source">The cited rule those branches refuse under.</param>
    public sealed record BothBranches(string Branches, string Source) : RailChoiceCaption<TEnum>;

    /// <summary>
    /// What the cited table rule figures say of a value, left beside the ticked branch.
    /// </summary>
    /// <param name="Note">What the values' branch says about the selection; called with the lit value.</param>
    /// <param name="Figures">The table rule's figures.</param>
    public sealed record SourceFigures(
        System.Func<TEnum, string> Note,
        IReadOnlyList<StandardTableFigure> Figures) : RailChoiceCaption<TEnum>;
}
