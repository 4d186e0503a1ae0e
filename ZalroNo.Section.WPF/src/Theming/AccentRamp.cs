using ZalroNo.UI.Theming;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>The product accent ramp and the accent roles built from it.</summary>
/// <remarks>
/// Stop 600 is the fill in both themes. The dark theme takes its text, mark
/// and stroke from the lighter stops.
/// </remarks>
public static class AccentRamp
{
    /// <summary>Whether the current theme is dark.</summary>
    public static bool IsDark { get; private set; }

    /// <summary>
    /// Switch the accent to the light or dark roles of the active design
    /// accent. Called on theme change and once at start-up.
    /// </summary>
    public static void Apply(bool isDark)
    {
        IsDark = isDark;
        // This reads DesignVariant.Accent, so an active variant's accent replaces the product's.
        // It is also the first read of DesignVariant.Active, so a variant-resolution error
        // surfaces here. Until Apply runs, Current holds the product's light roles whatever
        // variant is active.
        Current = isDark ? DesignVariant.Accent.Dark : DesignVariant.Accent.Light;
    }

    // The ramp.
    public static readonly Color Accent50 = Color.FromRgb(0xFA, 0xF1, 0xF7);
    public static readonly Color Accent100 = Color.FromRgb(0xF1, 0xD3, 0xE5);
    public static readonly Color Accent200 = Color.FromRgb(0xE8, 0xB5, 0xD4);
    public static readonly Color Accent300 = Color.FromRgb(0xD9, 0x81, 0xB6);
    public static readonly Color Accent400 = Color.FromRgb(0xBE, 0x39, 0x8F);
    public static readonly Color Accent500 = Color.FromRgb(0x96, 0x2D, 0x71);
    public static readonly Color Accent600 = Color.FromRgb(0x81, 0x27, 0x61);
    public static readonly Color Accent700 = Color.FromRgb(0x6E, 0x21, 0x52);
    public static readonly Color Accent800 = Color.FromRgb(0x52, 0x17, 0x3D);
    public static readonly Color Accent900 = Color.FromRgb(0x37, 0x0F, 0x28);

    // Selection is drawn on a neutral surface rather than in the accent.
    public static readonly Color SelectionFillLight = Color.FromRgb(0xD6, 0xD2, 0xC9);
    public static readonly Color SelectionFillDark = Color.FromRgb(0x42, 0x3C, 0x32);
    public static readonly Color SelectionTextLight = Color.FromRgb(0x1A, 0x17, 0x13);
    /// <summary>
    /// Static fields initialise in textual order. The ramp and selection colours must therefore
    /// stay above Accent, which reads them; below it they would still hold their default value when
    /// the roles are built.
    /// </summary>
    public static readonly Color SelectionTextDark = Color.FromRgb(0xED, 0xE7, 0xDA);

    /// <summary>The product accent roles, light and dark.</summary>
    public static readonly ProductAccent Accent = new(
        Light: new AccentRoles(
            Mark: Accent600, MarkPressed: Accent500, Tint: Accent700,
            AccentText: Accent600, MarkHover: Accent500, SelectedFill: SelectionFillLight, SelectedText: SelectionTextLight,
            Stroke: Accent500),
        Dark: new AccentRoles(
            Mark: Accent600, MarkPressed: Accent500, Tint: Accent700,
            AccentText: Accent200, MarkHover: Accent300, SelectedFill: SelectionFillDark, SelectedText: SelectionTextDark,
            Stroke: Accent400));

    /// <summary>The accent for the current theme.</summary>
    public static AccentRoles Current { get; private set; } = Accent.Light;
}
