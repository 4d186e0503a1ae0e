/*
 * Routed event data for a picked block: an index, which may be null, and an x position in metres.
 */
using System;
using System.Windows;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public sealed class BlockPickedEventArgs(RoutedEvent routedEvent, object source, int? index, double x_m) : RoutedEventArgs(routedEvent, source)
{
    public int? Index { get; } = index;

    public double X_m { get; } = x_m;
}
