/*
 * Holds a fixed set of line-art icon outlines as frozen geometries drawn on a 16-unit square, and
 * builds scaled elements from them. Frozen parses and freezes each geometry once when the class
 * initializes. Draw wraps any of them in a stroked Path inside a Viewbox of the requested size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls
{
    public static class Icons
    {
        /// <summary>
        /// A circle of radius 6.25 around (8,8), drawn as two half arcs; the circled icons append
        /// their inner strokes to it in the same path string.
        /// </summary>
        private const string Ring = "M1.75,8 A6.25,6.25 0 1 1 14.25,8 A6.25,6.25 0 1 1 1.75,8 Z";

        /// <summary>
        /// The coordinate space of every glyph; Draw sizes its canvas to this so the Viewbox scales
        /// the glyph as a whole.
        /// </summary>
        public const double CanvasSize = 16;

        public static readonly Geometry Add = Frozen("M8,3 V13 M3,8 H13");
        public static readonly Geometry Delete = Frozen("M2.5,4.5 H13.5 M6,4.5 V2.5 H10 V4.5 M4,4.5 L4.75,13.5 H11.25 L12,4.5 M6.75,7 V11 M9.25,7 V11");
        public static readonly Geometry Pin = Frozen("M5,2.5 H11 M6.25,2.5 V6.5 L4,9.5 H12 L9.75,6.5 V2.5 M8,9.5 V14");
        public static readonly Geometry Dismiss = Frozen("M4,4 L12,12 M12,4 L4,12");
        public static readonly Geometry Copy = Frozen("M5.5,5.5 H13 V13.5 H5.5 Z M3,10.5 V2.5 H10.5");
        public static readonly Geometry Checkmark = Frozen("M3,8.5 L6.25,11.75 L13,4.75");
        public static readonly Geometry Edit = Frozen("M10.5,3 L13,5.5 L6,12.5 L3,13 L3.5,10 Z M9,4.5 L11.5,7");
        public static readonly Geometry CheckmarkCircle = Frozen(Ring + " M5.25,8.25 L7.25,10.25 L10.75,6.25");
        public static readonly Geometry Info = Frozen(Ring + " M8,7.25 V11 M8,5 V5.1");
        public static readonly Geometry ErrorCircle = Frozen(Ring + " M8,4.75 V8.75 M8,11 V11.1");
        public static readonly Geometry QuestionCircle = Frozen(Ring + " M6.25,6.25 A1.75,1.75 0 1 1 8.75,7.85 C8.25,8.1 8,8.5 8,9.25 M8,11.25 V11.35");
        public static readonly Geometry Warning = Frozen("M8,2 L14.5,13.5 H1.5 Z M8,6.25 V9.5 M8,11.5 V11.6");
        public static readonly Geometry ArrowDownload = Frozen("M8,2.5 V10 M4.75,6.75 L8,10 L11.25,6.75 M3,13.5 H13");
        public static readonly Geometry ChevronRight = Frozen("M6,3.5 L10.5,8 L6,12.5");
        public static readonly Geometry ChevronDown = Frozen("M3.5,6 L8,10.5 L12.5,6");
        public static readonly Geometry Maximize = Frozen("M3,3 H13 V13 H3 Z");
        public static readonly Geometry ArrowMinimize = Frozen("M13,3 L9,7 M9,3.5 V7 H12.5 M3,13 L7,9 M3.5,9 H7 V12.5");

        /// <summary>
        /// Builds a new element tree on each call while sharing the frozen glyph. The 1.5 stroke is
        /// in canvas units and scales with the Viewbox: a size of 24 gives a factor of 1.5 and a
        /// stroke about 2.25 pixels wide.
        /// </summary>
        public static FrameworkElement Draw(Geometry glyph, Brush stroke, double size)
        {
            var box = new Viewbox { Width = size, Height = size };
            var canvas = new Canvas { Width = CanvasSize, Height = CanvasSize };
            canvas.Children.Add(new System.Windows.Shapes.Path
            {
                Data = glyph,
                Stroke = stroke,
                StrokeThickness = 1.5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round
            });
            box.Child = canvas;
            return box;
        }

        /// <summary>
        /// Freezing makes the geometry read-only, so one static instance can back many Paths and be
        /// used from any thread. Geometry.Parse throws on malformed path data, which would fail the
        /// type initializer.
        /// </summary>
        private static Geometry Frozen(string data)
        {
            var geometry = Geometry.Parse(data);
            geometry.Freeze();
            return geometry;
        }
    }
}
