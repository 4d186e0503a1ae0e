using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// When keyboard focus moves into a text box, its whole text is selected, so a click or a Tab lands on a value that can be typed over at once.
/// Enter moves focus on to the next control. Escape re-reads the bound value, so text that was typed but never accepted is replaced by what the
/// binding holds. The selection is deferred through the dispatcher: selecting inline is lost when the control re-renders between the handlers.
/// While the field holds focus and has not yet been typed into, the carrying figure keeps its selection highlight.
/// </summary>
public static class InputSelectAllBehavior
{
    /// <summary>
    /// Turns the select-all-on-focus behavior on or off for a text input.
    /// </summary>
    public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
        "Enable", typeof(bool), typeof(InputSelectAllBehavior), new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(DependencyObject obj)
        => (bool)obj.GetValue(EnableProperty);

    public static void SetEnable(DependencyObject obj, bool value)
        => obj.SetValue(EnableProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a UIElement has the focus and key events this relies on; on anything else the
        // property is silently ignored.
        if (d is not UIElement element)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            element.GotKeyboardFocus += OnGotKeyboardFocus;
            element.PreviewKeyDown += OnPreviewKeyDown;
        }
        else
        {
            element.GotKeyboardFocus -= OnGotKeyboardFocus;
            element.PreviewKeyDown -= OnPreviewKeyDown;
        }
    }

    private static void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Focus events bubble, so the sender can be a container; only a TextBox that itself gains
        // focus gets its text selected.
        if (e.NewFocus is not TextBox textBox)
        {
            return;
        }

        // A data grid handles selection in its own cells.
        if (IsInsideDataGrid(textBox))
        {
            return;
        }

        // Deferred: selecting inline would not survive the control re-rendering between the handlers.
        textBox.Dispatcher.BeginInvoke(() =>
        {
            textBox.SelectAll();
        });

        CarriedFigureSelection.ShowWhileFocusedAndUntyped(textBox);
    }

    /// <summary>
    /// Enter moves focus to the next control. Escape reverts the text to the bound value and selects it, but only when that changed the text,
    /// so an Escape with nothing to revert passes through.
    /// </summary>
    private static void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // The original source is checked because a key pressed in an inner text box also previews
        // on the element the behavior is attached to.
        if (e.OriginalSource is not TextBox textBox)
        {
            return;
        }

        // A data grid handles its own keys in its cells.
        if (IsInsideDataGrid(textBox))
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Enter:
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Handled in preview, so the text box never sees this Enter and cannot also act on
                // it.
                e.Handled = true;
                break;
            case Key.Escape:
                // An Escape that reverted nothing stays unhandled and keeps routing to whatever
                // encloses the field.
                if (RevertPendingEdit(textBox))
                {
                    textBox.SelectAll();
                    e.Handled = true;
                }

                break;
        }
    }

    /// <summary>
    /// Re-reads the text from the binding's source. True when that replaced text that differed from the bound value.
    /// </summary>
    private static bool RevertPendingEdit(TextBox textBox)
    {
        var typed = textBox.Text;
        // Without a binding on Text nothing is re-read, the text is unchanged and the result is
        // false.
        BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty)?.UpdateTarget();
        return textBox.Text != typed;
    }

    /// <summary>
    /// A table cell already owns its keyboard and selection handling, so this behavior steps aside inside one.
    /// </summary>
    private static bool IsInsideDataGrid(DependencyObject element)
    {
        // Walks every ancestor up to the root, so a DataGrid at any depth switches the behavior
        // off.
        for (var parent = ElementTree.ParentOf(element); parent is not null; parent = ElementTree.ParentOf(parent))
        {
            if (parent is DataGrid)
            {
                return true;
            }
        }

        return false;
    }
}
