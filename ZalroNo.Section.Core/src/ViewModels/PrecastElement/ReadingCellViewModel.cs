/*
 * Holds one stage's formatted reading as bindable properties for the grid. Show copies a Reading's
 * text, pair, tag, note, hover text and delta into the reactive fields, and sets IsNotApplicable
 * when the reading does not apply. NotApplicable builds a fresh cell and fills it through that
 * same Show.
 */
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One cell showing a formatted <see cref="Reading"/>.</summary>
public sealed partial class ReadingCellViewModel : StageGridCellViewModel
{
    [Reactive]
    private string _text = "";
    [Reactive]
    private bool _isNotApplicable;
    [Reactive]
    private string _note;
    [Reactive]
    private string _tooltip;
    [Reactive]
    private string _delta;
    [Reactive]
    private string? _tag;
    [Reactive]
    private ReadingPair _pair;

    internal ReadingCellViewModel(Member.Stage stage, StageGridViewModel grid) : base(stage, grid) { }

    /// <summary>
    /// A cell that reads <see cref="Reading.NotApplicable"/>, naming <paramref name="why"/> (or
    /// <see cref="StageGridCopy.BearingOnFinalOnly"/>) as the reason.
    /// </summary>
    internal static ReadingCellViewModel NotApplicable(Member.Stage stage, StageGridViewModel grid,
                                                       string? why = null)
    {
        var cell = new ReadingCellViewModel(stage, grid);
        cell.Show(Reading.NotApplicable(why ?? StageGridCopy.BearingOnFinalOnly));
        return cell;
    }

    internal void Show(Reading reading)
    {
        Text = reading.Text;
        Pair = reading.Pair;
        Tag = reading.Tag;
        IsNotApplicable = !reading.Applies;
        Note = reading.Note;
        Tooltip = reading.Hover;
        // A delta equal to the text is cleared to null, so the same string never shows twice: Text
        // "12.0" with Delta "12.0" leaves Delta null.
        Delta = reading.Delta == reading.Text ? null : reading.Delta;
    }
}
