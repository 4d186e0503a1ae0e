/*
 * Declares a lookless control that only stores what a grid message needs: a severity, the message
 * text, up to two labelled actions with their commands, and a close command. Each value is a
 * dependency property behind a plain CLR wrapper, so it can be set locally, styled or bound. The
 * only logic is the coercion on Message, which turns an empty string into null so that "" and null
 * read back the same.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Controls.StatusPatterns;

/// <summary>
/// A grid message pinned in the margin. The text states a condition of the model, not an instruction.
///
/// <para><see cref="Severity"/> sets the tone of the message. <see cref="ActionLabel"/> and
/// <see cref="ActionCommand"/> carry the action that answers it, <see cref="SecondaryActionLabel"/> and
/// <see cref="SecondaryActionCommand"/> a second one, and <see cref="CloseCommand"/> dismisses it.</para>
///
/// <para>An empty <see cref="Message"/> is coerced to null.</para>
/// </summary>
public sealed class GridMessage : Control
{
    /// <summary>
    /// Reads Warning until a severity is set.
    /// </summary>
    public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register(
        nameof(Severity), typeof(StatusSeverity), typeof(GridMessage),
        new FrameworkPropertyMetadata(StatusSeverity.Warning));

    /// <summary>
    /// The metadata gives no default value and no change callback, only the coercion, so setting
    /// Message to "" stores null and the getter returns null.
    /// </summary>
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(GridMessage),
        new FrameworkPropertyMetadata(null, null, CoerceEmptyToNull));

    /// <summary>
    /// Labels and commands get no default and read null until set; nothing here pairs a label with
    /// its command, so each is stored on its own.
    /// </summary>
    public static readonly DependencyProperty ActionLabelProperty = DependencyProperty.Register(
        nameof(ActionLabel), typeof(string), typeof(GridMessage),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty ActionCommandProperty = DependencyProperty.Register(
        nameof(ActionCommand), typeof(ICommand), typeof(GridMessage),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty SecondaryActionLabelProperty = DependencyProperty.Register(
        nameof(SecondaryActionLabel), typeof(string), typeof(GridMessage),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
        nameof(CloseCommand), typeof(ICommand), typeof(GridMessage),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty SecondaryActionCommandProperty = DependencyProperty.Register(
        nameof(SecondaryActionCommand), typeof(ICommand), typeof(GridMessage),
        new FrameworkPropertyMetadata());

    /// <summary>
    /// Only a zero-length string is replaced; a whitespace string such as " " passes unchanged, and
    /// null passes through as null.
    /// </summary>
    private static object? CoerceEmptyToNull(DependencyObject d, object? value) =>
        value is string text && text.Length == 0 ? null : value;

    public StatusSeverity Severity
    {
        get => (StatusSeverity)GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    /// <summary>
    /// Nullable because coercion can yield null even after a string is assigned.
    /// </summary>
    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public string? ActionLabel
    {
        get => (string?)GetValue(ActionLabelProperty);
        set => SetValue(ActionLabelProperty, value);
    }

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(ActionCommandProperty);
        set => SetValue(ActionCommandProperty, value);
    }

    public string? SecondaryActionLabel
    {
        get => (string?)GetValue(SecondaryActionLabelProperty);
        set => SetValue(SecondaryActionLabelProperty, value);
    }

    public ICommand? SecondaryActionCommand
    {
        get => (ICommand?)GetValue(SecondaryActionCommandProperty);
        set => SetValue(SecondaryActionCommandProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => (ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

}
