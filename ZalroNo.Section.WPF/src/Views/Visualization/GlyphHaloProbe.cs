using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Measures how far a laid-out glyph's art reaches past its origin on each side.
/// Returns <see langword="null"/> when the glyph's content is not a <see cref="Canvas"/>
/// or its drawn content has no bounds.
/// </summary>
internal static class GlyphHaloProbe
{
    public static GlyphHalo? Measure(SectionTabView view, SectionGlyph glyph)
    {
        UserControl control = glyph switch
        {
            SectionGlyph.Origin => view.OriginAxesMarker,
            SectionGlyph.Centroid => view.CentroidMarker,
            SectionGlyph.ElasticCentroid => view.ElasticCentroidMarker,
        };
        if (control.Content is not Canvas canvas)
        {
            return null;
        }

        var bounds = VisualTreeHelper.GetDescendantBounds(canvas);
        if (bounds.IsEmpty)
        {
            return null;
        }

        // The bounds are relative to the canvas origin, so a negative Left or Top means the art
        // extends past the origin on that side. Example: Left −6, Right 10 gives Left 6, Right 10.
        // Sides that the art does not reach clamp to 0.
        return new(
            Left: Math.Max(0d, -bounds.Left),
            Right: Math.Max(0d, bounds.Right),
            Top: Math.Max(0d, -bounds.Top),
            Bottom: Math.Max(0d, bounds.Bottom));
    }
}
