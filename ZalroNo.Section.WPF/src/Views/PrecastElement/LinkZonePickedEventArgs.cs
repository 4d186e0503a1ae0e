using System.Windows;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>A link zone was picked. Carries the picked zone's index.</summary>
public sealed class LinkZonePickedEventArgs(RoutedEvent routedEvent, object source, int index)
    : RoutedEventArgs(routedEvent, source)
{
    /// <summary>The picked zone's index.</summary>
    public int Index { get; } = index;
}
