using System.Windows;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>A load source was picked. Carries which load table to copy from.</summary>
public sealed class LoadPickedEventArgs(
    RoutedEvent routedEvent,
    object source,
    ElevationLoadSource edits)
    : RoutedEventArgs(routedEvent, source)
{
    /// <summary>Which load table to copy from.</summary>
    public ElevationLoadSource Edits { get; } = edits;
}
