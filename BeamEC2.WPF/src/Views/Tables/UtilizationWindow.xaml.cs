/*
 * Window that loads its XAML, binds to the utilization table view model from Splat's locator, and
 * tracks a page view named after the class if a telemetry service is registered.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Tables;
using MahApps.Metro.Controls;
using Splat;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Interaction logic for UtilizationWindow.xaml
/// </summary>
public partial class UtilizationWindow : MetroWindow
{
    public UtilizationWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();
        DataContext = Locator.Current.GetService<UtilizationTableViewModel>()!;
        telemetry?.TrackPageView(nameof(UtilizationWindow));
    }
}
