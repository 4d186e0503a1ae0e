using System.Windows;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>Places a window at a point given in screen (device) pixels, converted to its device-independent units.</summary>
internal static class AwayFromCursor
{
    /// <summary>Needs the window's handle; a window without a presentation source keeps its position.</summary>
    public static void PlaceAtScreenPoint(Window window, Point screenPoint)
    {
        if (PresentationSource.FromVisual(window)?.CompositionTarget is not { } target) return;
        Point placed = target.TransformFromDevice.Transform(screenPoint);
        window.Left = placed.X;
        window.Top = placed.Y;
    }
}
