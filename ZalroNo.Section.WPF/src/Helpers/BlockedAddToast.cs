using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ZalroNo.Desktop.Notifications;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Attached plumbing that renders the add-element panels' block reason as a toast
/// instead of a permanently visible inline label. The panels expose the reason as an observable;
/// this helper subscribes and pops one toast per emitted reason, routed to the nearest
/// <see cref="ServiceProperty"/> ancestor when present and the application-wide service otherwise.
/// </summary>
internal static class BlockedAddToast
{
    /// <summary>
    /// Optional per-subtree <see cref="IToastService"/>; the value is inherited down the element
    /// tree, so a host window can route its descendants' toasts to its own service.
    /// </summary>
    public static readonly DependencyProperty ServiceProperty = DependencyProperty.RegisterAttached(
        "Service",
        typeof(IToastService),
        typeof(BlockedAddToast),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Set this on a host element; every descendant without its own value inherits it.
    /// </summary>
    public static void SetService(DependencyObject element, IToastService? value) => element.SetValue(ServiceProperty, value);

    /// <summary>
    /// Returns null when no ancestor sets a service, which makes ShowEach fall back to the
    /// application-wide service.
    /// </summary>
    public static IToastService? GetService(DependencyObject element) => (IToastService?) element.GetValue(ServiceProperty);

    /// <summary>
    /// Subscribes to the panel's block-reason observable and shows one warning toast per
    /// emitted reason. Disposables added to <paramref name="d"/>.
    /// </summary>
    public static void ShowEach(DependencyObject shownFrom, IObservable<string?> messages, CompositeDisposable d) =>
        ShowEach(shownFrom, messages, ZalroNo.Desktop.Notifications.ToastType.Warning, d);

    /// <summary>
    /// Subscribes to the tab-disabled reason observable and shows one note toast per emitted
    /// value. Same lifetime rules as <see cref="ShowEach(DependencyObject, IObservable{string?}, CompositeDisposable)"/>.
    /// </summary>
    public static void ShowEachNote(DependencyObject shownFrom, IObservable<string?> notes, CompositeDisposable d) =>
        ShowEach(shownFrom, notes, ZalroNo.Desktop.Notifications.ToastType.Info, d);

    private static void ShowEach(DependencyObject shownFrom, IObservable<string?> messages, ZalroNo.Desktop.Notifications.ToastType type, CompositeDisposable d)
    {
        // When the current application is not App, for example in a designer host, no subscription
        // is made and App.Services is never reached.
        if (Application.Current is not App)
        {
            return;
        }
        // Emissions are moved to the UI thread before the element tree and service are touched.
        // The service is looked up again for each message, so an inherited Service set after
        // subscribing still takes effect. The subscription lives until d is disposed.
        messages.ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(message => (GetService(shownFrom) ?? App.Services.GetRequiredService<IToastService>()).Show(message!, type))
            .DisposeWith(d);
    }
}
