using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// Body of the <b>Exposure</b> menu: the <b>exposure class</b> chooser
/// (<see cref="MemberTabViewModel.ExposureClassOptions"/>) and the <b>allowable crack width</b> field.
/// </summary>
public partial class MemberExposureMenu : UserControl
{
    public MemberExposureMenu()
    {
        // Must run first: it creates ExposureClassComboBox, which is null until then.
        InitializeComponent();

        // Each option is identified by its Class; picks go through ChooseExposureClassCommand.
        ComboBoxChoiceBinding.BindOptions<MemberTabViewModel, ExposureClassOption, ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClass>(
            ExposureClassComboBox,
            vm => RefusedEditBinding.WhenAnyValue(vm, x => x.ExposureClassOptions),
            choice => choice.Class,
            vm => vm.ChooseExposureClassCommand);
    }
}
