/*
 * Tips banner control whose view model is whatever the Splat service locator returns.
 */
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels;

namespace BeamEC2.WPF.Views;

public partial class TipsBannerView : UserControl
{
    public TipsBannerView()
    {
        InitializeComponent();
        DataContext = Splat.Locator.Current.GetService<TipsBannerViewModel>();
    }
}
