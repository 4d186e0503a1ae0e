using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The release menu of one member - strand release option, tensile strength and spalling
/// at release, transfer strength, compressive-stress limit, heat curing and the
/// self-weight factor at release.
/// </summary>
public partial class MemberReleaseMenu : UserControl
{
    public MemberReleaseMenu()
    {
        // This must run first, because ReleaseOptions is created by the markup load.
        InitializeComponent();

        // The release options are mutually exclusive; the shared strip does the chip binding.
        ReleaseOptions.BindOptions<MemberTabViewModel, StrandReleaseOption>(vm => vm.WhenAnyValue(x => x.Releases),
            choice => choice.Label, vm => vm.ChooseReleaseCommand);
    }

    /// <summary>
    /// Opens the header menu that asks for the strength at transfer, anchored to this menu.
    /// </summary>
    private void OnTransferUnderConcreteClick(object sender, RoutedEventArgs e)
    {
        AwaitedInputLink.OpenHeaderMenu(this, new MissingInput.StrengthAtTransfer());
    }
}
