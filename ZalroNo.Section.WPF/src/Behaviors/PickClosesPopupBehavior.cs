using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Closes a popup when its content picks an option, so the choice lands and the menu steps aside. WPF closes a popup on
/// an outside click but not on a pick; these menus are single-shot pickers, so closing on pick is the intent. Any button's
/// Click inside the popup bubbles up to it, so the popup itself handles the close. Attach to the menu popup.
/// </summary>
public static class PickClosesPopupBehavior
{
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(PickClosesPopupBehavior),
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

        // Removed first, so enabling twice still attaches one handler and disabling leaves none.
        popup.RemoveHandler(ButtonBase.ClickEvent, (RoutedEventHandler)CloseOnPick);

        if (e.NewValue is true)
        {
            // Without handledEventsToo, a Click a descendant has already marked handled does not
            // close the popup.
            popup.AddHandler(ButtonBase.ClickEvent, (RoutedEventHandler)CloseOnPick);
        }
    }

    private static void CloseOnPick(object sender, RoutedEventArgs e)
    {
        if (sender is not Popup popup)
        {
            return;
        }

        // Deferred to background priority so the choice's own handling of the same Click completes before the popup closes.
        popup.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // The popup may already have been closed by the time this runs; then nothing is done.
            if (popup.IsOpen)
            {
                popup.IsOpen = false;
            }
        });
    }
}
