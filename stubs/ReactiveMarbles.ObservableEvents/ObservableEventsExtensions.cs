// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
// Events() on a WPF element gives the wrapper of the most derived base type below that declares
// events the code observes; an assembly's own Events(this T) for a more derived T wins over these.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ReactiveMarbles.ObservableEvents;

public static class ObservableEventsExtensions
{
    public static RxUIElementEvents Events(this UIElement item) => new(item);

    public static RxFrameworkElementEvents Events(this FrameworkElement item) => new(item);

    public static RxButtonBaseEvents Events(this ButtonBase item) => new(item);

    public static RxToggleButtonEvents Events(this ToggleButton item) => new(item);

    public static RxSelectorEvents Events(this Selector item) => new(item);

    public static RxWindowEvents Events(this Window item) => new(item);
}
