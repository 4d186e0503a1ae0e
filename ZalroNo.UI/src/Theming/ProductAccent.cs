/*
 * Pairs light and dark accent role bundles, supplies one sample set of gray-violet RGB tones, and
 * picks a bundle by theme.
 */
using System.Windows.Media;

namespace ZalroNo.UI.Theming;

public sealed record ProductAccent (AccentRoles Light, AccentRoles Dark)
{
    /// <summary>
    /// The three mark colors are identical in both modes; in dark mode the text, stroke and tint
    /// are lighter and the selected fill is darker.
    /// </summary>
    public static ProductAccent Sample { get; } = new(
        Light: new(
            Mark: Slate(91, 87, 100),          MarkHover: Slate(110, 106, 120),      MarkPressed: Slate(71, 67, 81),
            AccentText: Slate(74, 70, 83),                                           Stroke: Slate(110, 106, 120),
                                               SelectedFill: Slate(226, 224, 230),   SelectedText: Slate(74, 70, 83),
                                               Tint: Slate(91, 87, 100)),
        Dark: new(
            Mark: Slate(91, 87, 100),          MarkHover: Slate(110, 106, 120),      MarkPressed: Slate(71, 67, 81),
            AccentText: Slate(181, 177, 190),                                        Stroke: Slate(139, 135, 150),
                                               SelectedFill: Slate(58, 55, 64),      SelectedText: Slate(181, 177, 190),
                                               Tint: Slate(139, 135, 150)));

    /// <summary>The role bundle for the active theme.</summary>
    public AccentRoles For(ApplicationTheme theme) => theme == ApplicationTheme.Dark ? Dark : Light;

    /// <summary>
    /// Color.FromRgb gives an opaque color, so alpha is always 255.
    /// </summary>
    static Color Slate(byte r, byte g, byte b) => Color.FromRgb(r, g, b);
}
