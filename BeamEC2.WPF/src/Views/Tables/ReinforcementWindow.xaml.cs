/*
 * Window that builds itself from XAML, binds to the reinforcement table view model from Splat's
 * locator and logs a page view under its class name; tracking is skipped when no telemetry service
 * is registered.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.Controls;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Tables;
using MahApps.Metro.Controls;
using Splat;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Interaction logic for ReinforcementWindow.xaml
/// </summary>
public partial class ReinforcementWindow : MetroWindow
{
    public ReinforcementWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();
        DataContext = Locator.Current.GetService<ReinforcementTableViewModel>()!;
        telemetry?.TrackPageView(nameof(ReinforcementWindow));
    }
}
