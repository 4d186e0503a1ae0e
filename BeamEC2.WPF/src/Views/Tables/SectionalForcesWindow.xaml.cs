/*
 * Window that loads its XAML, binds to the sectional forces table view model resolved through
 * Splat, and reports a page view named after the class. The telemetry service is looked up before
 * the UI is built and may be absent, in which case the null-conditional call skips tracking.
 */
using ZalroNo.Telemetry;
using BeamEC2.Core.Extensions;
using BeamEC2.WPF.Controls;
using BeamEC2.WPF.ViewModels;
using BeamEC2.WPF.ViewModels.Tables;
using FluentValidation.Validators;
using MahApps.Metro.Controls;
using MathNet.Numerics.LinearAlgebra;
using Microsoft.Win32;
using Splat;
using System.Windows;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Interaction logic for SectionalForcesWindow.xaml
/// </summary>
public partial class SectionalForcesWindow : MetroWindow
{

    public SectionalForcesWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();
        DataContext = Locator.Current.GetService<SectionalForcesTableViewModel>()!;
        telemetry?.TrackPageView(nameof(SectionalForcesWindow));
        }
}
