/*
 * Builds prestressing strand and duct geometry for a section from a layout pattern, a per-strand
 * area and a material. The two factories differ only in how the per-strand area is found: derived
 * from a target force and the strand's prestress stress, or given directly. CreateStrands picks a
 * StrandPlacement routine by the concrete layout type. CreateDucts hands off to the optional duct
 * configuration. Each layout subtype reports its own StrandCount, which the force-based factory
 * divides by.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// Configuration for PT strands in a prestressed section
/// </summary>
public record StrandConfig(
    StrandLayout Layout,
    UnitsNet.Area IndividualStrandArea,
    Material StrandMaterial,
    bool IsBonded = true,
    DuctConfig? DuctConfig = null,
    int DiscretizationPoints = 4)
{
    /// <summary>
    /// Create strands by target force
    /// </summary>
    public static StrandConfig ByTargetForce(
        Force targetForce,
        Material strandMaterial,
        StrandLayout layout,
        bool isBonded = true,
        DuctConfig? ductConfig = null,
        int discretizationPoints = 4)
    {
        // Only a SteelStrand exposes PrestressStress, which the area derivation below needs, so
        // any other material is rejected before any arithmetic runs.
        if (strandMaterial is not SteelStrand strand)
            throw new ArgumentException("Strand material must be SteelStrand", nameof(strandMaterial));

        // Total area is force over stress, shared equally among strands. For example, 1,000 kN at
        // 1,000 MPa gives 1e6 N / 1e9 Pa = 0.001 m² = 1,000 mm², which is 100 mm² per strand for
        // 10 strands.
        var individualStrandArea = Area.FromSquareMeters(targetForce.Newtons / strand.PrestressStress.Pascals) / layout.StrandCount;

        return new StrandConfig(
            layout,
            individualStrandArea,
            strandMaterial,
            isBonded,
            ductConfig,
            discretizationPoints);
    }

    /// <summary>
    /// Create strands by individual strand area
    /// </summary>
    public static StrandConfig ByIndividualArea(
        UnitsNet.Area individualStrandArea,
        Material strandMaterial,
        StrandLayout layout,
        bool isBonded = true,
        DuctConfig? ductConfig = null,
        int discretizationPoints = 4)
    {
        // Unlike ByTargetForce, this factory does not check the material type, so any Material is
        // stored as given.
        return new StrandConfig(
            layout,
            individualStrandArea,
            strandMaterial,
            isBonded,
            ductConfig,
            discretizationPoints);
    }

    /// <summary>
    /// Create strands geometry
    /// </summary>
    public IEnumerable<CPGeom> CreateStrands()
    {
        // The concrete layout record type selects the placement routine, and any layout type not
        // listed here throws NotSupportedException.
        return Layout switch
        {
            StrandRowLayout rowPlacement => StrandPlacement.CreateStrandRow(
                rowPlacement.Count,
                rowPlacement.Spacing,
                rowPlacement.CenterX,
                rowPlacement.YPosition,
                IndividualStrandArea,
                StrandMaterial,
                DiscretizationPoints),

            StrandGridLayout gridPlacement => StrandPlacement.CreateStrandGrid(
                gridPlacement.Rows,
                gridPlacement.Columns,
                gridPlacement.RowSpacing,
                gridPlacement.ColumnSpacing,
                gridPlacement.CenterX,
                gridPlacement.BottomY,
                IndividualStrandArea,
                StrandMaterial,
                DiscretizationPoints),

            SymmetricStrandLayout symPlacement => StrandPlacement.CreateSymmetricStrands(
                symPlacement.TotalCount,
                symPlacement.Spacing,
                symPlacement.CenterX,
                symPlacement.YPosition,
                IndividualStrandArea,
                StrandMaterial,
                DiscretizationPoints),

            CustomStrandLayout customPlacement => StrandPlacement.CreateCustomPattern(
                customPlacement.Positions,
                IndividualStrandArea,
                StrandMaterial,
                DiscretizationPoints),

            _ => throw new NotSupportedException($"Strand layout type {Layout.GetType().Name} is not supported")
        };
    }

    /// <summary>
    /// Create ducts geometry
    /// </summary>
    public IReadOnlyList<CPGeom> CreateDucts(Material ductMaterial)
    {
        // With no duct configuration an empty list is returned, and ductMaterial then goes unused.
        return DuctConfig?.Voids(ductMaterial, DiscretizationPoints) ?? [];
    }
}

/// <summary>Abstract base for strand layout patterns</summary>
public abstract record StrandLayout
{
    /// <summary>
    /// ByTargetForce divides the total derived area by this value to get the area of one strand.
    /// </summary>
    public abstract int StrandCount { get; }
}

/// <summary>Linear row layout pattern for strands</summary>
public record StrandRowLayout(
    int Count,
    Length Spacing,
    Length CenterX,
    Length YPosition) : StrandLayout
{
    public override int StrandCount => Count;
}
