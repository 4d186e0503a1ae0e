/*
 * Builds the control from its XAML, then binds it to a view model resolved from Splat's service
 * locator.
 */
using BeamEC2.WPF.ViewModels.Material;
using System.Windows;
using System.Windows.Controls;

using Splat;

namespace BeamEC2.WPF.Views.Material;

public partial class CreepShrinkageView : UserControl
{
    public CreepShrinkageView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<CreepShrinkageViewModel>();
    }
}
