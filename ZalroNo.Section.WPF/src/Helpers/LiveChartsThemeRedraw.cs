using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.UI.Charts.Theming;
using LiveChartsCore.SkiaSharpView.WPF;
using Splat;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Redraws Section's LiveCharts on a theme change. LiveCharts bakes its
/// <c>DrawMarginFrame</c> and axis-separator stroke paints when a chart's
/// <c>CoreChart</c> is created, and the chart only re-reads the dynamic
/// brushes on <c>LoadingTheme</c>/<c>InitializeCore</c> (or a forced
/// <c>Update</c>). Without this, an existing section's charts keep the
/// theme's stroke frozen while surfaces and text repaint correctly.
/// </summary>
internal static class LiveChartsThemeRedraw
{
    /// <summary>
    /// Keeps each chart redrawn whenever the theme changes and whenever the
    /// chart next becomes visible. The subscription runs on the UI dispatcher,
    /// where a theme change is raised; the loaded redraw covers a chart that
    /// was hidden when the theme changed and therefore could not paint. The
    /// <c>IsLoaded</c> check redraws a chart that is already loaded, for
    /// a section selected after the theme changed.
    /// </summary>
    public static IDisposable Bind(params CartesianChart[] charts)
    {
        // Without a registered theme service nothing is bound, and Disposable.Empty still gives
        // the caller something to dispose.
        IChartThemeService? theme = Splat.AppLocator.Current.GetService<IChartThemeService>();
        if (theme is null)
        {
            return Disposable.Empty;
        }

        return Bind(theme, charts);
    }

    internal static IDisposable Bind(IChartThemeService theme, params CartesianChart[] charts)
    {
        // Disposing the result drops the theme subscription and every chart's Loaded handler
        // together.
        CompositeDisposable disposables = new();

        // Marshal onto the UI dispatcher, as every reactive UI handler must: the
        // subscription otherwise runs on the thread that raised the change.
        // A plain Refresh() after ObserveOn does the rest.
        disposables.Add(theme.ThemeChanged
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                foreach (CartesianChart chart in charts)
                {
                    Refresh(chart);
                }
            }));

        foreach (CartesianChart chart in charts)
        {
            // The handler is kept in a local so dispose removes this same delegate instance. A
            // fresh lambda in the -= would match nothing.
            RoutedEventHandler loaded = (_, _) => Refresh(chart);
            chart.Loaded += loaded;
            disposables.Add(Disposable.Create(() => chart.Loaded -= loaded));

            // Loaded does not fire again for a chart that is already loaded, so it is redrawn here
            // or it would keep the stale stroke.
            if (chart.IsLoaded)
            {
                Refresh(chart);
            }
        }

        return disposables;
    }

    /// <summary>
    /// Rebuilds a chart's theme-baked paints. <c>Throttling = false</c> so the
    /// redraw is not deferred.
    /// </summary>
    internal static void Refresh(CartesianChart chart)
        => chart.CoreChart.Update(new LiveChartsCore.Kernel.ChartUpdateParams
        {
            IsAutomaticUpdate = false,
            Throttling = false,
        });
}
