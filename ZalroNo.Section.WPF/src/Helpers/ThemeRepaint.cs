/*
 * Subscribes repaint to the chart theme's changes, on the main thread, on each Loaded and drops
 * the subscription on Unloaded, so an unloaded element is not repainted.
 */
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Splat;
using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>Repaints an element's theme-dependent inks on every theme change while the element is loaded.</summary>
public static class ThemeRepaint
{
    public static void Follow(FrameworkElement element, Action repaint)
    {
        IDisposable? following = null;
        element.Loaded += (_, _) =>
        {
            // The ??= stops a repeated Loaded from subscribing twice; with no theme service
            // registered, nothing subscribes.
            following ??= Locator.Current.GetService<IChartThemeService>()?.ThemeChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => repaint());
        };
        element.Unloaded += (_, _) =>
        {
            following?.Dispose();
            // Cleared so the next Loaded subscribes again.
            following = null;
        };
    }
}
