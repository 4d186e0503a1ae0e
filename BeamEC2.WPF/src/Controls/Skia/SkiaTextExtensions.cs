using System.Runtime.CompilerServices;
using SkiaSharp;

namespace BeamEC2.WPF;

/// <summary>
/// The served SkiaSharp keeps text size, alignment and typeface on SKFont rather than on SKPaint.
/// The drawings set them on their paints, so each paint carries them here, and text is measured
/// and drawn with a font made from them.
/// </summary>
public static class SkiaTextExtensions
{
    private sealed class TextStyle
    {
        public float Size = 12f;
        public SKTextAlign Align = SKTextAlign.Left;
        public SKTypeface? Typeface;
    }

    private static readonly ConditionalWeakTable<SKPaint, TextStyle> Styles = new();

    extension(SKPaint paint)
    {
        public float TextSize
        {
            get => Styles.GetOrCreateValue(paint).Size;
            set => Styles.GetOrCreateValue(paint).Size = value;
        }

        public SKTextAlign TextAlign
        {
            get => Styles.GetOrCreateValue(paint).Align;
            set => Styles.GetOrCreateValue(paint).Align = value;
        }

        public SKTypeface? Typeface
        {
            get => Styles.GetOrCreateValue(paint).Typeface;
            set => Styles.GetOrCreateValue(paint).Typeface = value;
        }

        public float MeasureText(string text)
        {
            using var font = paint.CreateTextFont();
            return font.MeasureText(text, paint);
        }

        public float MeasureText(string text, ref SKRect bounds)
        {
            using var font = paint.CreateTextFont();
            return font.MeasureText(text, out bounds, paint);
        }

        private SKFont CreateTextFont() => new(paint.Typeface ?? SKTypeface.Default, paint.TextSize);
    }

    public static void DrawText(this SKCanvas canvas, string text, SKPoint point, SKPaint paint)
    {
        using var font = paint.CreateTextFont();
        canvas.DrawText(text, point.X, point.Y, paint.TextAlign, font, paint);
    }
}
