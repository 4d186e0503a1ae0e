/*
 * Holds the fixed labels and the sentence that report a cross-section reduced to the cover of its
 * closed links. Every number in the sentence is formatted through DisplayFormat with the invariant
 * culture, so the output does not change with the machine's locale.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using System.Globalization;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

/// <summary>Display strings introduced when a cross-section is reduced to its links.</summary>
public static class TorsionSpallingCopy
{
    public const string CoverToLinks = "The least clear cover to the closed link.";
    public const string ReducedCoverDescription = "Reduced cover to the links";
    public const string ReducedWidth = "Width of the reduced cross-section";
    public const string ReducedHeight = "Height of the reduced cross-section";
    public const string ReducedArea = "Area of the reduced cross-section";
    public const string ReducedPerimeter = "Outer perimeter of the reduced cross-section";

    /// <summary>
    /// Doubled braces in the interpolated strings produce literal braces in the math text. The
    /// ratio is formatted against its limit, and the cover is shown in millimetres.
    /// </summary>
    public static string SectionReduced(double aspectRatio, double aspectRatioLimit, Length cover)
        => $"The cover $c$ = {DisplayFormat.AsCheckLength(cover.Millimeters, CultureInfo.InvariantCulture)} mm exceeds this and "
           + $"$b_{{max}}/b_{{min}}$ = {DisplayFormat.AsCoefficientAgainst(aspectRatio, aspectRatioLimit, CultureInfo.InvariantCulture)} < "
           + $"{DisplayFormat.AsCoefficient(aspectRatioLimit, CultureInfo.InvariantCulture)}, so the torsion resistance is taken on the section "
           + $"reduced to this cover.";
}
