/*
 * Builds the control from its XAML and binds it to the calculation summary view model found in
 * Splat's locator.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels.Results;
using Splat;

namespace BeamEC2.WPF.Views.Results;

public partial class CalculationSummaryView : UserControl
{
    public CalculationSummaryView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<CalculationSummaryViewModel>();
    }
}
