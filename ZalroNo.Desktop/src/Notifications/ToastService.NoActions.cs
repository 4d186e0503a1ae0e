/*
 * Show pushes each toast request into a Subject, and subscribers receive it through Messages,
 * which exposes the stream without letting them push into it.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Desktop.Notifications;

public sealed record ToastMessage(string Text, ToastType Type);

public sealed class ToastService : IToastService
{
    private readonly Subject<ToastMessage> _messages = new();

    public IObservable<ToastMessage> Messages => _messages.AsObservable();

    public void Show(string message, ToastType type = ToastType.Info)
    {
        _messages.OnNext(new ToastMessage(message, type));
    }
}
