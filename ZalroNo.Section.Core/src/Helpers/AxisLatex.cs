using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Axis-letter subscripts (V_x / V_y) from the active convention, for LaTeX formulas.
/// Moment design-value labels (M_Ed / M_Rd) come from <see cref="MomentAxisLatex"/> in the
/// Eurocode2 code.
/// </summary>
public static class AxisLatex
{
    /// <summary>
    /// Doubled braces in the verbatim interpolated strings below print single braces. With
    /// subscript "z", VerticalShear gives V_{\mathrm{z}} and VerticalVEd gives V_{\mathrm{Ed},z},
    /// with the axis letter left outside \mathrm.
    /// </summary>
    public static string VerticalAxisSubscript(CoordinateConvention c) => DisplayAxes.For(c).Vertical.Subscript;
    public static string HorizontalAxisSubscript(CoordinateConvention c) => DisplayAxes.For(c).Horizontal.Subscript;

    /// <summary>The vertical-bending shear force as LaTeX — "V_{\mathrm{z}}".</summary>
    public static string VerticalShear(CoordinateConvention c) => $@"V_{{\mathrm{{{VerticalAxisSubscript(c)}}}}}";
    /// <summary>The horizontal-bending shear force as LaTeX — "V_{\mathrm{y}}".</summary>
    public static string HorizontalShear(CoordinateConvention c) => $@"V_{{\mathrm{{{HorizontalAxisSubscript(c)}}}}}";

    /// <summary>The vertical-bending design shear force as LaTeX — "V_{\mathrm{Ed},z}".</summary>
    public static string VerticalVEd(CoordinateConvention c) => $@"V_{{\mathrm{{Ed}},{VerticalAxisSubscript(c)}}}";
    /// <summary>The horizontal-bending design shear force as LaTeX — "V_{\mathrm{Ed},y}".</summary>
    public static string HorizontalVEd(CoordinateConvention c) => $@"V_{{\mathrm{{Ed}},{HorizontalAxisSubscript(c)}}}";

    /// <summary>The bending moment about the <i>horizontal</i> axis as LaTeX.</summary>
    public static string HorizontalMoment(CoordinateConvention c) => $@"M_{{\mathrm{{{HorizontalAxisSubscript(c)}}}}}";
    /// <summary>The bending moment about the <i>vertical</i> axis as LaTeX.</summary>
    public static string VerticalMoment(CoordinateConvention c) => $@"M_{{\mathrm{{{VerticalAxisSubscript(c)}}}}}";

    /// <summary>
    /// These moment labels pass the convention's Letters to MomentAxisLatex rather than using the
    /// single subscripts above, so their LaTeX follows that class's format.
    /// </summary>
    public static string HorizontalMEd(CoordinateConvention c) => MomentAxisLatex.HorizontalMEd(DisplayAxes.For(c).Letters);
    public static string VerticalMEd(CoordinateConvention c) => MomentAxisLatex.VerticalMEd(DisplayAxes.For(c).Letters);
    public static string HorizontalMRd(CoordinateConvention c) => MomentAxisLatex.HorizontalMRd(DisplayAxes.For(c).Letters);
    public static string VerticalMRd(CoordinateConvention c) => MomentAxisLatex.VerticalMRd(DisplayAxes.For(c).Letters);
}
