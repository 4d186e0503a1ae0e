using System.Windows.Media;

namespace ZalroNo.UI;

/// <summary>
/// ZalroNo brand color constants.
/// All values are read-only and safe to share across windows and controls.
/// </summary>
public static class BrandColors
{
    /// <summary>Primary brand purple — rgb(128,0,128). Use for accent buttons, borders, links.</summary>
    public static readonly Color Primary = Color.FromRgb(128, 0, 128);

    /// <summary>Lighter purple for hover/highlight states.</summary>
    public static readonly Color PrimaryLight = Color.FromRgb(155, 77, 155);

    /// <summary>Darker purple for pressed/focus states.</summary>
    public static readonly Color PrimaryDark = Color.FromRgb(92, 0, 92);

    /// <summary>10% opacity purple for selected/hover subtle states on light background.</summary>
    public static readonly Color PrimarySubtleLight = Color.FromArgb(26, 128, 0, 128);

    /// <summary>15% opacity purple for selected/hover subtle states on dark background.</summary>
    public static readonly Color PrimarySubtleDark = Color.FromArgb(38, 128, 0, 128);

    /// <summary>Neutral gray — rgb(147,144,147). Use for secondary text and defaults.</summary>
    public static readonly Color Neutral = Color.FromRgb(147, 144, 147);

    /// <summary>Success green — rgb(16,124,16). Use for passing checks, valid states.</summary>
    public static readonly Color Success = Color.FromRgb(16, 124, 16);

    /// <summary>Warning orange — rgb(255,140,0). Use for warnings, cautions.</summary>
    public static readonly Color Warning = Color.FromRgb(255, 140, 0);

    /// <summary>Error red — rgb(209,52,56). Use for errors, failing checks.</summary>
    public static readonly Color Error = Color.FromRgb(209, 52, 56);

    /// <summary>Info blue — rgb(0,120,212). Use for informational messages.</summary>
    public static readonly Color Info = Color.FromRgb(0, 120, 212);
}
