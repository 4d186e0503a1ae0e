/*
 * Loads the control's XAML and sets its data context to the exposure class view model that Splat's
 * locator returns.
 */
using BeamEC2.WPF.ViewModels.Material;
using System.Windows;
using System.Windows.Controls;

using Splat;

namespace BeamEC2.WPF.Views.Material;

public partial class ExposureClassView : UserControl
{
    public ExposureClassView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<ExposureClassViewModel>();
    }
}
