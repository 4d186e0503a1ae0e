/*
 * Publishes toast requests as a stream. Each Show call wraps the text, type and optional action in
 * a ToastMessage and pushes it through one subject that subscribers observe via Messages.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using JetBrains.Annotations;

namespace ZalroNo.Desktop.Notifications;

[PublicAPI]
public sealed record ToastAction(string Label, Action Perform);

[PublicAPI]
public sealed record ToastMessage(string Text, ToastType Type, ToastAction? Action = null);

[PublicAPI]
public sealed class ToastService : IToastService
{
    private readonly Subject<ToastMessage> _messages = new();

    /// <summary>
    /// AsObservable hides the subject, so subscribers cannot push messages or complete the stream
    /// themselves.
    /// </summary>
    public IObservable<ToastMessage> Messages => _messages.AsObservable();

    public void Show(string message, ToastType type = ToastType.Info)
        => _messages.OnNext(new ToastMessage(message, type));

    public void Show(string message, ToastAction action, ToastType type = ToastType.Info)
    {
        ArgumentNullException.ThrowIfNull(action);
        _messages.OnNext(new ToastMessage(message, type, action));
    }
}
