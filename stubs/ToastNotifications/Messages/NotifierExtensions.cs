// Stand-in for the ToastNotifications.Messages package: the information message the parts show.
namespace ToastNotifications.Messages;

public static class NotifierExtensions
{
    public static void ShowInformation(this Notifier notifier, string message) => notifier.Notify(message);
}
