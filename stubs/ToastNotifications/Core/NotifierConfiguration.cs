// Stand-in for ToastNotifications' configuration: where toasts go, how long they stay, how wide
// they are and which dispatcher shows them.
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core;

public class NotifierConfiguration
{
    public IPositionProvider? PositionProvider { get; set; }

    public INotificationsLifetimeSupervisor? LifetimeSupervisor { get; set; }

    public DisplayOptions DisplayOptions { get; } = new();

    public Dispatcher Dispatcher { get; set; } = Dispatcher.CurrentDispatcher;
}

public class DisplayOptions
{
    public double Width { get; set; } = 250;
}
