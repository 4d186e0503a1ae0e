using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalroNo.Desktop.Markdown;
using ZalroNo.Desktop.Markup;
using LiveChartsCore.Drawing;
using SkiaSharp;

namespace ZalroNo.Section.WPF.Charts;

/// <summary>
/// One drawable text run of a typeset math label, positioned relative to the label's
/// left edge and the shared baseline.
/// </summary>
/// <param name="BaselineOffset">
/// Vertical shift of the run's own baseline relative to the label baseline: positive is a
/// subscript (below the baseline), negative is a superscript (above).
/// </param>
internal readonly record struct MathLabelRun(
    string Text,
    float X,
    float BaselineOffset,
    float TextSize,
    bool Italic,
    SKTypeface Typeface);

/// <summary>
/// The typeset geometry of a minimal-LaTeX math label. Pure data, no drawing: the measure
/// and the draw both read it, so an axis always reserves the exact size it paints.
/// </summary>
internal sealed record MathLabelLayout(
    IReadOnlyList<MathLabelRun> Runs,
    LvcSize Size,
    float Baseline)
{
    /// <summary>
    /// Subscript and superscript runs render at this fraction of their parent's size.
    /// </summary>
    internal const float ScriptScale = 0.8f;

    /// <summary>
    /// How far a subscript's baseline drops, as a fraction of full text size.
    /// </summary>
    internal const float SubscriptDropFraction = 0.18f;

    /// <summary>
    /// How far a superscript's baseline rises, as a fraction of full text size.
    /// </summary>
    internal const float SuperscriptRiseFraction = 0.34f;

    /// <summary>
    /// The leading gap inserted before a subscript or superscript run, as a fraction of
    /// full text size, so a script does not butt against the preceding glyph.
    /// </summary>
    internal const float ScriptLeadingGapFraction = 0.04f;

    /// <summary>
    /// The oblique shear applied to regular-size inline math runs.
    /// </summary>
    internal const float ItalicSkew = -0.2f;

    /// <summary>
    /// Marks a staggered label: a leading newline drops the text by one line, a trailing
    /// one keeps a line's room below it.
    /// </summary>
    internal const char DropMark = '\n';

    /// <summary>
    /// Empty markup is neither dropped nor holding a line.
    /// </summary>
    internal static bool IsDropped(string markup) => markup.Length > 0 && markup[0] == DropMark;

    internal static bool HoldsLineBelow(string markup) => markup.Length > 0 && markup[^1] == DropMark;

    internal static bool IsStaggered(string markup) => IsDropped(markup) || HoldsLineBelow(markup);

    /// <summary>
    /// Typesets minimal LaTeX markup — subscripts, superscripts and inline math — in the
    /// given face, falling back to a second face for glyphs it lacks.
    /// </summary>
    public static MathLabelLayout Create(string markup, float textSize, Padding padding, SKTypeface typeface, SKTypeface fallback)
    {
        bool dropped = IsDropped(markup);
        // A newline at both ends counts only as dropped. Either way, the extra line's height is
        // reserved once.
        bool holdsLineBelow = !dropped && HoldsLineBelow(markup);

        // Trims every leading and trailing newline, not just one.
        markup = markup.Trim(DropMark);

        var runs = new List<MathLabelRun>();
        float penX = padding.Left;
        // Starting at zero keeps the baseline inside the line box, even when every run is raised
        // or lowered.
        float minAscentExtent = 0f;
        float maxDescentExtent = 0f;

        foreach (InlineSegment segment in InlineMathParser.Parse(markup))
        {
            // Empty segments add neither a run nor a script gap.
            if (segment.Text.Length == 0)
            {
                continue;
            }

            bool scripted = segment.Style != LatexInlineStyle.Normal;
            // Example at size 12: scripts draw at 9.6, a subscript drops by 2.16, a superscript
            // rises by 4.08, and the leading gap is 0.48.
            float runTextSize = scripted ? textSize * ScriptScale : textSize;

            float baselineOffset = segment.Style switch
            {
                LatexInlineStyle.Subscript => textSize * SubscriptDropFraction,
                LatexInlineStyle.Superscript => -textSize * SuperscriptRiseFraction,
                _ => 0f
            };

            // Only regular-size math is slanted; scripts stay upright even inside math.
            bool italicMath = segment.Style == LatexInlineStyle.Normal && segment.Math;

            if (scripted)
            {
                // The gap is added once per scripted segment, before its first face run.
                penX += textSize * ScriptLeadingGapFraction;
            }

            // Glyphs the requested face lacks are drawn in the fallback face.
            foreach ((string segmentText, SKTypeface runTypeface) in SplitByCoverage(segment.Text, typeface, fallback))
            {
                using var font = CreateFont(runTypeface, runTextSize, italicMath);
                SKFontMetrics metrics = font.Metrics;
                ushort[] glyphs = font.GetGlyphs(segmentText);
                float advance = font.MeasureText(glyphs);

                // Skia ascent is negative (above the baseline) and descent is positive. Adding the
                // script shift puts both relative to the label baseline.
                float ascentExtent = baselineOffset + metrics.Ascent;
                float descentExtent = baselineOffset + metrics.Descent;
                minAscentExtent = Math.Min(minAscentExtent, ascentExtent);
                maxDescentExtent = Math.Max(maxDescentExtent, descentExtent);

                runs.Add(new MathLabelRun(
                    segmentText,
                    penX,
                    baselineOffset,
                    runTextSize,
                    italicMath,
                    runTypeface));

                penX += advance;
            }
        }

        // Example: an ascent of -11 and a descent of 3 give a line extent of 14.
        float maxLineExtent = maxDescentExtent - minAscentExtent;

        // The baseline sits below the top padding by the tallest ascent; a dropped label
        // moves down by one line.
        float baseline = padding.Top - minAscentExtent + (dropped ? maxLineExtent : 0f);
        // The width grows by whole advances only, so trailing italic overhang is not reserved.
        float width = penX + padding.Right;
        // A staggered label reserves a second line's height whether its text sits above or
        // below it, so it keeps a constant offset from the tick.
        float height = padding.Top + maxLineExtent + padding.Bottom + ((dropped || holdsLineBelow) ? maxLineExtent : 0f);

        return new MathLabelLayout(runs, new LvcSize(width, height), baseline);
    }

    /// <summary>
    /// Whether <paramref name="typeface"/> has a glyph for every character of
    /// <paramref name="text"/>.
    /// </summary>
    public static bool Covers(SKTypeface typeface, string text)
        => text.EnumerateRunes().All(rune => typeface.GetGlyph(rune.Value) != 0);

    /// <summary>
    /// Splits <paramref name="text"/> into the consecutive runs to draw, each with the
    /// face its characters come from — glyphs the requested face lacks but the fallback
    /// has are drawn in the fallback.
    /// </summary>
    private static IEnumerable<(string Text, SKTypeface Typeface)> SplitByCoverage(
        string text, SKTypeface typeface, SKTypeface fallback)
    {
        int start = 0;
        bool usesFallback = false;

        for (int i = 0; i < text.Length;)
        {
            // Decoding by rune keeps surrogate pairs in one run; consumed is at least 1, so the
            // loop always advances.
            Rune.DecodeFromUtf16(text.AsSpan(i), out Rune rune, out int consumed);
            // Glyph 0 means the face has no glyph. A character missing from both faces stays in
            // the requested face.
            bool fromFallback = typeface.GetGlyph(rune.Value) == 0
                && fallback.GetGlyph(rune.Value) != 0;

            // The i > start check avoids emitting an empty run before the first character.
            if (i > start && fromFallback != usesFallback)
            {
                yield return (text[start..i], usesFallback ? fallback : typeface);
                start = i;
            }

            usesFallback = fromFallback;
            i += consumed;
        }

        // Empty text yields no runs.
        if (start < text.Length)
        {
            yield return (text[start..], usesFallback ? fallback : typeface);
        }
    }

    /// <summary>
    /// Must match the font Draw builds per run, or measured widths will differ from what is
    /// painted.
    /// </summary>
    private static SKFont CreateFont(SKTypeface typeface, float textSize, bool italic)
        => new(typeface, textSize, 1f, italic ? ItalicSkew : 0f);
}
