namespace ZalroNo.Desktop.Notifications;

using System;

/// <summary>A timestamped toast notification message.</summary>
/// <param name="Text">Display message.</param>
/// <param name="Type">Visual style (Success, Info, Warning).</param>
/// <param name="Timestamp">When the toast was raised.</param>
public sealed record ToastMessage(string Text, ToastType Type, DateTime Timestamp)
{
    /// <summary>
    /// Stamps the message with local time at construction, not when it is displayed.
    /// </summary>
    public ToastMessage(string text, ToastType type) : this(text, type, DateTime.Now) { }
}
