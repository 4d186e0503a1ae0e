/*
 * Window that builds its XAML, binds to the SLS results table view model from Splat's locator, and
 * records a page view under its class name when telemetry is registered.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Tables;
using MahApps.Metro.Controls;
using Splat;

namespace BeamEC2.WPF.Views.Tables;

public partial class SLSResultsTableWindow : MetroWindow
{
    public SLSResultsTableWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();

        DataContext = Locator.Current.GetService<SLSResultsTableViewModel>()!;
        telemetry?.TrackPageView(nameof(SLSResultsTableWindow));
    }
}
