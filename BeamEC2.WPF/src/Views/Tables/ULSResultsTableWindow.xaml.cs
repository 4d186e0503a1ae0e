/*
 * Window that builds itself from XAML, takes the ULS results table view model from Splat's locator
 * as data context, and logs a page view under its class name when telemetry exists.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Tables;
using MahApps.Metro.Controls;
using Splat;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Interaction logic for ULSResultsTableWindow.xaml
/// </summary>
public partial class ULSResultsTableWindow : MetroWindow
{
    public ULSResultsTableWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();

        DataContext = Locator.Current.GetService<ULSResultsTableViewModel>()!;
        telemetry?.TrackPageView(nameof(ULSResultsTableWindow));
        }
}
