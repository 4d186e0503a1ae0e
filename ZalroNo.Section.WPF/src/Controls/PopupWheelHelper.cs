using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Routes popup mouse-wheel events to a target <see cref="ScrollViewer"/> only, so the wheel does
/// not bubble on to the popup's outer container and the diagram canvas behind it.
///
/// Each wheel event on the popup is handled and raised anew on the list. The re-entry guard keeps
/// the event raised on the list from being forwarded again when it reaches the popup.
/// </summary>
public static class PopupWheelHelper
{
  /// <summary>
  /// Disposing the returned subscription ends the containment.
  /// </summary>
  public static IDisposable ContainWheel(FrameworkElement popupRoot, ScrollViewer list)
  {
    bool forwarding = false;
    return popupRoot.Events().MouseWheel.Subscribe(e =>
    {
      // The forwarded event can bubble back up to popupRoot; here it is only marked handled, not
      // forwarded again.
      if (forwarding) { e.Handled = true; return; }
      // Marking the original handled stops it at the popup root.
      e.Handled = true;
      forwarding = true;
      try
      {
        // Fresh args start unhandled, so the list itself scrolls on them.
        list.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
          RoutedEvent = UIElement.MouseWheelEvent,
        });
      }
      finally { forwarding = false; }
    });
  }
}
