/*
 * Backs a stage-grid cell where the user switches the transport check on or off and enters its
 * dynamic factor. The setters forward user edits to the grid through EditTransportChecked and
 * EditDynamicFactor. Show pushes the model's PrecastTransport into the same backing fields without
 * calling the grid. Every change re-raises IsNotChecked and ChipValue, which derive from those two
 * fields.
 */
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;
using ReactiveUI;

/// <summary>
/// Cell that sets whether, and with which dynamic factor, the member is checked in transport.
/// </summary>
public sealed class TransportCheckCellViewModel: StageGridCellViewModel
{
    internal TransportCheckCellViewModel(
        Stage          stage,
        StageGridViewModel grid)
        : base(stage, grid) { }

    public string AutomationName => "Check the member in transport";

    public string DynamicFactorName => "Dynamic factor in transport";

    private bool _isChecked;

    /// <summary>
    /// Whether the member is checked in transport.
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // Returning on an unchanged value means a binding that writes back the same state
            // sends no edit to the grid.
            if (_isChecked == value) return;
            this.RaiseAndSetIfChanged(ref _isChecked, value);
            RaiseChipChanged();
            Grid.EditTransportChecked(this, value);
        }
    }

    public bool IsNotChecked => !_isChecked;

    /// <summary>
    /// For example, checked with a factor of 1.3 yields TransportChip(1.3), while unchecked, or
    /// checked with no factor yet, reads "none".
    /// </summary>
    public string ChipValue => _isChecked && _dynamicFactor is { } factor
                             ? StageGridCopy.TransportChip(factor)
                             : "none";

    private void RaiseChipChanged()
    {
        this.RaisePropertyChanged(nameof(IsNotChecked));
        this.RaisePropertyChanged(nameof(ChipValue));
    }

    private double? _dynamicFactor;

    /// <summary>
    /// The dynamic factor, or <see langword="null"/> until set; unused while unchecked.
    /// </summary>
    public double? DynamicFactor
    {
        get => _dynamicFactor;
        set
        {
            if (value == _dynamicFactor)
                return;

            this.RaiseAndSetIfChanged(ref _dynamicFactor, value);
            RaiseChipChanged();
            Grid.EditDynamicFactor(this, value);
        }
    }

    /// <inheritdoc cref="StageGridCellViewModel.Show" />
    internal void Show(PrecastTransport transport)
    {
        // Show writes the fields directly rather than through the setters, so projecting model
        // state never reaches the grid as a user edit.
        this.RaiseAndSetIfChanged(ref _isChecked, transport is PrecastTransport.Checked, nameof(IsChecked));
        RaiseChipChanged();

        // When IsRefused is true, the checked state is refreshed but the dynamic factor is left as
        // it stands.
        if (IsRefused) return;

        // A PrecastTransport that is neither Checked nor None throws here instead of being shown.
        this.RaiseAndSetIfChanged(ref _dynamicFactor, transport switch
        {
            PrecastTransport.Checked checked_ => checked_.DynamicFactor,
            PrecastTransport.None                 => null,
            _                                     => throw new System.Runtime.CompilerServices.SwitchExpressionException(transport)
        }, nameof(DynamicFactor));

        RaiseChipChanged();
    }
}
