/*
 * Runs an attached command when the left mouse button is released over an element. Setting Command
 * subscribes the element's release handler, and each release reads the command and its parameter
 * from the element at that moment.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Binds a command to a UIElement's left mouse release.
/// </summary>
public static class MouseLeftButtonUpCommand
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(MouseLeftButtonUpCommand),
        new PropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
        "CommandParameter", typeof(object), typeof(MouseLeftButtonUpCommand), new PropertyMetadata(null));

    public static ICommand? GetCommand(DependencyObject obj) => (ICommand?)obj.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject obj, ICommand? value) => obj.SetValue(CommandProperty, value);

    public static object? GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);

    public static void SetCommandParameter(DependencyObject obj, object? value) =>
        obj.SetValue(CommandParameterProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        // The old handler comes off before a new one goes on, so swapping commands leaves one
        // subscription, and setting null only unsubscribes.
        if (e.OldValue is ICommand)
        {
            element.MouseLeftButtonUp -= OnMouseUp;
        }

        if (e.NewValue is ICommand)
        {
            element.MouseLeftButtonUp += OnMouseUp;
        }
    }

    private static void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DependencyObject element)
        {
            return;
        }

        // Both are read at release time, so later changes to either property take effect without
        // resubscribing.
        var command = GetCommand(element);
        var parameter = GetCommandParameter(element);

        // A missing command, or one whose CanExecute is false for this parameter, is skipped, and
        // the event is never marked handled.
        if (command is null || !command.CanExecute(parameter))
        {
            return;
        }

        command.Execute(parameter);
    }
}
