/*
 * Builds LaTeX fragments: an upright subscript and base-ten notation from an exponent string.
 */
namespace BeamEC2.Utilities.Extensions;
public static class StringMixins {
    /// <summary>
    /// "Ed" gives "_{\mathrm{Ed}}".
    /// </summary>
    public static string Sub(this string @this) => "_{\\mathrm{" + @this + "}}";

    public static string ToLatexEngineeringNotation(this string @this) {
        // The input must contain a lowercase 'e'; "1.5e-03" gives "1.5 \cdot 10^{ -3 }", because
        // int.Parse drops the leading zeros.
        var parts = @this.Split('e');
        var exponent = int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
        return parts[0] + " \\cdot 10^{ " + exponent + " }";
    }
}
