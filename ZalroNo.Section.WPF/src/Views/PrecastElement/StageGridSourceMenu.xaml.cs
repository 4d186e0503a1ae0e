/*
 * Fills the ages-source overlay with two segmented choice lists on a StageGridViewModel, one for
 * the ageing source and one for the cement class.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>The ages-source overlay's body: the ageing source and cement class choices.</summary>
public partial class StageGridSourceMenu : UserControl
{
    public StageGridSourceMenu()
    {
        InitializeComponent();
        // Each list's options come from the view model's watched collection, are labelled by each
        // choice's Label, and are paired with that list's choose command.
        SegmentedChoiceBinding.BindOptions<StageGridViewModel, AgeingSourceOption>(SourceOptions, vm => RefusedEditBinding.WhenAnyValue(vm, x => x.Sources), choice => choice.Label, vm => vm.ChooseSourceCommand);
        SegmentedChoiceBinding.BindOptions<StageGridViewModel, CementClassOption>(CementClassOptions, vm => RefusedEditBinding.WhenAnyValue(vm, x => x.CementClasses), choice => choice.Label, vm => vm.ChooseCementClassCommand);
    }
}
