/*
 * Hosts the analysis chart tabs: three 2D interaction charts (Mx-N, My-N, Mx-My), a 3D tab and a
 * moment-curvature tab. All of them are driven by an AnalysisChartsViewModel through ReactiveUI
 * bindings. On each activation the view binds DataContext and then wires the per-chart series,
 * axes, tab headers, in-flight cues and empty states. It then builds one hover handler per 2D
 * chart and hooks up the toolbar buttons. Every subscription goes into the activation's
 * CompositeDisposable, so deactivation tears all of it down and the next activation rebuilds it.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ZalroNo.Desktop.Markup;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.WPF;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using ZalroNo.UI.Controls;
using ZalroNo.Section.Core.ViewModels.LoadCases;

namespace ZalroNo.Section.WPF.Views.Charts;

public partial class AnalysisChartsView : ReactiveUserControl<AnalysisChartsViewModel>
{
    /// <summary>
    /// Tolerance added to the layout slot width in HeaderFitsItsSlot, so rounding does not hide the
    /// caption. For example, an ActualWidth of 120.3 in a 120 slot gives 120.3 &lt;= 120.5, which
    /// counts as a fit.
    /// </summary>
    private const double SubPixel = 0.5;

    /// <summary>
    /// Object-typed dependency property with a null default, so XAML can set or bind trailing strip
    /// content on this view.
    /// </summary>
    public static readonly DependencyProperty StripTrailingContentProperty =
        DependencyProperty.Register(
            nameof(StripTrailingContent),
            typeof(object),
            typeof(AnalysisChartsView),
            new PropertyMetadata(null));

    public object? StripTrailingContent
    {
        get => GetValue(StripTrailingContentProperty);
        set => SetValue(StripTrailingContentProperty, value);
    }

    /// <summary>
    /// Reassigned on every activation and null until the first one, so reading these before
    /// activation yields null despite the null-forgiving initializer.
    /// </summary>
    internal InteractionChartHover MxNHover { get; private set; } = null!;
    internal InteractionChartHover MyNHover { get; private set; } = null!;
    internal InteractionChartHover MxMyHover { get; private set; } = null!;

    public AnalysisChartsView()
    {
        InitializeComponent();

        // DataContext is bound before the other bindings so XAML bindings inside the charts see
        // the current view model.
        this.WhenActivated(d =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);
            BindChartControls(d);
            LiveChartsThemeRedraw.Bind(MxNChart, MyNChart, MxMyChart).DisposeWith(d);

            // The view model is passed as a lambda so the hover reads whichever view model is
            // current at hover time rather than one captured now. The activation disposable d lets
            // the hover clean up with the view.
            MxNHover = new InteractionChartHover(
                MxNChart, MxNTooltip, MxNTooltipNote, MxNEnvelopeCard,
                slot => MxNThumbnail.Show(slot),
                () => ViewModel,
                () => SingleChartType.MxN, d);

            MyNHover = new InteractionChartHover(
                MyNChart, MyNTooltip, MyNTooltipNote, MyNEnvelopeCard,
                slot => MyNThumbnail.Show(slot),
                () => ViewModel,
                () => SingleChartType.MyN, d);

            MxMyHover = new InteractionChartHover(
                MxMyChart, MxMyTooltip, MxMyTooltipNote, MxMyEnvelopeCard,
                slot => MxMyThumbnail.Show(slot),
                () => ViewModel,
                () => SingleChartType.MxMy, d);

            SetupButtonHandlers(d);
        });
    }

    private void BindChartControls(CompositeDisposable d)
    {
        // analysis charts own the domain cluster picker while this tab is active
        WireLoadGroupingPicker(d);

        // A single declutter instance is attached across all three 2D charts and is disposed with
        // the activation.
        ChartLabelDeclutter.Attach(MxNChart, MyNChart, MxMyChart).DisposeWith(d);

        // tab strip <-> VM
        this.Bind(ViewModel,
            vm => vm.SelectedTabIndex,
            v => v.ChartTabControl.SelectedIndex).DisposeWith(d);

        // The header name and slice caption of each 2D tab go through BindTabHeader, which also
        // hides the caption when the tab is too narrow.
        BindTabHeader(MxNTabItem, MxNTabHeaderPanel, MxNSliceInfoHost, MxNSliceInfoText,
            this.WhenAnyValue(x => x.ViewModel.MhNTabHeader),
            this.WhenAnyValue(x => x.ViewModel.MxNSliceInfo)).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxNSeries,
            v => v.MxNChart.Series).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxNXAxes,
            v => v.MxNChart.XAxes).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxNYAxes,
            v => v.MxNChart.YAxes).DisposeWith(d);

        // The same IsInFlight stream and the same 0.45 argument drive the cue on all three charts,
        // so they dim and show progress together.
        InFlightDimHelper.BindInFlightCue(
            this.WhenAnyValue(x => x.ViewModel.IsInFlight), MxNChart,
            MxNRecomputeBar, MxNLoadingOverlay, 0.45).DisposeWith(d);

        // route VM status text into overlay Caption
        this.OneWayBind(ViewModel,
            vm => vm.StatusMessage,
            v => v.MxNLoadingOverlay.Caption).DisposeWith(d);

        BindTabHeader(MyNTabItem, MyNTabHeaderPanel, MyNSliceInfoHost, MyNSliceInfoText,
            this.WhenAnyValue(x => x.ViewModel.MvNTabHeader),
            this.WhenAnyValue(x => x.ViewModel.MyNSliceInfo)).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MyNSeries,
            v => v.MyNChart.Series).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MyNXAxes,
            v => v.MyNChart.XAxes).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MyNYAxes,
            v => v.MyNChart.YAxes).DisposeWith(d);

        InFlightDimHelper.BindInFlightCue(
            this.WhenAnyValue(x => x.ViewModel.IsInFlight), MyNChart,
            MyNRecomputeBar, MyNLoadingOverlay, 0.45).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.StatusMessage,
            v => v.MyNLoadingOverlay.Caption).DisposeWith(d);

        BindTabHeader(MxMyTabItem, MxMyTabHeaderPanel, MxMySliceInfoHost, MxMySliceInfoText,
            this.WhenAnyValue(x => x.ViewModel.MhMvTabHeader),
            this.WhenAnyValue(x => x.ViewModel.MxMySliceInfo)).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxMySeries,
            v => v.MxMyChart.Series).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxMyXAxes,
            v => v.MxMyChart.XAxes).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxMyYAxes,
            v => v.MxMyChart.YAxes).DisposeWith(d);

        InFlightDimHelper.BindInFlightCue(
            this.WhenAnyValue(x => x.ViewModel.IsInFlight), MxMyChart,
            MxMyRecomputeBar, MxMyLoadingOverlay, 0.45).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.StatusMessage,
            v => v.MxMyLoadingOverlay.Caption).DisposeWith(d);

        // The combined 3D header is written through InlineMath; the null-forgiving operator passes
        // a possibly null header straight through.
        this.WhenAnyValue(x => x.ViewModel.MhMvNTabHeader)
            .Subscribe(header => InlineMath.SetText(MhMvNTabHeaderText, header!))
            .DisposeWith(d);

        this.WhenAnyValue(x => x.ViewModel.HasCapacityReinforcement, x => x.ViewModel.IsSlab,
                x => x.ViewModel.EmptyState, x => x.ViewModel.MxMyEmptyState,
                x => x.ViewModel.InteractionDiagramSet)
            .Subscribe(t =>
            {
                // Tab visibility depends on these values. A slab shows only Mx-N, whatever the
                // diagram set. For a non-slab, MyOnly shows only My-N and MxOnly shows only Mx-N.
                // Biaxial shows all three, and any other set shows Mx-N and My-N. The 3D and
                // moment-curvature tabs need capacity reinforcement and a non-slab section.
                var (hasCapacity, isSlab, emptyState, authEmpty, diagramSet) = t;
                ThreeDTabItem.Visibility = (hasCapacity && !isSlab).ToVisibility();
                MomentCurvatureTabItem.Visibility = (hasCapacity && !isSlab).ToVisibility();
                bool showMxN = isSlab || diagramSet != InteractionDiagramSet.MyOnly;
                bool showMyN = !isSlab && diagramSet != InteractionDiagramSet.MxOnly;
                bool showMxMy = !isSlab && diagramSet == InteractionDiagramSet.Biaxial;
                MxNTabItem.Visibility = showMxN.ToVisibility();
                MyNTabItem.Visibility = showMyN.ToVisibility();
                MxMyTabItem.Visibility = showMxMy.ToVisibility();
                // Mx-N and My-N share EmptyState, while Mx-My uses its own MxMyEmptyState, so
                // Mx-My can be empty while the other two plot.
                ApplyEmptyState(MxNEmptyState, MxNChart, emptyState);
                ApplyEmptyState(MyNEmptyState, MyNChart, emptyState);
                ApplyEmptyState(MxMyEmptyState, MxMyChart, authEmpty);
            }).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MxMyN3DChart,
            v => v.ThreeDView.DataContext).DisposeWith(d);

        this.OneWayBind(ViewModel,
            vm => vm.MomentCurvatureChart,
            v => v.MomentCurvatureView.DataContext).DisposeWith(d);
    }

    private void WireLoadGroupingPicker(CompositeDisposable d)
    {
        this.OneWayBind(ViewModel,
            vm => vm.Picker,
            v => v.Picker.ViewModel).DisposeWith(d);

        // The picker stream is true only while ShowPicker is set and IsInspecting is not. For
        // example, show=true with inspecting=true gives false.
        StripClusterBinder.Bind(Picker, StripTrailing, ChartTabControl,
            this.WhenAnyValue(x => x.ViewModel.Picker.ShowPicker,
                              x => x.ViewModel.Picker.IsInspecting,
                              (bool show, bool inspecting) => show && !inspecting), d);
    }

    // slice caption rides inline beside the name; the name wins width, so the caption hides when it cannot show beside it
    private static IDisposable BindTabHeader(TabItem tab, TextBlock header, InlineUIContainer captionHost,
        TextBlock caption, IObservable<string> name, IObservable<string> sliceInfo)
    {
        // All three subscriptions are returned in one CompositeDisposable so the caller disposes
        // them as a unit.
        return new CompositeDisposable(
            name.Subscribe(text =>
            {
                // After the name is written, captionHost is appended as an inline so the slice
                // caption follows the name inside the same TextBlock. This runs on every name
                // change.
                InlineMath.SetText(header, text);
                header.Inlines.Add(captionHost);
            }),
            sliceInfo.Subscribe(text => InlineMath.SetText(caption, SliceCaption(text))),
            tab.Events().SizeChanged.Select(_ => Unit.Default).Merge(
                    header.Events().SizeChanged.Select(_ => Unit.Default))
                .Subscribe(_ => caption.Visibility = HeaderFitsItsSlot(header)
                    ? Visibility.Visible : Visibility.Hidden));
    }

    // the caption shows only while the header fits its layout slot
    private static bool HeaderFitsItsSlot(TextBlock header) =>
        header.ActualWidth <= LayoutInformation.GetLayoutSlot(header).Width + SubPixel;

    /// <summary>
    /// Null or empty input gives an empty string so no stray gap appears; otherwise two spaces are
    /// prefixed, e.g. "x" becomes "  x".
    /// </summary>
    private static string SliceCaption(string caption)
    {
        const string gap = "  ";
        return string.IsNullOrEmpty(caption) ? string.Empty : gap + caption;
    }

    /// <summary>
    /// Wires the toolbar toggles and buttons of all three 2D tabs. The button handlers use
    /// ViewModel?. so clicks with no view model do nothing.
    /// </summary>
    private void SetupButtonHandlers(CompositeDisposable d)
    {
        // every tab's ray toggle shares the 3D chart's ray switch
        this.Bind(ViewModel,
            vm => vm.MxMyN3DChart.IsRayVisible,
            v => v.RayToggleMxN.IsChecked).DisposeWith(d);

        // All three ray toggles are two-way bound to the same 3D chart property, so checking one
        // updates the other two through the view model.
        this.Bind(ViewModel,
            vm => vm.MxMyN3DChart.IsRayVisible,
            v => v.RayToggleMyN.IsChecked).DisposeWith(d);

        this.Bind(ViewModel,
            vm => vm.MxMyN3DChart.IsRayVisible,
            v => v.RayToggleMxMy.IsChecked).DisposeWith(d);

        // Ray toggles are shown only when load cases exist; their checked state is still bound
        // while they are hidden.
        this.WhenAnyValue(x => x.ViewModel.HasLoadCases).Subscribe(has =>
        {
            RayToggleMxN.Visibility = has.ToVisibility();
            RayToggleMyN.Visibility = has.ToVisibility();
            RayToggleMxMy.Visibility = has.ToVisibility();
        }).DisposeWith(d);

        // The annotation toggles follow the same shared pattern as the ray toggles, with
        // IsAnnotationsVisible as the single source.
        this.Bind(ViewModel,
            vm => vm.IsAnnotationsVisible,
            v => v.AnnotationsToggleMxN.IsChecked).DisposeWith(d);

        this.Bind(ViewModel,
            vm => vm.IsAnnotationsVisible,
            v => v.AnnotationsToggleMyN.IsChecked).DisposeWith(d);

        this.Bind(ViewModel,
            vm => vm.IsAnnotationsVisible,
            v => v.AnnotationsToggleMxMy.IsChecked).DisposeWith(d);
        ZoomExtentsMxNButton.Events().Click.Subscribe(_ => ViewModel?.ResetMxNZoom()).DisposeWith(d);

        CopyMxNButton.Events().Click.Subscribe(_ =>
        {
            // The toast appears only when the copy reports success; a failed copy gives no
            // feedback here.
            if (ClipboardHelper.CopyToClipboard(MxNChart))
            {
                AnchoredToastHelper.Show("Copied Mx-N Chart to clipboard", CopyMxNButton, ToastType.Success);
            }
        }).DisposeWith(d);

        // Execute returns an observable that runs the command when subscribed, so the trailing
        // Subscribe() is what actually pops the chart out.
        PopOutMxNButton.Events().Click
            .Subscribe(_ => ViewModel?.PopOutMxNCommand.Execute().Subscribe())
            .DisposeWith(d);

        ZoomExtentsMyNButton.Events().Click.Subscribe(_ => ViewModel?.ResetMyNZoom()).DisposeWith(d);

        CopyMyNButton.Events().Click.Subscribe(_ =>
        {
            if (ClipboardHelper.CopyToClipboard(MyNChart))
            {
                AnchoredToastHelper.Show("Copied My-N Chart to clipboard", CopyMyNButton, ToastType.Success);
            }
        }).DisposeWith(d);

        PopOutMyNButton.Events().Click
            .Subscribe(_ => ViewModel?.PopOutMyNCommand.Execute().Subscribe())
            .DisposeWith(d);

        ZoomExtentsMxMyButton.Events().Click.Subscribe(_ => ViewModel?.ResetMxMyZoom()).DisposeWith(d);

        CopyMxMyButton.Events().Click.Subscribe(_ =>
        {
            if (ClipboardHelper.CopyToClipboard(MxMyChart))
            {
                AnchoredToastHelper.Show("Copied Mx-My Chart to clipboard", CopyMxMyButton, ToastType.Success);
            }
        }).DisposeWith(d);

        PopOutMxMyButton.Events().Click
            .Subscribe(_ => ViewModel?.PopOutMxMyCommand.Execute().Subscribe())
            .DisposeWith(d);
    }

    /// <summary>
    /// A null state hides the panel, clears its texts and passes true to ChartAxes. A non-null
    /// state shows its heading and subtitle and passes false. Missing heading or subtitle values
    /// become empty strings.
    /// </summary>
    internal static void ApplyEmptyState(ChartEmptyStatePanel panel, ICartesianChartView chart, InteractionChartEmptyState? state)
    {
        panel.Heading = state?.Heading ?? "";
        panel.Subtitle = state?.Subtitle ?? "";
        panel.Visibility = (state != null).ToVisibility();
        ChartAxes.ShowOnlyWithACurve(chart, state == null);
    }
}
