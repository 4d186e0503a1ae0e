using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Self-scaling vector icon with a geometry-only glyph: a logical
/// <see cref="FrameworkElement.Width"/>/<see cref="FrameworkElement.Height"/>
/// (16 by default); a 16 by 16 canvas draws
/// the <see cref="GlyphProperty"/> geometry as a
/// stroked path, stretched to fill its Viewbox. The stroke uses the
/// <see cref="Foreground"/> brush.
/// </summary>
public sealed class Icon : Viewbox
{
    private readonly Path _path;

    /// <summary>
    /// Identifies the <see cref="Glyph"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        "Glyph",
        typeof(Geometry),
        typeof(Icon),
        new FrameworkPropertyMetadata(
            null, (d, e) => ((Icon)d)._path.Data = (Geometry)e.NewValue));

    /// <summary>Identifies the <see cref="Foreground"/> dependency property.</summary>
    public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(Icon));

    static Icon()
    {
        // Replaces the NaN default so an unsized icon is 16 by 16. The Viewbox scales the canvas
        // to this size, so width 24 gives a factor of 1.5.
        WidthProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(16d));
        HeightProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(16d));
    }

    /// <inheritdoc />
    public Icon()
    {
        // Thickness is in canvas units and scales with the Viewbox, so 1.5 draws as 2.25 at size
        // 24.
        _path = new Path
        {
            StrokeThickness = 1.5,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        };
        // Foreground is TextElement's inherited property, so an Icon left unset strokes with its
        // surroundings' foreground.
        _path.SetBinding(Shape.StrokeProperty, new Binding("Foreground") { Source = this });

        // Canvas does not size to its children, so the Viewbox always scales this fixed 16 by 16
        // space whatever the glyph's bounds.
        Child = new Canvas
        {
            Width = 16,
            Height = 16,
            Children = { _path }
        };
    }

    /// <summary>
    /// The Geometry used to draw the icon.
    /// </summary>
    public Geometry Glyph
    {
        get => (Geometry)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    /// <summary>
    /// The brush used to stroke the glyph.
    /// </summary>
    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }
}
