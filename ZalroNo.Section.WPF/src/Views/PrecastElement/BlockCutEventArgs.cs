/*
 * Routed event data for a block cut: a from point and a to point, each an x position in metres
 * plus a left-edge offset in millimetres, read-only once built.
 */
using System.Windows;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public sealed class BlockCutEventArgs(
    RoutedEvent routedEvent,
    object source,
    double fromX_m,
    double fromLeftEdge_mm,
    double toX_m,
    double toLeftEdge_mm) : RoutedEventArgs(routedEvent, source)
{
    public double FromX_m { get; } = fromX_m;

    public double FromLeftEdge_mm { get; } = fromLeftEdge_mm;

    public double ToX_m { get; } = toX_m;

    public double ToLeftEdge_mm { get; } = toLeftEdge_mm;
}
