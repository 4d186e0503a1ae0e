/*
 * Exposes toasts as an observable stream; Show takes text, an optional action, and a type
 * defaulting to Info.
 */
namespace ZalroNo.Desktop.Notifications;

public interface IToastService
{
    IObservable<ToastMessage> Messages { get; }

    void Show(string message, ToastType type = ToastType.Info);

    void Show(string message, ToastAction action, ToastType type = ToastType.Info);
}
