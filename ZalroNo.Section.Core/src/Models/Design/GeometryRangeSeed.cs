using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Design;

/// Where an ungiven search range starts, read off the section as it is drawn.
public static class GeometryRangeSeed
{
    /// How many grid steps either side of the drawn size the seeded range straddles. Seven
    /// candidates around what was drawn; the lower end never falls under one grid step.
    public const int StepsEitherSide = 3;

    /// <summary>
    /// The range a drawn size seeds a search from, grid-snapped, or <c>null</c> where the
    /// drawn size is not a positive finite number.
    /// </summary>
    public static (double MinWidth_mm, double MaxWidth_mm)? Around(double drawn_mm)
    {
        // NaN, infinities, zero and negative sizes are all turned away before any rounding.
        if (!double.IsFinite(drawn_mm) || drawn_mm <= 0)
        {
            return null;
        }

        // Math.Round sends midpoints to the even step, so 425 gives 400 and 475 gives 500. A
        // positive size under 25 rounds to zero.
        var drawn = Math.Round(drawn_mm / GeometryAxisRestriction.GridStep_mm) * GeometryAxisRestriction.GridStep_mm;

        // For example, 450 gives 300-600 and 100 gives 50-250. The floor of one grid step keeps a
        // small or zero-rounded size searchable.
        return (
            MinWidth_mm: Math.Max(GeometryAxisRestriction.GridStep_mm, drawn - StepsEitherSide * GeometryAxisRestriction.GridStep_mm),
            MaxWidth_mm: drawn + StepsEitherSide * GeometryAxisRestriction.GridStep_mm);
    }

    /// <summary>
    /// The outer width and height a drawn section gives, or <c>null</c> for a shape that
    /// gives none.
    /// </summary>
    /// <remarks>
    /// A T-section's height is its flange thickness plus its web depth.
    /// </remarks>
    public static (double Width_mm, double Height_mm)? DrawnSize(GeometryState geometry)
    {
        // An inverted T reports the same outer size as an upright one.
        return geometry.Match<(double, double)?>(
            rectangular: r => (r.Width, r.Height),
            circular: _ => null,
            tSection: t => (t.FlangeWidth, t.FlangeThickness + t.WebDepth),
            invertedT: t => (t.FlangeWidth, t.FlangeThickness + t.WebDepth),
            slabStrip: _ => null,
            iGirder: _ => null,
            hollowCore: _ => null,
            customOutline: _ => null);
    }
}
