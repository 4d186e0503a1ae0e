/*
 * Keeps at most one popout window alive and fills it with section preview and chart tabs. PopOut
 * first reuses the current window if it is still loaded and otherwise creates and shows a new one.
 * It then focuses an existing tab of the same content type instead of adding a duplicate, or
 * builds a view model and view and adds them as a new tab. The only shared state is the window
 * reference, which the close handler clears so the next call starts a fresh window.
 */
using System.Windows;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Charts;
using ZalroNo.Section.WPF.Views.Visualization;
using ZalroNo.Section.WPF.Windows;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// WPF implementation of <see cref="IPopoutWindowService"/> that manages a single
/// <see cref="PopoutWindow"/>. Each call to <see cref="PopOut"/> adds the requested
/// content as a new tab (or focuses the tab if it's already open).
/// </summary>
public class PopoutWindowService(
    Func<Window?> mainWindowProvider,
    Func<RightPanelViewModelFactory> viewModelFactory) : IPopoutWindowService
{
    private readonly Func<Window?> _mainWindowProvider = mainWindowProvider;
    /// <summary>
    /// Invoked once for each new tab, so every tab gets the factory that the Func returns at that
    /// moment.
    /// </summary>
    private readonly Func<RightPanelViewModelFactory> _viewModelFactory = viewModelFactory;
    /// <summary>
    /// Null before the first PopOut and again after the window closes.
    /// </summary>
    private PopoutWindow? _window;

    public void PopOut(PopoutContentType contentType, int? sourceTabIndex)
    {
        EnsureWindowExists();

        // EnsureWindowExists has just assigned or kept a loaded window, so the reference is
        // non-null here.
        if (_window!.HasTab(contentType))
        {
            // Each content type has one tab, so sourceTabIndex is ignored when the tab already
            // exists.
            _window.FocusTab(contentType);
            return;
        }

        var tab = CreateContent(_viewModelFactory(), contentType, sourceTabIndex);
        _window.AddTab(contentType, tab.Header, tab.Content, tab.ViewModel);
        _window.Activate();
    }

    private void EnsureWindowExists()
    {
        // A window that exists but is no longer loaded is replaced rather than reused.
        if (_window is null || !_window.IsLoaded)
        {
            _window = new PopoutWindow();
            _window.WindowClosed += OnWindowClosed;
            _window.Show();
        }
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        if (_window is not null)
        {
            // Detaching the handler drops the closed window's reference to this service before the
            // field is cleared.
            _window.WindowClosed -= OnWindowClosed;
            _window = null;
        }
    }

    private static PopoutTab CreateContent(RightPanelViewModelFactory factory, PopoutContentType contentType, int? sourceTabIndex)
    {
        // There is no default arm, so a content type not listed here throws
        // SwitchExpressionException.
        return contentType switch
        {
            PopoutContentType.SectionVisualization => CreateSectionVisualization(factory, sourceTabIndex),
            PopoutContentType.MxNChart => CreateSingleChart(factory, SingleChartType.MxN, AxisLabels.MhN_Tab_Math),
            PopoutContentType.MyNChart => CreateSingleChart(factory, SingleChartType.MyN, AxisLabels.MvN_Tab_Math),
            PopoutContentType.MxMyChart => CreateSingleChart(factory, SingleChartType.MxMy, AxisLabels.MhMv_Tab_Math),
            PopoutContentType.MxMyN3D => CreateMxMyN3D(factory)
        };
    }

    private static PopoutTab CreateSectionVisualization(RightPanelViewModelFactory factory, int? sourceTabIndex)
    {
        var viewModel = factory.CreateSectionVisualization();

        // With no index, the view model keeps its own initial tab selection.
        if (sourceTabIndex is { } index)
        {
            viewModel.SelectedTabIndex = index;
        }

        var view = new SectionVisualizationView { ViewModel = viewModel };
        // The picker is taken from the same view model the view shows.
        var frame = new InspectionFrame { Picker = viewModel.Picker, Content = view };

        return new PopoutTab("Section Preview", frame, viewModel);
    }

    private static PopoutTab CreateSingleChart(RightPanelViewModelFactory factory, SingleChartType chartType, string header)
    {
        var viewModel = factory.CreateAnalysisCharts();
        var view = new SingleChartView
        {
            DataContext = viewModel,
            ChartType = chartType
        };
        var frame = new InspectionFrame { Picker = viewModel.Picker, Content = view };

        return new PopoutTab(header, frame, viewModel);
    }

    /// <summary>
    /// The 3D view is added directly, without the InspectionFrame wrapper the other tabs get.
    /// </summary>
    private static PopoutTab CreateMxMyN3D(RightPanelViewModelFactory factory)
    {
        var viewModel = factory.CreateMxMyN3D();
        var view = new StandaloneMxMyN3DView
        {
            ViewModel = viewModel
        };

        return new PopoutTab($"{AxisLabels.MhMvN_Tab_Math} 3D", view, viewModel);
    }

    private readonly record struct PopoutTab(string Header, FrameworkElement Content, IDisposable? ViewModel);
}
