using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI.Controls;
using LiveChartsCore.SkiaSharpView.WPF;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;


namespace ZalroNo.Section.WPF.Views.Charts
{
    /// <summary>
    /// Single chart view that displays one chart type based on the ChartType dependency property.
    /// </summary>
    public partial class SingleChartView
    {
        // Dependency property for chart type
        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register(nameof(ChartType), typeof(SingleChartType), typeof(SingleChartView),
                new PropertyMetadata(SingleChartType.MxN, OnChartTypeChanged));

        public SingleChartType ChartType
        {
            get => (SingleChartType)GetValue(ChartTypeProperty);
            set => SetValue(ChartTypeProperty, value);
        }

        /// <summary>
        /// Subscriptions owned by this view. Cleared on <see cref="FrameworkElement.Unloaded"/>.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _labelSubscriptions = [];

        /// <summary>
        /// Subscriptions that live as long as this view, for the hover and the axis label declutter.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _viewSubscriptions = [];

        /// <summary>
        /// Owns this view's chart hover tooltip lifecycle.
        /// </summary>
        internal InteractionChartHover Hover { get; }

        public SingleChartView()
        {
            InitializeComponent();
            Loaded += OnLoaded;

            // This must follow InitializeComponent, because the named chart and card elements are
            // null before it. The lambdas read DataContext and ChartType when the hover runs, not
            // once here.
            Hover = new InteractionChartHover(
                Chart, Tooltip, TooltipNote, EnvelopeCard,
                EnvelopeThumbnail.Show,
                () => DataContext as AnalysisChartsViewModel,
                () => ChartType,
                _viewSubscriptions);

            // Declutter the axis tick labels.
            ChartLabelDeclutter.Attach(Chart).DisposeWith(_viewSubscriptions);

            // Clearing disposes the current subscriptions but keeps the composite usable, and the
            // wired flags are reset, so a view that loads again after unloading wires them anew.
            Unloaded += (_, _) =>
            {
                _labelSubscriptions.Clear();
                _themeRedrawWired = _annotationsToggleWired = _recomputeCueWired = false;
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateChartBindings();
            WireRecomputeCue();
            WireAnnotationsToggle();
            WireThemeRedraw();
        }

        private bool _themeRedrawWired;

        /// <summary>
        /// Repaints the chart when the theme switches.
        /// </summary>
        private void WireThemeRedraw()
        {
            if (_themeRedrawWired)
            {
                return; // one redraw path per chart, not one per bind site
            }
            _themeRedrawWired = true;

            LiveChartsThemeRedraw.Bind(Chart).DisposeWith(_labelSubscriptions);
        }

        private bool _annotationsToggleWired;

        /// <summary>
        /// Side-car toggles: annotations and the ruler ray
        /// (<see cref="MxMyN3DViewModel.IsRayVisible"/>).
        /// </summary>
        private void WireAnnotationsToggle()
        {
            // Wiring needs the view model. If DataContext is not one yet, the flag stays false, so
            // a later Loaded can try again.
            if (_annotationsToggleWired || DataContext is not AnalysisChartsViewModel vm)
            {
                return;
            }
            _annotationsToggleWired = true;

            // WhenAnyValue emits the current value first, so this also seeds the toggle's starting
            // state.
            vm.WhenAnyValue(x => x.IsAnnotationsVisible)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(v => AnnotationsToggle.IsChecked = v)
                .DisposeWith(_labelSubscriptions);

            // This listens to Click rather than Checked, because Click fires only on user input.
            // Setting IsChecked from the view model above therefore does not echo back into it.
            AnnotationsToggle.Events().Click
                .Subscribe(_ => vm.IsAnnotationsVisible = AnnotationsToggle.IsChecked == true)
                .DisposeWith(_labelSubscriptions);

            vm.MxMyN3DChart.WhenAnyValue(x => x.IsRayVisible)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(v => RayToggle.IsChecked = v)
                .DisposeWith(_labelSubscriptions);

            RayToggle.Events().Click
                .Subscribe(_ => vm.MxMyN3DChart.IsRayVisible = RayToggle.IsChecked == true)
                .DisposeWith(_labelSubscriptions);
        }

        private bool _recomputeCueWired;

        private void WireRecomputeCue()
        {
            if (_recomputeCueWired
                || DataContext is not AnalysisChartsViewModel vm)
            {
                return;
            }
            _recomputeCueWired = true;

            // Dims the plot while a recompute is in flight.
            vm.WhenAnyValue(x => x.IsInFlight)
                .BindInFlightCue(Chart, SingleChartRecomputeBar, LoadingOverlay, 0.45)
                .DisposeWith(_labelSubscriptions);
        }

        /// <summary>
        /// This can fire before DataContext is set. UpdateChartBindings then does nothing, and
        /// OnLoaded binds the chart later.
        /// </summary>
        private static void OnChartTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SingleChartView view)
            {
                view.UpdateChartBindings();
            }
        }

        private void UpdateChartBindings()
        {
            // Nothing here watches DataContext changes. The chart is re-pointed only on Loaded or
            // on a ChartType change.
            if (DataContext is not AnalysisChartsViewModel viewModel)
            {
                return;
            }

            // Swap the Series/XAxes/YAxes of the single owned chart depending on ChartType
            switch (ChartType)
            {
                case SingleChartType.MxN:
                    Chart.Series = viewModel.MxNSeries;
                    Chart.XAxes = viewModel.MxNXAxes;
                    Chart.YAxes = viewModel.MxNYAxes;
                    break;

                case SingleChartType.MyN:
                    Chart.Series = viewModel.MyNSeries;
                    Chart.XAxes = viewModel.MyNXAxes;
                    Chart.YAxes = viewModel.MyNYAxes;
                    break;

                case SingleChartType.MxMy:
                    Chart.Series = viewModel.MxMySeries;
                    Chart.XAxes = viewModel.MxMyXAxes;
                    Chart.YAxes = viewModel.MxMyYAxes;
                    break;
            }
        }

        private void OnZoomExtentsClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is not AnalysisChartsViewModel viewModel) return;

            // Reset zoom for the active chart type
            switch (ChartType)
            {
                case SingleChartType.MxN:
                    viewModel.ResetMxNZoom();
                    break;

                case SingleChartType.MyN:
                    viewModel.ResetMyNZoom();
                    break;

                case SingleChartType.MxMy:
                    viewModel.ResetMxMyZoom();
                    break;
            }
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            // There is no default arm, so a ChartType outside these three throws
            // SwitchExpressionException.
            var title = ChartType switch
            {
                SingleChartType.MxN => AxisLabels.MhN_Tab,
                SingleChartType.MyN => AxisLabels.MvN_Tab,
                SingleChartType.MxMy => AxisLabels.MhMv_Tab
            };

            // The toast appears only when the copy reports success.
            if (ClipboardHelper.CopyToClipboard(Chart))
            {
                AnchoredToastHelper.Show($"Copied {title} Chart to clipboard",
                                sender as FrameworkElement, ToastType.Success);
            }
        }
    }
}
