// Stand-in for ReactiveUI.Wpf's platform registration, which ReactiveUI looks up by name when it
// starts: WPF view activation, dependency-property observation, the bool-to-Visibility binding
// converter and, outside unit-test runners, the WPF dispatcher as the main-thread scheduler.
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf;

public class Registrations : IWantsToRegisterStuff
{
    public void Register(Action<Func<object>, Type> registerFunction)
    {
        // A host without the desktop framework (a test run on another OS) has no views to serve.
        if (Type.GetType("System.Windows.DependencyObject, WindowsBase") is null)
            return;

        registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));

        if (!ModeDetector.InUnitTestRunner())
            UseDispatcher();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void UseDispatcher() =>
        // Until the application's dispatcher exists, the factory throws and the work runs in place.
        RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => new SynchronizationContextScheduler(
            new DispatcherSynchronizationContext(Application.Current?.Dispatcher
                ?? throw new InvalidOperationException("No WPF application is running yet."))));
}
