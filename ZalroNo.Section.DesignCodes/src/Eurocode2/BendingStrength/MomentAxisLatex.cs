/*
 * Builds LaTeX symbols for design and resisting moments by putting the section's axis letter after
 * Ed or Rd inside the subscript braces. MRd returns the cap-limited form when strands sit at their
 * anchorage cap and otherwise reuses the two ordinary Rd builders, so either way the result is a
 * (horizontal, vertical) pair.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>Where the "axis" braces go in the bending checks' axis-specific symbols.</summary>
public static class MomentAxisLatex
{
    /// <summary>
    /// Backslashes are doubled because this is a regular C# string, so for an axis letter L the
    /// text produced is M_{\mathrm{Ed},L}.
    /// </summary>
    public static string HorizontalMEd(SectionAxisLetters axes) => "M_{\\mathrm{Ed}," + axes.Horizontal + "}";
    public static string VerticalMEd(SectionAxisLetters axes) => "M_{\\mathrm{Ed}," + axes.Vertical + "}";
    public static string HorizontalMRd(SectionAxisLetters axes) => "M_{\\mathrm{Rd}," + axes.Horizontal + "}";
    public static string VerticalMRd(SectionAxisLetters axes) => "M_{\\mathrm{Rd}," + axes.Vertical + "}";

    /// <summary>Ordinary or cap-limited, about each axis, in horizontal-then-vertical order.</summary>
    public static (string Horizontal, string Vertical) MRd(BendingCalculationOptions options) =>
        options.StrandsAtTheirAnchorageCap
            ? ("M_{\\mathrm{Rd,cap}," + options.AxisLetters.Horizontal + "}",
               "M_{\\mathrm{Rd,cap}," + options.AxisLetters.Vertical + "}")
            : (HorizontalMRd(options.AxisLetters), VerticalMRd(options.AxisLetters));
}
