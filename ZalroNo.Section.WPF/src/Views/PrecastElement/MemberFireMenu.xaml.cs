using System;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.WPF.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// Body of the <b>Fire</b> menu: the <b>fire class</b> picker with its fire-design toggle, and the
/// <b>fire exposure</b> segmented picker bound to <see cref="MemberTabViewModel.FireExposure"/>.
/// </summary>
public partial class MemberFireMenu : UserControl
{
    /// <summary>Disposal handle for the <see cref="MemberTabViewModel.FireExposure"/> → segmented-picker
    /// binding; rebound when the view-model changes.</summary>
    private IDisposable? _exposure;

    public MemberFireMenu()
    {
        InitializeComponent();

        // The toggle's IsChecked is bound TwoWay to the view-model's IsFireOn.
        SegmentedChoiceBinding.BindOptions<MemberTabViewModel, FireOption>(
            FireInput.ClassOptions,
            vm => RefusedEditBinding.WhenAnyValue(vm, x => x.FireClassOptions),
            choice => choice.Label,
            vm => vm.ChooseFireCommand);
        // A path binding resolves against the DataContext, so this one follows view-model changes
        // unaided.
        FireInput.FireDesignToggle.SetBinding(
            System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            new System.Windows.Data.Binding(nameof(MemberTabViewModel.IsFireOn)) { Mode = System.Windows.Data.BindingMode.TwoWay });

        // The view-model can change without this control being rebuilt, so the FireExposure
        // binding follows the DataContext by hand.
        DataContextChanged += (_, e) =>
        {
            // Drop the binding to the previous view-model first, so it no longer drives or
            // receives the exposure picker.
            _exposure?.Dispose();
            if (e.NewValue is MemberTabViewModel tab)
            {
                // Picks write FireExposure directly on the captured view-model rather than through
                // a command.
                _exposure = SegmentedChoiceBinding.Bind<BeamFireExposure>(
                    ExposureInput.ExposureSegment,
                    RefusedEditBinding.WhenAnyValue(tab, x => x.FireExposure),
                    exposure => tab.FireExposure = exposure);
            }
            else
            {
                // Cleared so a later change does not dispose this handle again.
                _exposure = null;
            }
        };
    }
}
