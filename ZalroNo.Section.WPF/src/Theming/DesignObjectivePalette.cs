using ZalroNo.Section.Core.Models.Design;
using SkiaSharp;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// The row colours the design-objectives chart draws.
/// </summary>
/// <remarks>
/// The ranked objective takes the accent mark; every other objective takes a
/// blue for the current theme.
/// </remarks>
internal static class DesignObjectivePalette
{
    /// <summary>The light-theme hue for objectives other than the ranked one.</summary>
    static readonly SKColor AgainstLight = new(0x1D, 0x6F, 0xA5);

    /// <summary>
    /// The dark-theme hue for objectives other than the ranked one.
    /// </summary>
    static readonly SKColor AgainstDark = new(0x4E, 0x9B, 0xD1);

    /// <summary>The row colour for <paramref name="objective"/>.</summary>
    public static SKColor For(DesignObjective objective, DesignObjective ranked, bool isDark)
    {
        if (objective == ranked)
        {
            // The ranked row reads AccentRamp.Current, set by the last Apply. The other rows
            // follow the isDark argument instead.
            return AccentRamp.Current.Mark.AsSkColor();
        }

        return isDark ? AgainstDark : AgainstLight;
    }
}
