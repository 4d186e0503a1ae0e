using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// The interaction diagrams' own colours, held as constants rather than
/// theme resources.
/// </summary>
public static class Interaction3DPalette
{
    /// <summary>The reference capacity surface.</summary>
    public static readonly Color Capacity = Color.FromRgb(0x76, 0x2D, 0x76);

    /// <summary>The capacity hue for a dark background.</summary>
    public static readonly Color CapacityOnDark = Color.FromRgb(0xCB, 0x85, 0xCC);

    /// <summary>The 50% surface fill in the capacity hue.</summary>
    public static readonly Color SurfaceFill = Color.FromArgb(0x80, Capacity.R, Capacity.G, Capacity.B);

    /// <summary>The reference wireframe.</summary>
    public static readonly Color Wireframe = Color.FromRgb(0x64, 0x26, 0x64);

    /// <summary>The ratio plane.</summary>
    public static readonly Color Slice = Color.FromRgb(0xAE, 0x42, 0xAE);

    /// <summary>
    /// Axis line colours.
    /// </summary>
    public static readonly Color AxisX = Color.FromRgb(0xCC, 0x33, 0x33);
    /// <summary>
    /// All members here are fixed colours, so a theme change leaves them as they are; only Capacity
    /// has a separate dark-background form. SurfaceFill copies Capacity's channels at alpha 0x80
    /// (128 of 255) and, as a static initialiser, must stay below Capacity.
    /// </summary>
    public static readonly Color AxisY = Color.FromRgb(0x33, 0xCC, 0x33);
    public static readonly Color AxisZ = Color.FromRgb(0x33, 0x66, 0xCC);

    /// <summary>Axis labels.</summary>
    public static readonly Color AxisLabel = Color.FromRgb(0x80, 0x80, 0x80);

    /// <summary>The translucent grid line.</summary>
    public static readonly Color GridLine = Color.FromArgb(0x18, 0x80, 0x80, 0x80);
}
