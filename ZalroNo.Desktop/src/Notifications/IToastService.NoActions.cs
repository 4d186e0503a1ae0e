namespace ZalroNo.Desktop.Notifications;

using System;

/// <summary>
/// Any value other than Success or Warning is drawn like Info by the toast container.
/// </summary>
public enum ToastType
{
    Success,
    Info,
    Warning,
}

/// <summary>Service for displaying brief notification toasts</summary>
public interface IToastService
{
    /// <summary>Shows a toast notification with the given message.</summary>
    /// <param name="message">The text to display.</param>
    /// <param name="type">The toast type (determines icon and color).</param>
    void Show(string message, ToastType type = ToastType.Info);

    /// <summary>Observable stream of toast messages.</summary>
    IObservable<ToastMessage> Messages { get; }
}
