/*
 * Drives one camber cell of a stage grid: Show copies a reading, the card's final and range
 * figures and a list of age panes onto reactive properties the view binds to. One age pane is
 * marked shown at a time, and its derivation is computed lazily through Load. Load runs when the
 * cell opens, when Show is called on an open cell, or when ShowAge picks an age. IsOpen can become
 * true only while there are ages to show.
 */
using System.Collections.Immutable;

using ZalroNo.Section.Member;
using ZalroNo.UI.Models;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One camber cell: the reading, and the popup with the final camber, its
/// range and each age's worked derivation.
/// </summary>
public sealed partial class CamberCellViewModel : StageGridCellViewModel
{
    [Reactive]
    private string _text = "";

    [Reactive]
    private string _note;

    [Reactive]
    private string _tooltip;

    [Reactive]
    private string _delta;

    [Reactive]
    private bool _isBeyondReach;

    [Reactive]
    private bool _opens;

    [Reactive]
    private bool _hasAgeChoice;

    [Reactive]
    private ImmutableArray<CamberAgeViewModel> _ages = ImmutableArray<CamberAgeViewModel>.Empty;

    [Reactive]
    private CamberAgeViewModel? _shownAge;

    [Reactive]
    private string? _final;

    [Reactive]
    private string _finalAt = "";

    [Reactive]
    private string? _range;

    [Reactive]
    private PopupContent? _rangeDerivation;

    [Reactive]
    private bool _isRangeOpen;

    [Reactive]
    private ImmutableArray<CamberRestsOn> _restsOn = ImmutableArray<CamberRestsOn>.Empty;

    private bool _isOpen;

    public string OpenName { get; }

    internal CamberCellViewModel(Stage stage, StageGridViewModel grid) : base(stage, grid)
    {
        OpenName = StageGridCopy.CamberDerivationIn(stage);
    }

    /// <summary>
    /// Shows one camber reading. The final and the range come from the card
    /// and belong to the cell, not to any age.
    /// </summary>
    internal void Show(
        Reading reading,
        ImmutableArray<CamberAgeViewModel> ages,
        NamedAge? shownAge = null,
        CamberCard? card = null)
    {
        Final = card?.Final;
        FinalAt = card?.FinalAt ?? "";
        Range = card?.Range;
        RangeDerivation = card?.RangeDerivation;
        RestsOn = card?.RestsOn ?? [];
        // A card with no range derivation closes the range popup, so it cannot stay open over
        // nothing.
        if (RangeDerivation is null)
        {
            IsRangeOpen = false;
        }

        Text = reading.Text;
        Note = reading.Note;
        Tooltip = reading.Hover;
        Delta = reading.Delta;
        IsBeyondReach = reading.IsBeyondReach;

        Ages = ages;
        Opens = !ages.IsEmpty;
        HasAgeChoice = ages.Length > 1;
        // A cell with no ages is closed here; the IsOpen setter also refuses true in that case.
        if (!Opens)
        {
            IsOpen = false;
        }

        // The UI's persisted choice wins while that age is among the ages;
        // otherwise the last one opens.
        var shown = ages.IsEmpty
            ? null
            : ages.LastOrDefault(age => age.Age == shownAge) ?? ages[^1];
        // Only the chosen age is flagged. For ages [A, B, C] with no persisted match, C is the one
        // shown.
        foreach (var age in ages)
        {
            age.IsShown = ReferenceEquals(age, shown);
        }
        ShownAge = shown;
        // Loading waits until the cell is open, so a closed cell runs no derivation. Load returns
        // early once an age already has its total.
        if (IsOpen)
        {
            shown?.Load();
        }
    }

    [ReactiveCommand]
    private void ToggleRange() => IsRangeOpen = !IsRangeOpen && RangeDerivation is not null;

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            // A request to open is combined with Opens, so a cell without ages stays closed. An
            // unchanged value returns before raising a change or loading.
            var isOpen = value && Opens;
            if (isOpen == _isOpen)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _isOpen, isOpen);

            if (isOpen)
            {
                ShownAge?.Load();
            }
        }
    }

    [ReactiveCommand]
    private void ShowAge(CamberAgeViewModel age)
    {
        // An age missing from the current list, such as one from a list that Show has since
        // replaced, is ignored.
        if (!Ages.Contains(age))
        {
            return;
        }

        foreach (var a in Ages)
        {
            a.IsShown = ReferenceEquals(a, age);
        }

        ShownAge = age;
        // This loads the age even while the cell is closed.
        age.Load();
    }
}
