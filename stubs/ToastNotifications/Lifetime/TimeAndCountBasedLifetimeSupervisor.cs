// Stand-in for ToastNotifications' lifetime supervisor: closes each toast after its lifetime and
// closes the oldest when more than the allowed number would be open.
using System.Windows;
using System.Windows.Threading;

namespace ToastNotifications.Lifetime;

public interface INotificationsLifetimeSupervisor : IDisposable
{
    void PushNotification(Window notification);
}

public class MaximumNotificationCount
{
    private MaximumNotificationCount(int count) => Count = count;

    public int Count { get; }

    public static MaximumNotificationCount FromCount(int count) => new(count);
}

public class TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
    : INotificationsLifetimeSupervisor
{
    private readonly List<Window> _open = [];

    public void PushNotification(Window notification)
    {
        while (_open.Count > 0 && _open.Count >= maximumNotificationCount.Count)
            _open[0].Close();

        _open.Add(notification);
        var timer = new DispatcherTimer { Interval = notificationLifetime };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            notification.Close();
        };
        notification.Closed += (_, _) =>
        {
            timer.Stop();
            _open.Remove(notification);
        };
        timer.Start();
    }

    public void Dispose()
    {
        foreach (Window notification in _open.ToList())
            notification.Close();
    }
}
