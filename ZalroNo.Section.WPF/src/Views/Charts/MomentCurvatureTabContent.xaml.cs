/*
 * Shows a moment-curvature chart tab and wires it to its view model once the view is activated.
 * Series, axes, annotation toggles, loading cues, empty-state text and the pinned-point panel all
 * follow view-model properties. On mouse movement the pixel position is converted to data
 * coordinates, the result point with the nearest kappa is found, and the hover tooltip is filled
 * from it. A left click asks the view model to toggle a pin at the clicked kappa, and the view
 * model's PinnedState then refills the pin panel. Every subscription is added to the activation
 * disposable, so all of them end together when the view deactivates.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Desktop.Markup;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace ZalroNo.Section.WPF.Views.Charts;

public partial class MomentCurvatureTabContent : ReactiveUserControl<MomentCurvatureViewModel>
{
    public MomentCurvatureTabContent()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Falls back to the DataContext when only that was set, so the bindings below have a
            // view model. This has to run first, because each helper reads ViewModel when it is
            // called.
            if (ViewModel == null && DataContext is MomentCurvatureViewModel dataContextViewModel)
                ViewModel = dataContextViewModel;

            BindAnnotationToggles(d);
            LiveChartsThemeRedraw.Bind(MkChart).DisposeWith(d);
            BindLoadingAndEmpty(d);
            BindPinPanel(d);
            SetupChartMouse(d);
            SetupToolbarButtons(d);
        });
    }

    private void BindAnnotationToggles(CompositeDisposable d)
    {
        // Each of the four toggle buttons is tied to one show flag on the view model.
        RefusedEditBinding.Bind(this, ViewModel, vm => vm.ShowCracking, v => v.ToggleCrackingButton.IsChecked!).DisposeWith(d);
        RefusedEditBinding.Bind(this, ViewModel, vm => vm.ShowYield, v => v.ToggleYieldButton.IsChecked!).DisposeWith(d);
        RefusedEditBinding.Bind(this, ViewModel, vm => vm.ShowUltimate, v => v.ToggleUltimateButton.IsChecked!).DisposeWith(d);
        RefusedEditBinding.Bind(this, ViewModel, vm => vm.ShowStiffnessRefLines, v => v.ToggleEIRefsButton.IsChecked!).DisposeWith(d);

        // Series and axes go one way, from the view model into the chart.
        this.OneWayBind(ViewModel, vm => vm.ChartSeries, v => v.MkChart.Series).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.XAxes, v => v.MkChart.XAxes).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.YAxes, v => v.MkChart.YAxes).DisposeWith(d);
    }

    private void BindLoadingAndEmpty(CompositeDisposable d)
    {
        // The in-flight flag drives the busy cue across the chart, the recompute bar and the
        // loading overlay together.
        InFlightDimHelper.BindInFlightCue(this.WhenAnyValue(x => x.ViewModel!.IsInFlight), MkChart, MkRecomputeBar,
            LoadingOverlay, 0.45).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.LoadingOverlay.Caption).DisposeWith(d);

        this.WhenAnyValue(x => x.ViewModel!.HasCurve)
            .Subscribe(has =>
            {
                // The empty state is visible exactly when there is no curve, and the chart axes
                // are shown only when there is one.
                MkEmptyState.Visibility = (!has).ToVisibility();
                ChartAxes.ShowOnlyWithACurve(MkChart, has);
            })
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.EmptyState.Heading, v => v.MkEmptyState.Heading).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.EmptyState.Subtitle, v => v.MkEmptyState.Subtitle).DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.AnalysisNote, v => v.AnalysisNote.Text).DisposeWith(d);
    }

    private void BindPinPanel(CompositeDisposable d)
    {
        // The pin panel is visible only while a kappa is selected.
        this.WhenAnyValue(x => x.ViewModel!.SelectedKappa)
            .Subscribe(k => PinPanel.Visibility = k.HasValue.ToVisibility())
            .DisposeWith(d);

        UnpinButton.Events().Click.Subscribe(_ =>
        {
            // Clearing the selection hides the panel through the SelectedKappa subscription above.
            if (ViewModel is MomentCurvatureViewModel viewModel) viewModel.SelectedKappa = null;
        }).DisposeWith(d);

        // When PinnedState becomes null, UpdatePinPanel leaves the old text in place, and the
        // hidden panel keeps it out of view.
        this.WhenAnyValue(x => x.ViewModel!.PinnedState)
            .Subscribe(UpdatePinPanel)
            .DisposeWith(d);
    }

    private void SetupToolbarButtons(CompositeDisposable d)
    {
        CopyButton.Events().Click
            .Subscribe(_ =>
            {
                // The toast appears only when the copy reports success.
                if (MkChart.CopyToClipboard())
                    AnchoredToastHelper.Show("Copied M-κ Chart to clipboard", CopyButton);
            })
            .DisposeWith(d);

        ZoomExtentsButton.Events().Click
            .Subscribe(_ => ViewModel?.ResetZoom())
            .DisposeWith(d);
    }

    private void SetupChartMouse(CompositeDisposable d)
    {
        MkChart.Events().MouseMove.Subscribe(OnChartMouseMove).DisposeWith(d);
        MkChart.Events().MouseLeave
            .Subscribe(_ =>
            {
                // Leaving the chart clears the view model's hovered point and hides the tooltip.
                ViewModel?.SetHovered(null);
                HoverTooltip.Visibility = Visibility.Collapsed;
            })
            .DisposeWith(d);
        MkChart.Events().MouseLeftButtonDown.Subscribe(OnChartLeftClick).DisposeWith(d);
    }

    private void OnChartMouseMove(MouseEventArgs e)
    {
        var pt = e.GetPosition(MkChart);
        // The tooltip is hidden when there are no results or no points, or when the pointer
        // position cannot be mapped to data coordinates.
        if (ViewModel?.Results == null || ViewModel.Results.Points.IsEmpty
                                       || ChartScale.PixelsToData(MkChart, new LvcPointD(pt.X, pt.Y)) is not { } lvcData)
        {
            HoverTooltip.Visibility = Visibility.Collapsed;
            return;
        }

        // Only the horizontal data value (kappa) picks the point; the vertical position of the
        // pointer is ignored.
        var nearest = FindNearestPoint(ViewModel.Results, lvcData.X);

        if (nearest == null)
        {
            HoverTooltip.Visibility = Visibility.Collapsed;
            ViewModel.SetHovered(null);
            return;
        }
        ViewModel.SetHovered(nearest);

        // The title adds the regime text only when one is returned for this branch and phase.
        var hoverRegime = MomentCurvatureCopy.WhereTheStateIsRead(ViewModel.Results.CrackedBranch, nearest.Phase);
        HoverTooltip.Title = hoverRegime != null
            ? $"{nearest.Phase}, {hoverRegime}"
            : nearest.Phase.ToString();

        var readout = MomentCurvatureReadout.Of(ViewModel.Results, nearest);
        HoverKappaValue.Text = readout.Kappa;
        HoverMValue.Text = readout.Moment;
        HoverEpsTopValue.Text = readout.CompressedFibreStrain;
        HoverEpsBotValue.Text = readout.TensionFibreStrain;

        // The fibre strain labels depend on which face is in compression, and that comes from the
        // result's Theta.
        var (hoverCompressed, hoverTension) = MomentCurvatureReadout.Faces(ViewModel.Results.Theta);
        InlineMath.SetText(HoverEpsTopLabel, MomentCurvatureReadout.FibreStrainLabel(hoverCompressed));
        InlineMath.SetText(HoverEpsBotLabel, MomentCurvatureReadout.FibreStrainLabel(hoverTension));

        // The tooltip flips to the left side when it would overflow. With a width of 600 and the
        // pointer at x=450, the sum is 450+15+180=645, which is over 600, so the offset becomes
        // -195 and the tooltip starts at 255. At x=300 the sum is 495, so the tooltip starts at
        // 315.
        double offsetX = 15, tooltipW = 180;
        if (pt.X + offsetX + tooltipW > MkChart.ActualWidth) offsetX = -tooltipW - 15;
        HoverTooltip.Transform.X = pt.X + offsetX;
        HoverTooltip.Transform.Y = pt.Y + 15;

        HoverTooltip.Visibility = Visibility.Visible;
    }

    private void OnChartLeftClick(MouseButtonEventArgs e)
    {
        var pt = e.GetPosition(MkChart);
        // Only kappa is passed on, and the view model decides whether this click pins or unpins.
        if (ViewModel == null || ChartScale.PixelsToData(MkChart, new LvcPointD(pt.X, pt.Y)) is not { } lvcData) return;

        ViewModel.TogglePinAtKappa(lvcData.X);
    }

    /// <summary>
    /// Scans linearly for the smallest absolute kappa difference. On a tie the earlier point wins,
    /// because equal deltas are skipped. For points at kappa 0, 2 and 4 and an input of 1, the
    /// deltas are 1, 1 and 3, so the point at 0 is returned.
    /// </summary>
    private static MomentCurvaturePoint? FindNearestPoint(
        MomentCurvatureResults results,
        double kappa)
    {
        if (results.Points.Length == 0) return null;

        MomentCurvaturePoint? best = null;
        var bestDelta = double.MaxValue;
        for (var i = 0; i < results.Points.Length; i++)
        {
            var candidate = results.Points[i];
            var delta = Math.Abs(candidate.Kappa - kappa);
            if (delta >= bestDelta) continue;
            bestDelta = delta;
            best = candidate;
        }

        return best;
    }

    private void UpdatePinPanel(MomentCurvaturePoint? point)
    {
        // Returns early without a pinned point or results, leaving the previous panel text
        // unchanged.
        if (point is not { } pinned || ViewModel?.Results is not { } results) return;
        // The switch has no default arm, so a phase value not listed here throws a
        // SwitchExpressionException.
        var phaseText = pinned.Phase switch
        {
            MomentCurvaturePhase.Uncracked => "UNCRACKED",
            MomentCurvaturePhase.CrackedElastic => "CRACKED ELASTIC",
            MomentCurvaturePhase.PostYield => "POST-YIELD",
            MomentCurvaturePhase.NearUltimate => "NEAR ULTIMATE"
        };
        // The regime is upper-cased to match the capitalised phase text on the badge.
        PhaseBadge.Text = MomentCurvatureCopy.WhereTheStateIsRead(results.CrackedBranch,
                pinned.Phase) is { } regime
            ? $"{phaseText}, {regime.ToUpperInvariant()}"
            : phaseText;

        var readout = MomentCurvatureReadout.Of(results, pinned);
        PinKappaValue.Text = readout.Kappa;
        PinMValue.Text = readout.Moment;
        PinEITanValue.Text = readout.TangentRigidity;
        PinDepthNAValue.Text = readout.NeutralAxisDepth;
        PinEpsTopValue.Text = readout.CompressedFibreStrain;
        PinEpsBotValue.Text = readout.TensionFibreStrain;
        PinSigmaTopValue.Text = readout.ConcreteStress;
        PinSigmaSteelValue.Text = readout.SteelStress;

        // The faces are resolved again from Theta, so the strain and concrete stress labels name
        // the face that is actually in compression.
        var (compressed, tension) = MomentCurvatureReadout.Faces(results.Theta);
        InlineMath.SetText(PinEpsTopLabel, MomentCurvatureReadout.FibreStrainLabel(compressed));
        InlineMath.SetText(PinEpsBotLabel, MomentCurvatureReadout.FibreStrainLabel(tension));
        InlineMath.SetText(PinSigmaTopLabel, MomentCurvatureReadout.FibreConcreteStressLabel(compressed));
    }
}
