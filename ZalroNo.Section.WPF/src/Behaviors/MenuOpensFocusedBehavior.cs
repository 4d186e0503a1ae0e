using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Moves keyboard focus into a popup menu when it opens, so the keyboard can walk its options at once, and hands focus back
/// to the control that opened it when it closes.
/// </summary>
/// <remarks>
/// The checked option inside the menu gets the focus when there is one; otherwise focus moves to the first focusable
/// element in the menu.
/// </remarks>
public static class MenuOpensFocusedBehavior
{
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(MenuOpensFocusedBehavior),
        new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject obj)
        => (bool)obj.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject obj, bool value)
        => obj.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Popup popup)
        {
            return;
        }

        // Both handlers are removed first, so repeated enabling subscribes once and disabling
        // leaves nothing attached.
        popup.Opened -= OnOpened;
        popup.Closed -= OnClosed;

        if (e.NewValue is not true)
        {
            return;
        }

        popup.Opened += OnOpened;
        popup.Closed += OnClosed;
    }

    private static void OnOpened(object? sender, EventArgs e)
    {
        // A popup with no content has nothing to focus.
        if (sender is not Popup { Child: { } menu } popup)
        {
            return;
        }

        FocusFirst(menu);

        // Tried once more at input priority, in case the content could not take focus yet; only while the popup is
        // still open, and only when nothing inside it holds focus by then.
        menu.Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            if (popup.IsOpen)
            {
                FocusFirst(menu);
            }
        });
    }

    private static void FocusFirst(UIElement menu)
    {
        // Focus already inside the menu is left where it is.
        if (menu.IsKeyboardFocusWithin)
        {
            return;
        }

        // The checked option wants the cursor most; without one, focus goes to the first focusable element.
        if (ChosenOption(menu) is { } chosen)
        {
            Keyboard.Focus(chosen);
            return;
        }

        // When nothing in the menu can take focus, the request does nothing and focus stays where
        // it was.
        menu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    /// <summary>
    /// The first checked, visible and focusable radio button inside the menu, or null when there is none.
    /// </summary>
    private static ButtonBase? ChosenOption(DependencyObject node)
    {
        // Depth-first in visual order, so the first checked option in the tree wins; content that
        // is not yet built has no visual children and yields null.
        if (node is RadioButton { IsChecked: true, IsVisible: true, Focusable: true } option)
        {
            return option;
        }

        var count = VisualTreeHelper.GetChildrenCount(node);
        for (var i = 0; i < count; i++)
        {
            if (ChosenOption(VisualTreeHelper.GetChild(node, i)) is { } found)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// When the menu closes with focus still inside it, or with nothing focused at all, the keyboard is returned to the
    /// control that opened it. Focus that has already moved elsewhere is left alone.
    /// </summary>
    private static void OnClosed(object? sender, EventArgs e)
    {
        // Without a UIElement placement target there is no opener to hand focus back to.
        if (sender is not Popup { PlacementTarget: UIElement opener, Child: { } menu })
        {
            return;
        }

        // Focus that landed elsewhere while the menu was open is respected; only focus stranded in
        // the closing menu, or lost entirely, is moved.
        if (Keyboard.FocusedElement is null || menu.IsKeyboardFocusWithin)
        {
            Keyboard.Focus(opener);
        }
    }
}
