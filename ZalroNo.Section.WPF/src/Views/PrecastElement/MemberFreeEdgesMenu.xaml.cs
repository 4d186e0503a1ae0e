/*
 * Shows the member's free-edge choices in a segmented picker and sends each pick to the
 * view-model's ChooseFreeEdgesCommand.
 */
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// Body of the <b>Free edges</b> menu: the free-edge picker
/// (<see cref="MemberTabViewModel.FreeEdgesOptions"/>).
/// </summary>
public partial class MemberFreeEdgesMenu : UserControl
{
    public MemberFreeEdgesMenu()
    {
        InitializeComponent();

        // This runs after InitializeComponent, which creates the FreeEdgesOptions element the
        // binding targets; each option is shown by its Label.
        SegmentedChoiceBinding.BindOptions<MemberTabViewModel, FreeEdgesOption>(
            FreeEdgesOptions,
            vm => RefusedEditBinding.WhenAnyValue(vm, x => x.FreeEdgesOptions),
            choice => choice.Label,
            vm => vm.ChooseFreeEdgesCommand);
    }
}
