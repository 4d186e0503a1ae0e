/*
 * Loads the control's markup, then assigns the calculation settings view model resolved through
 * Splat as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels.Results;
using Splat;

namespace BeamEC2.WPF.Views.Results;

public partial class CalculationSettingsView : UserControl
{
    public CalculationSettingsView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<CalculationSettingsViewModel>();
    }
}
