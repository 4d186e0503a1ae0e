using System;
using System.Windows;
using ZalroNo.Section.DomainObjects;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Natural (square-pixel, uniformly scaled) size math for the Section preview card.
/// The preview has NO fixed size: its card is sized so the drawing gets its own
/// width:height ratio, bounded by a min and a max. Pure static helpers — no WPF
/// visual tree — so the geometry is unit-testable.
/// </summary>
internal static class SectionPreviewNaturalSize
{
    /// <summary>
    /// Fixed chrome around the drawing box.
    /// </summary>
    private const double ChromePx = 26d;

    /// <summary>
    /// Breathing room between the drawing's bounding box and the card edge while
    /// dimensions are shown, so the dimension labels have space on each side.
    /// </summary>
    private const double DimensionHaloPx = 40d;

    /// <summary>Drawing-box edge margin when dimensions are hidden (8px per side).</summary>
    private const double BreathingMarginPx = 8d;

    /// <summary>
    /// Fits a width:height <paramref name="aspect"/> drawing into
    /// <paramref name="maxBox"/> (the largest drawing box the surface offers) without
    /// distorting it, returning the whole card's size (drawing box plus chrome). A
    /// drawing wider than <paramref name="maxBox"/> takes the full width and shrinks in
    /// height instead; an unknown/empty aspect falls back to <paramref name="maxBox"/>.
    /// The result is clamped between <paramref name="minBox"/> and <paramref name="maxBox"/>.
    /// </summary>
    internal static Size AspectFittedBox(
        double aspect,
        bool showDimensions,
        Size minBox,
        Size maxBox)
    {
        // Margin counts on both sides: 26 + 2*40 = 106 with dimensions, 26 + 2*8 = 42 without.
        var chrome = ChromePx + (2d * (showDimensions ? DimensionHaloPx : BreathingMarginPx));
        double availableWidth = maxBox.Width - chrome;
        double availableHeight = maxBox.Height - chrome;
        // NaN needs its own test because NaN <= 0 is false. When the chrome leaves no room, maxBox
        // is returned unclamped.
        if (aspect <= 0d || double.IsNaN(aspect) || availableWidth <= 0d || availableHeight <= 0d)
        {
            return maxBox;
        }

        // Fill the available height first, then narrow if too wide. With max 400x300 and no
        // dimensions, the space is 358x258; aspect 2 gives width 516, so width 358, height 179,
        // card 400x221.
        double boxWidth = availableHeight * aspect;
        double boxHeight = availableHeight;
        if (boxWidth > availableWidth)
        {
            boxWidth = availableWidth;
            boxHeight = availableWidth / aspect;
        }

        // Math.Clamp throws when a minimum exceeds its maximum, so minBox must not exceed maxBox
        // on either axis.
        return new Size(
            Math.Clamp(boxWidth + chrome, minBox.Width, maxBox.Width),
            Math.Clamp(boxHeight + chrome, minBox.Height, maxBox.Height));
    }
}
