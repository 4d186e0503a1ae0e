/*
 * Initializes the control from XAML, then uses Splat's locator to supply its view model as the
 * data context.
 */
using BeamEC2.WPF.Controls;
using BeamEC2.WPF.ViewModels.Material;
using Splat;
using System.Windows;
using System.Windows.Controls;

namespace BeamEC2.WPF.Views.Material;

public partial class MaterialView : UserControl
{
    public MaterialView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<MaterialViewModel>();
    }
}
