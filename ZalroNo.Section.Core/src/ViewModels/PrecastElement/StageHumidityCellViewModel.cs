namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;

/// <summary>
/// One cell in the stage's humidity field that edits the stage's percent.
/// </summary>
public sealed partial class StageHumidityCellViewModel: StageGridCellViewModel
{
    internal StageHumidityCellViewModel(
        Stage          stage,
        StageGridViewModel grid)
        : base(stage, grid) => AutomationName = StageGridCopy.HumidityAt(stage);

    /// <summary>
    /// The cell's automation name.
    /// </summary>
    public string AutomationName { get; }

    /// <summary>
    /// The cell's accessible name for dropping back to the project's value.
    /// </summary>
    public string ResetName => "Back to the project's value";

    /// <summary>
    /// What the cell reads: the stage's own humidity in percent, or
    /// <see langword="null"/> where the stage states none; the value it
    /// inherits then shows through <see cref="Inherited"/>.
    /// </summary>
    private double? _percent;

    public double? Percent
    {
        get => _percent;
        set
        {
            // Two nulls compare equal, so an unchanged entry is not forwarded to the grid.
            if (value == _percent)
                return;

            this.RaiseAndSetIfChanged(ref _percent, value);
            Grid.EditHumidity(this, value);
        }
    }

    /// <summary>
    /// Sends null to the grid without touching _percent, which changes only through the setter or
    /// Show.
    /// </summary>
    [ReactiveCommand]
    private void Reset() => Grid.EditHumidity(this, null);

    /// <inheritdoc cref="StageGridCellViewModel.Show" />
    internal void Show(
        StageHumidity member,
        StageHumidity project)
    {
        var own = member.At(Stage);

        // Stored as a fraction and shown in percent. Rounding to 6 places removes float noise,
        // e.g. 0.57 * 100 = 56.99999999999999 becomes 57. The value is not overwritten while
        // IsRefused.
        if (!IsRefused)
            this.RaiseAndSetIfChanged(ref _percent, own is { } held ? System.Math.Round(held * 100, 6) : null, nameof(Percent));

        // The inherited value is looked up only when the stage states none of its own.
        var value = own is null ? member.InheritedAt(Stage, project) : null;

        IsOwn     = own is not null;
        // Empty when the stage's own value shows, and "Not stated" only when nothing is inherited
        // either.
        Inherited = value is { } i ? PrecastElementCopy.HumidityPercent(i.Fraction) : own is null ? "Not stated" : "";
        // "project" only when the project value applies from this very stage; a value from an
        // earlier stage reads "carried".
        Note      = value is { FromProject: true } && value.From == Stage ? "project" : value is not null ? "carried" : own is not null ? "edited" : null;
        IsMissing = own is null && value is null;
    }


    /// <summary>
    /// The inherited value shown where the stage states none; "Not stated" where nothing is inherited either.
    /// </summary>
    [Reactive] private string _inherited = "";

    /// <summary>
    /// Where the value comes from, or <see langword="null"/> where no value holds.
    /// </summary>
    [Reactive] private string? _note;

    /// <summary>
    /// Whether the stage states its own humidity.
    /// </summary>
    [Reactive] private bool _isOwn;

    /// <summary>
    /// Whether no humidity holds for the stage at all.
    /// </summary>
    [Reactive] private bool _isMissing;

    public MissingInput Input { get; } = new MissingInput.Humidity();
}
