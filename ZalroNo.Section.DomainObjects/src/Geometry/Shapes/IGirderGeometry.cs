/*
 * Builds one of six fixed I-girder cross-sections as a polygon paired with a material. Create
 * hands the type number to GetIGirderCoordinates, whose switch picks a per-type method. Each of
 * those methods computes the same thirteen-entry outline from its own set of dimension values.
 * Every outline is symmetric about x = height / 2, puts the bottom flange between x = 0 and x =
 * height, and stacks bottom flange, bottom taper, web, top taper and top flange upward from y = 0.
 * No state is shared, and every call builds a fresh coordinate array.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

/// <summary>
/// An I-girder profile, its bottom flange resting on the x axis from x = 0, modelled as a closed
/// exterior ring.
/// </summary>
/// <remarks>
/// <see cref="Create"/> takes a <c>girderType</c> selecting one of the six profile
/// coordinate sets.
/// </remarks>
public sealed class IGirderGeometry : CPGeom
{
    /// <summary>
    /// Private, so instances come only from Create with one of the fixed profiles.
    /// </summary>
    private IGirderGeometry(Polygon polygon, Material material) : base(polygon, material) { }

    /// <summary>
    /// girderType is a plain number from 1 to 6. No validation happens here; an unsupported value
    /// is rejected by the switch in GetIGirderCoordinates.
    /// </summary>
    public static IGirderGeometry Create(int girderType, Material material)
    {
        // The coordinate array ends with a repeat of its first entry, which the LinearRing needs
        // to be a closed ring.
        return new IGirderGeometry(new Polygon(new LinearRing(GetIGirderCoordinates(girderType))), material);
    }

    /// <summary>
    /// Any value other than 1 to 6, including 0 and negatives, throws ArgumentException before any
    /// polygon or ring is built.
    /// </summary>
    private static Coordinate[] GetIGirderCoordinates(int girderType) => girderType switch
    {
        1 => GetType1Coordinates(),
        2 => GetType2Coordinates(),
        3 => GetType3Coordinates(),
        4 => GetType4Coordinates(),
        5 => GetType5Coordinates(),
        6 => GetType6Coordinates(),
        _ => throw new ArgumentException($"Unsupported girder type: {girderType}")
    };

    /// <summary>
    /// Worked for type 1: totalHeight = 0.10 + 0.04 + 0.42 + 0.09 + 0.10 = 0.75 and halfWidth =
    /// 0.15. That gives a top flange from x = 0.05 to 0.25, a web from x = 0.09 to 0.21 between y =
    /// 0.19 and y = 0.61, and a bottom flange from x = 0 to 0.30.
    /// </summary>
    private static Coordinate[] GetType1Coordinates()
    {
        // `width` is the top flange's full width and taperWidth is the web's width. `height` is
        // not a vertical size: it is the bottom flange's full width.
        var width = 0.20;
        var height = 0.30;
        double taperWidth = 0.12;
        var flangeHeight = 0.10;
        var topFlangeTaperHeight = 0.04;
        var webHeight = 0.42;
        var bottomFlangeTaperHeight = 0.09;
        var bottomFlangeHeight = 0.10;
        // The five vertical parts stack without overlap, so their sum is the top edge's y. The
        // web's sides run from bottomFlangeHeight + bottomFlangeTaperHeight up to totalHeight −
        // flangeHeight − topFlangeTaperHeight, a span of exactly webHeight.
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        // Horizontal inset from the top flange's edge to the web's side, the same on both sides.
        // For type 1 this is (0.20 − 0.12) / 2 = 0.04.
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        // halfWidth is the x of the section's centre line, not half of `width`. Taking height / 2
        // places the bottom flange's left corner at x = 0, so every vertex has x ≥ 0.
        var halfWidth = height / 2.0;
        // Vertices run clockwise from the top-right corner. They go down the right flange edge,
        // slope in along the top taper to the web, run down the web, and slope out along the
        // bottom taper. They then go round the bottom flange and up the left side in mirror order,
        // and the last entry repeats the first.
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }

    // Same parametric I-profile with different dimension sets.

    private static Coordinate[] GetType2Coordinates()
    {
        // Worked for type 2: totalHeight = 0.9, halfWidth = 0.225 and the inset is (0.35 − 0.15) /
        // 2 = 0.10. That gives a top flange from x = 0.05 to 0.40, a web from x = 0.15 to 0.30
        // between y = 0.25 and y = 0.70, and a bottom flange from x = 0 to 0.45.
        var width = 0.35;
        var height = 0.45;
        var taperWidth = 0.15;
        var flangeHeight = 0.1;
        var topFlangeTaperHeight = 0.1;
        var webHeight = 0.45;
        var bottomFlangeTaperHeight = 0.15;
        var bottomFlangeHeight = 0.1;
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        var halfWidth = height / 2.0;
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }

    private static Coordinate[] GetType3Coordinates()
    {
        // Worked for type 3: totalHeight = 1.15, halfWidth = 0.25 and the inset is 0.15. That
        // gives a top flange from x = 0.025 to 0.475, a web from x = 0.175 to 0.325 between y =
        // 0.325 and y = 0.87, and a bottom flange from x = 0 to 0.5.
        var width = 0.45;
        var height = 0.5;
        var taperWidth = 0.15;
        var flangeHeight = 0.13;
        var topFlangeTaperHeight = 0.15;
        var webHeight = 0.545;
        var bottomFlangeTaperHeight = 0.175;
        var bottomFlangeHeight = 0.15;
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        var halfWidth = height / 2.0;
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }

    private static Coordinate[] GetType4Coordinates()
    {
        // Worked for type 4: totalHeight = 1.40, halfWidth = 0.325 and the inset is 0.175. That
        // gives a top flange from x = 0.075 to 0.575, a web from x = 0.25 to 0.40 between y =
        // 0.425 and y = 1.075, and a bottom flange from x = 0 to 0.65.
        var width = 0.5;
        var height = 0.65;
        var taperWidth = 0.15;
        var flangeHeight = 0.15;
        var topFlangeTaperHeight = 0.175;
        var webHeight = 0.65;
        var bottomFlangeTaperHeight = 0.25;
        var bottomFlangeHeight = 0.175;
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        var halfWidth = height / 2.0;
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }

    private static Coordinate[] GetType5Coordinates()
    {
        var width = 0.5;
        var height = 0.65;
        var taperWidth = 0.15;
        var flangeHeight = 0.15;
        var topFlangeTaperHeight = 0.175;
        // Types 4, 5 and 6 share every value except webHeight (0.65, 0.75, 0.85), so their flanges
        // and widths match. Only the web lengthens, giving totalHeight 1.40, 1.50 and 1.60.
        var webHeight = 0.75;
        var bottomFlangeTaperHeight = 0.25;
        var bottomFlangeHeight = 0.175;
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        var halfWidth = height / 2.0;
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }

    private static Coordinate[] GetType6Coordinates()
    {
        var width = 0.5;
        var height = 0.65;
        var taperWidth = 0.15;
        var flangeHeight = 0.15;
        var topFlangeTaperHeight = 0.175;
        // With this web the top edge sits at y = 1.60 and the web's sides run from y = 0.425 to y
        // = 1.275.
        var webHeight = 0.85;
        var bottomFlangeTaperHeight = 0.25;
        var bottomFlangeHeight = 0.175;
        var totalHeight = flangeHeight + topFlangeTaperHeight + webHeight + bottomFlangeTaperHeight + bottomFlangeHeight;
        var taperHorizontalOffset = (width - taperWidth) / 2.0;
        var halfWidth = height / 2.0;
        return
        [
            new Coordinate(halfWidth + width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth + width / 2.0 - taperHorizontalOffset,
                bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth + height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth + height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, 0.0),
            new Coordinate(halfWidth - height / 2.0, bottomFlangeHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, bottomFlangeHeight + bottomFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0 + taperHorizontalOffset, totalHeight - flangeHeight - topFlangeTaperHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight - flangeHeight),
            new Coordinate(halfWidth - width / 2.0, totalHeight),
            new Coordinate(halfWidth + width / 2.0, totalHeight)
        ];
    }
}
