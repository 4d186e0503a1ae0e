using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Geometry.Shapes;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;



/// <summary>
/// Provides utility methods for generating strand patterns within sections.
/// </summary>
public static class StrandPlacement
{
    /// <summary>
    /// Creates a horizontal line of strands.
    /// </summary>
    /// <param name="count">The number of strands.</param>
    /// <param name="spacing">The center-to-center distance between strands.</param>
    /// <param name="centerX">The horizontal center of the strand row.</param>
    /// <param name="yPosition">The vertical position of the strand row.</param>
    /// <param name="individualStrandArea">The cross-sectional area of each individual strand.</param>
    /// <param name="strandMaterial">The material of the strands.</param>
    /// <param name="discretizationPoints">The number of discretization points per strand.</param>
    /// <returns>An enumerable sequence of CPGeom objects representing the strands.</returns>
    public static IEnumerable<CPGeom> CreateStrandRow(
        int count,
        Length spacing,
        Length centerX,
        Length yPosition,
        Area individualStrandArea,
        Material strandMaterial,
        int discretizationPoints = 4)
    {
        // This is an iterator, so the count check and the diameter calculation run only when
        // enumeration starts, not at the call.
        if (count <= 0) throw new ArgumentException("Count must be positive", nameof(count));

        var diameter = SectionFactory.CalculateBarDiameter(individualStrandArea, discretizationPoints);
        // This centres the row on centerX. For example, count 4 at 50 mm spacing around 0 gives
        // startX = -75 mm and strands at -75, -25, 25 and 75 mm. A count of 1 puts the single
        // strand at centerX.
        var startX = centerX - (spacing * (count - 1) / 2);

        for (var i = 0; i < count; i++)
        {
            var x = startX + (i * spacing);
            yield return CircularGeometry.Create(diameter, strandMaterial, discretizationPoints)
                .ShiftSection(x, yPosition);
        }
    }

    /// <summary>
    /// Creates a symmetric set of strands placed in pairs around a center line (x=0) before shifting.
    /// </summary>
    /// <param name="totalCount">The total number of strands (must be even).</param>
    /// <param name="spacing">The distance between the innermost pairs and adjacent pairs.</param>
    /// <param name="centerX">The horizontal center where the dual rows are positioned.</param>
    /// <param name="yPosition">The vertical position.</param>
    /// <param name="individualStrandArea">Area of each strand.</param>
    /// <param name="strandMaterial">Strand material.</param>
    /// <param name="discretizationPoints">Discretization points.</param>
    /// <returns>An enumerable sequence of CPGeom objects representing the strands.</returns>
    public static IEnumerable<CPGeom> CreateSymmetricStrands(
        int totalCount,
        Length spacing,
        Length centerX,
        Length yPosition,
        Area individualStrandArea,
        Material strandMaterial,
        int discretizationPoints = 4)
    {
        // The check is deferred until first enumeration, as in CreateStrandRow. Odd counts are
        // rejected because every step yields a mirrored pair.
        if (totalCount <= 0 || totalCount % 2 != 0) throw new ArgumentException("Total count must be positive and even for symmetric placement", nameof(totalCount));

        var diameter = SectionFactory.CalculateBarDiameter(individualStrandArea, discretizationPoints);
        var pairsCount = totalCount / 2;

        for (var i = 0; i < pairsCount; i++)
        {
            // Half-spacing offsets keep all strands evenly spaced. At 100 mm spacing the offsets
            // are 50, 150 and 250 mm, so the innermost pair is 100 mm apart. The positions match
            // CreateStrandRow, but the order runs from the inner pair outward, left strand before
            // right.
            var offset = spacing * (i + 0.5);

            yield return CircularGeometry.Create(diameter, strandMaterial, discretizationPoints)
                .ShiftSection(centerX - offset, yPosition);

            yield return CircularGeometry.Create(diameter, strandMaterial, discretizationPoints)
                .ShiftSection(centerX + offset, yPosition);
        }
    }

    /// <summary>
    /// Creates a rectangular grid of strands.
    /// </summary>
    /// <param name="rows">Number of horizontal rows.</param>
    /// <param name="columns">Number of vertical columns.</param>
    /// <param name="rowSpacing">Vertical spacing between row centers.</param>
    /// <param name="columnSpacing">Horizontal spacing between column centers.</param>
    /// <param name="centerX">Center of the entire grid.</param>
    /// <param name="bottomY">Y-position of the bottom row.</param>
    /// <param name="individualStrandArea">Area of each strand.</param>
    /// <param name="strandMaterial">Strand material.</param>
    /// <param name="discretizationPoints">Discretization points.</param>
    /// <returns>An enumerable sequence of CPGeom objects representing the strands.</returns>
    public static IEnumerable<CPGeom> CreateStrandGrid(
        int rows,
        int columns,
        Length rowSpacing,
        Length columnSpacing,
        Length centerX,
        Length bottomY,
        Area individualStrandArea,
        Material strandMaterial,
        int discretizationPoints = 4)
    {
        // This check is also deferred to enumeration. CreateStrandRow checks columns again for
        // every row.
        if (rows <= 0 || columns <= 0) throw new ArgumentException("Rows and columns must be positive");

        for (var row = 0; row < rows; row++)
        {
            // Rows step from bottomY by rowSpacing. With bottomY 50 mm, spacing 50 mm and 3 rows,
            // the rows sit at 50, 100 and 150 mm.
            var currentY = bottomY + (row * rowSpacing);

            foreach (var strand in CreateStrandRow(
                columns,
                columnSpacing,
                centerX,
                currentY,
                individualStrandArea,
                strandMaterial,
                discretizationPoints))
            {
                yield return strand;
            }
        }
    }

    /// <summary>
    /// Creates a custom pattern of strands from a sequence of coordinates.
    /// </summary>
    /// <param name="positions">An enumerable collection of (X, Y) tuples representing strand centers.</param>
    /// <param name="individualStrandArea">The cross-sectional area of each individual strand.</param>
    /// <param name="strandMaterial">The material of the strands.</param>
    /// <param name="discretizationPoints">The number of discretization points per strand.</param>
    /// <returns>An enumerable sequence of CPGeom objects representing the strands at specified coordinates.</returns>
    public static IEnumerable<CPGeom> CreateCustomPattern(
        IEnumerable<(Length X, Length Y)> positions,
        Area individualStrandArea,
        Material strandMaterial,
        int discretizationPoints = 4)
    {
        // The diameter is computed once and shared by every strand. An empty positions sequence
        // yields nothing, and positions is re-enumerated each time the result is enumerated.
        var diameter = SectionFactory.CalculateBarDiameter(individualStrandArea, discretizationPoints);

        foreach (var (x, y) in positions)
        {
            yield return CircularGeometry.Create(diameter, strandMaterial, discretizationPoints)
                .ShiftSection(x, y);
        }
    }
}
