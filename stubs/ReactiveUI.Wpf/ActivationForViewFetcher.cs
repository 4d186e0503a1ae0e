// Stand-in for ReactiveUI.Wpf's view activation: a FrameworkElement view is active while it is
// loaded and hit-test visible, and no longer once it is unloaded (or, for a window, closed).
using System.Windows;

namespace ReactiveUI;

public class ActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view) =>
        view is FrameworkElement element
            ? new ElementActivation(element)
            : throw new ArgumentException($"{view.GetType().FullName} is not a FrameworkElement.", nameof(view));

    private sealed class ElementActivation(FrameworkElement element) : IObservable<bool>
    {
        public IDisposable Subscribe(IObserver<bool> observer)
        {
            bool? last = null;
            void Emit(bool active)
            {
                if (last == active)
                    return;
                last = active;
                observer.OnNext(active);
            }

            RoutedEventHandler loaded = (_, _) => Emit(element.IsHitTestVisible);
            RoutedEventHandler unloaded = (_, _) => Emit(false);
            DependencyPropertyChangedEventHandler hitTestVisible = (_, e) =>
            {
                if (element.IsLoaded)
                    Emit((bool)e.NewValue);
            };
            EventHandler closed = (_, _) => Emit(false);

            element.Loaded += loaded;
            element.Unloaded += unloaded;
            element.IsHitTestVisibleChanged += hitTestVisible;
            if (element is Window window)
                window.Closed += closed;
            if (element.IsLoaded)
                Emit(element.IsHitTestVisible);

            return new Unhook(() =>
            {
                element.Loaded -= loaded;
                element.Unloaded -= unloaded;
                element.IsHitTestVisibleChanged -= hitTestVisible;
                if (element is Window closedWindow)
                    closedWindow.Closed -= closed;
            });
        }
    }

    private sealed class Unhook(Action unhook) : IDisposable
    {
        public void Dispose() => unhook();
    }
}
