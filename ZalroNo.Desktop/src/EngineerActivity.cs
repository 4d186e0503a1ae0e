/*
 * Builds observables that emit a Unit whenever the user deliberately acts. Each key, mouse button,
 * mouse wheel or touch input seen by the current thread's WPF input manager fires one. The
 * application-wide variant also fires on each Application.Activated event. Handlers are attached
 * on subscribe and removed when the subscription is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Desktop;

public static class EngineerActivity
{
    public static IObservable<Unit> InThisApplication(Application application) =>
        OnThisThread().Merge(Observable.Create<Unit>(observer =>
        {
            void OnActivated(object? sender, EventArgs e) => observer.OnNext(Unit.Default);
            application.Activated += OnActivated;
            return () => application.Activated -= OnActivated;
        }));

    public static IObservable<Unit> OnThisThread() =>
        Observable.Create<Unit>(observer =>
        {
            var inputManager = InputManager.Current;
            void OnPreNotifyInput(object? sender, NotifyInputEventArgs e)
            {
                if (IsDeliberate(e.StagingItem.Input))
                {
                    observer.OnNext(Unit.Default);
                }
            }
            inputManager.PreNotifyInput += OnPreNotifyInput;
            return () => inputManager.PreNotifyInput -= OnPreNotifyInput;
        });

    /// <summary>
    /// Mouse movement is not listed, so merely hovering over the window emits nothing.
    /// </summary>
    private static bool IsDeliberate(InputEventArgs input) =>
        input is KeyEventArgs or MouseButtonEventArgs or MouseWheelEventArgs or TouchEventArgs;
}
