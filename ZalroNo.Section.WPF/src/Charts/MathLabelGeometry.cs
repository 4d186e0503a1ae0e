using System;
using ZalroNo.Desktop.Markdown;
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.WPF.Theming;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using WpfMath;

namespace ZalroNo.Section.WPF.Charts;

/// <summary>
/// Axis label that typesets minimal LaTeX in a math face. Plain text that the label's face
/// covers is left to the base geometry, so the default behavior — and every other label
/// type — is untouched.
/// </summary>
public class MathLabelGeometry : LabelGeometry
{
    /// <summary>
    /// The layout typeset for the last text, size, padding and faces.
    /// </summary>
    private MathLabelLayout? _cachedLayout;
    /// <summary>
    /// Default until the first layout; the null check on _cachedLayout keeps that default key from
    /// matching.
    /// </summary>
    private LayoutKey _cachedKey;

    public override LvcSize Measure()
    {
        // Plain text that the face covers keeps the base geometry's measure and draw.
        if (!NeedsOwnLayout())
        {
            return base.Measure();
        }

        var size = GetLayout().Size;
        // The reserved box is the typeset box turned by RotateTransform.
        return size.GetRotatedSize(RotateTransform);
    }

    public override void Draw(SkiaSharpDrawingContext context)
    {
        if (!NeedsOwnLayout())
        {
            base.Draw(context);
            return;
        }

        var layout = GetLayout();
        float x = X + AlignmentOffset(HorizontalAlign, layout.Size.Width);
        float y = Y + AlignmentOffset(VerticalAlign, layout.Size.Height);

        // The backing plate covers the same box the measure reserves.
        if (Background != LvcColor.Empty)
        {
            // Background alpha is scaled by both the geometry's and the context's opacity. For
            // example, 255 × 0.5 × 1 gives 127.
            byte alpha = (byte)(Background.A * (Opacity * context.ActiveOpacity));
            using var backgroundPaint = new SKPaint
            {
                Color = new SKColor(Background.R, Background.G, Background.B, alpha),
                Style = SKPaintStyle.Fill
            };
            context.Canvas.DrawRect(x, y, layout.Size.Width, layout.Size.Height, backgroundPaint);
        }

        // Cloned so that forcing Fill does not alter the shared active paint.
        using var drawPaint = context.ActiveSkiaPaint.Clone();
        drawPaint.Style = SKPaintStyle.Fill;

        foreach (MathLabelRun run in layout.Runs)
        {
            using var font = new SKFont(run.Typeface, run.TextSize, 1f, run.Italic ? MathLabelLayout.ItalicSkew : 0f);
            // Run origins are truncated to whole pixels.
            float runX = (int)(x + run.X);
            float runY = (int)(y + layout.Baseline + run.BaselineOffset);
            context.Canvas.DrawText(run.Text, runX, runY, SKTextAlign.Left, font, drawPaint);
        }
    }

    private MathLabelLayout GetLayout()
    {
        if (Paint is null)
        {
            throw new InvalidOperationException("A paint is required to measure a math label.");
        }

        SKTypeface typeface = ResolveTypeface();
        var key = new LayoutKey(Text, TextSize, Padding, typeface, SymbolFallback);
        // Typeface references are part of the key, so a paint or theme face change retypesets the
        // label.
        if (_cachedLayout is not null && _cachedKey == key)
        {
            return _cachedLayout;
        }

        _cachedKey = key;
        return _cachedLayout = MathLabelLayout.Create(Text, TextSize, Padding, typeface, SymbolFallback);
    }

    /// <summary>
    /// Inline math, staggered lines and glyphs outside the label's face need this renderer;
    /// everything else goes through the base geometry.
    /// </summary>
    private bool NeedsOwnLayout()
    {
        // The cheap string checks come before the per-glyph coverage scan.
        return UsesInlineMath(Text)
            || MathLabelLayout.IsStaggered(Text)
            || !MathLabelLayout.Covers(ResolveTypeface(), Text);
    }

    private SKTypeface ResolveTypeface()
    {
        // A paint that is not a SkiaPaint, or has no face, falls back to the figure typeface.
        return (Paint as SkiaPaint)?.SKTypeface ?? SectionChartTheme.FigureTypeface;
    }

    private static SKTypeface SymbolFallback => SectionChartTheme.SymbolTypeface;

    /// <summary>
    /// Whether the label text embeds $…$ inline math.
    /// </summary>
    private static bool UsesInlineMath(string text)
    {
        // Any single $, paired or not, routes the label through the math renderer.
        return text.Contains('$', StringComparison.Ordinal);
    }

    /// <summary>
    /// Anchor → draw origin, mirroring the base geometry's placement around the overall
    /// label box.
    /// </summary>
    private static float AlignmentOffset(Align align, float extent)
        => align switch
        {
            Align.End => -extent,
            Align.Middle => -extent * 0.5f,
            _ => 0f
        };

    private readonly record struct LayoutKey(
        string Text,
        float TextSize,
        Padding Padding,
        SKTypeface Typeface,
        SKTypeface Fallback);
}
