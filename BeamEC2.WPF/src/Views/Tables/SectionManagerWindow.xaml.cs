/*
 * Window that resolves an optional telemetry service, builds its XAML, binds to the section
 * manager view model from Splat's locator, then logs a page view named after the class; tracking
 * is skipped without a telemetry service.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels;
using MahApps.Metro.Controls;
using MathNet.Numerics.LinearAlgebra;
using Splat;
using System.Windows;
using ReactiveUI;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Interaction logic for SectionManagerWindow.xaml
/// </summary>
public partial class SectionManagerWindow : MetroWindow
{
    public SectionManagerWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();
        DataContext = Locator.Current.GetService<SectionManagerViewModel>()!;
        telemetry?.TrackPageView(nameof(SectionManagerWindow));
    }
}
