/*
 * Status bar control whose view model is whatever the Splat service locator returns.
 */
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels;

namespace BeamEC2.WPF.Views;

public partial class StatusBarView : UserControl
{
    public StatusBarView()
    {
        InitializeComponent();
        DataContext = Splat.Locator.Current.GetService<StatusBarViewModel>();
    }
}
