// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
using System.Windows;

namespace ReactiveMarbles.Extensions.Hosting.Wpf;

internal static class ApplicationDispatch
{
    // On the application's thread the work runs at once (also before Application.Run); from any other it is queued there.
    public static Task RunOnDispatcher(this Application application, Action work)
    {
        if (!application.Dispatcher.CheckAccess())
        {
            return application.Dispatcher.InvokeAsync(work).Task;
        }

        work();
        return Task.CompletedTask;
    }
}
