using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// Status colors the figures draw with, one family per theme.
/// </summary>
/// <remarks>
/// <para><c>Failure</c> is the same red in both themes. <c>Capacity</c> reuses <c>Accent400</c>.</para>
/// </remarks>
public static class UtilizationPalette
{
    /// <summary>A neutral gray, the same in both themes.</summary>
    public static readonly Color Neutral = Color.FromRgb(0x93, 0x90, 0x93);

    /// <summary>
    /// Status colors on the light theme.
    /// </summary>
    public static readonly StatusColors LightTheme = new(
        Safe: Color.FromRgb(0x1A, 0x8F, 0x1A),
        Warning: Color.FromRgb(0xB8, 0x7C, 0x18),
        Failure: Color.FromRgb(0xD1, 0x34, 0x38),
        Info: Color.FromRgb(0x21, 0x67, 0xA1));

    /// <summary>
    /// Status colors on the dark theme, brightened for the dark grounds. <c>Failure</c> keeps the light
    /// theme's red.
    /// </summary>
    public static readonly StatusColors DarkTheme = new(
        Safe: Color.FromRgb(0x6C, 0xCB, 0x5F),
        Warning: Color.FromRgb(0xE0, 0xA4, 0x58),
        Failure: Color.FromRgb(0xD1, 0x34, 0x38),
        Info: Color.FromRgb(0x73, 0xBA, 0xEA));

    /// <summary>
    /// The capacity fill: not a status color but the absence of one, taken from <c>Accent400</c>.
    /// </summary>
    public static readonly Color Capacity = AccentRamp.Accent400;

    /// <summary>The palette the figures draw with right now.</summary>
    public static StatusColors Current { get; private set; } = LightTheme;

    /// <summary>
    /// These read Current on every access, so they follow Apply. A Color copied out earlier keeps
    /// the old theme's value. Until Apply is first called, the light palette is in effect.
    /// </summary>
    public static Color Safe => Current.Safe;
    public static Color Warning => Current.Warning;
    /// <summary>
    /// Failure is the same red in both palettes, so it does not change with Apply.
    /// </summary>
    public static Color Failure => Current.Failure;
    public static Color Info => Current.Info;

    /// <summary>
    /// Picks the palette for the light or dark theme.
    /// </summary>
    public static void Apply(bool isDark) => Current = isDark ? DarkTheme : LightTheme;

    /// <summary>
    /// Every color the chart draws with, named by the role it is painted in.
    /// </summary>
    /// <param name="Safe">The color of a passing run's number and verdict glyph.</param>
    /// <param name="Warning">The color of a run close to its limit.</param>
    /// <param name="Failure">The color of a failing run.</param>
    /// <param name="Info">The color of informational marks that carry no verdict.</param>
    public sealed record StatusColors(Color Safe, Color Warning, Color Failure, Color Info);
}
