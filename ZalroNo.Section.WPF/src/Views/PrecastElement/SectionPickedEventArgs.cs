using System.Windows;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>A point along the member was clicked. Carries the picked chainage in metres.</summary>
public sealed class SectionPickedEventArgs(
    RoutedEvent routedEvent,
    object source,
    double x_m) : RoutedEventArgs(routedEvent, source)
{
    /// <summary>The picked chainage along X, in metres.</summary>
    public double X_m { get; } = x_m;
}
