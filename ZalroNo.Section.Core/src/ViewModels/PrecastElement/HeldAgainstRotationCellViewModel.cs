namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

/// <summary>
/// Cell that states whether the member is held against rotation in the given stage.
/// </summary>
public sealed partial class HeldAgainstRotationCellViewModel: StageGridCellViewModel
{
    internal HeldAgainstRotationCellViewModel(
        Stage          stage,
        StageGridViewModel grid)
        : base(stage, grid) => AutomationName = StageGridCopy.HeldAgainstRotationIn(stage);

    /// <summary>
    /// The cell's automation name.
    /// </summary>
    public string AutomationName { get; }

    private bool _isHeld;

    /// <summary>
    /// Whether the member is held against rotation in this stage.
    /// </summary>
    public bool IsHeld
    {
        get => _isHeld;
        set
        {
            // Only a real change is forwarded to the grid as an edit.
            if (_isHeld == value) return;
            this.RaiseAndSetIfChanged(ref _isHeld, value);
            Grid.EditHeldAgainstRotation(this, value);
        }
    }

    /// <summary>
    /// Projects whether the stage applies and whether the member is held.
    /// </summary>
    internal void Show(bool applies, bool held)
    {
        Applies = applies;
        // Writes the field directly, not through IsHeld, so projecting the model's value is never
        // echoed back to the grid as an edit.
        this.RaiseAndSetIfChanged(ref _isHeld, held, nameof(IsHeld));

        // When the setting does not apply, the hover text explains why, naming the missing slabs
        // on both ledges.
        Tooltip = applies ? StageGridCopy.HeldAgainstRotationHover(Stage)
                          : StageGridCopy.NoSlabsOnBothLedges(Stage);
    }

    /// <summary>
    /// Whether the setting applies in this stage.
    /// </summary>
    [Reactive] private bool _applies;

    /// <summary>
    /// The hover text.
    /// </summary>
    [Reactive] private string _tooltip;
}
