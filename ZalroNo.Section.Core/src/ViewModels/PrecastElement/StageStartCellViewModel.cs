using ZalroNo.Section.Member;

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The age at which a <see cref="Stage"/> begins, in days, as the technician types it.
/// </summary>
public sealed class StageStartCellViewModel : StageGridCellViewModel
{
    private double? _value;

    public const int MaxDecimals = 2;

    internal StageStartCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
        AutomationName = StageGridCopy.StartAt(stage);
    }

    public string AutomationName { get; }

    public double? Value
    {
        get => _value;
        // An unchanged value returns before EditStart, so only a real change reaches the grid; the
        // grid's own refresh goes through Show instead.
        set { if (value == _value) { return; } this.RaiseAndSetIfChanged(ref _value, value); Grid.EditStart(this, value); }
    }

    /// <summary>
    /// Show writes the backing field directly so a value coming from the grid is not sent back to
    /// it as an edit. While IsRefused holds, the cell keeps what it shows.
    /// </summary>
    internal void Show(double startAge_days) { if (!IsRefused) { this.RaiseAndSetIfChanged(ref _value, startAge_days, nameof(Value)); } }
}
