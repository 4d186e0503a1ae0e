using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>
/// Computes the loss-relevant stiffness basis from the section's own geometry:
/// the bonded-tendon area, the net concrete cross-section, and the concrete-only second moment.
/// </summary>
internal static class PrestressLossBasisCalculator
{
    /// <summary>
    /// Builds the loss basis from the section's gross properties, strand data and concrete-only geometry.
    /// </summary>
    /// <param name="section">The analysed section; must expose its bonded tendons and geometry.</param>
    /// <returns>A basis carrying the gross area/second moments and the tendon/net-concrete properties.</returns>
    public static PrestressLossBasis Compute(PrestressedSection section) =>
        new()
        {
            GrossArea = section.GeometricProps.Area.Value,
            GrossSecondMoment = section.GeometricProps.I_xx.Value,
            GrossSecondMomentYY = section.GeometricProps.I_yy.Value,
            GrossProductMoment = section.GeometricProps.I_xy.Value,
            StrandCentroidX = section.StrandCentroid.X,
            StrandCentroidY = section.StrandCentroid.Y,
            GrossReferenceX = section.GeometricProps.ReferencePoint.X,
            GrossReferenceY = section.GeometricProps.ReferencePoint.Y,
            TendonArea = section.StrandArea,
            NetConcreteArea = ComputeNetConcreteArea(section),
            ConcreteSecondMoment = ComputeConcreteSecondMoment(section),
            ConcreteCentroid = ComputeConcreteCentroid(section),
        };

    /// <summary>
    /// Net concrete area is the gross area less every lumped rebar and bonded strand area; with no
    /// reinforcement it equals the gross area.
    /// </summary>
    internal static Area ComputeNetConcreteArea(PrestressedSection section)
    {
        double rebarArea = section.LumpedReinforcementGeometries.Sum(x => x.Area.SquareMeters);
        double strandArea = section.BondedStrandGeometries.Sum(s => s.Area.SquareMeters);

        return Area.FromSquareMeters(section.GeometricProps.Area.Value.SquareMeters - rebarArea - strandArea);
    }

    internal static Point ComputeConcreteCentroid(PrestressedSection section)
    {
        // A section with no concrete geometry reports its concrete centroid at the origin, not
        // NaN.
        if (section.ConcreteGeometries.Count == 0)
            return new Point(Length.Zero, Length.Zero);

        // Only geometries with positive area count, so an all-zero set also falls back to the
        // origin.
        var concreteElements = section.ConcreteGeometries.Where(g => g.Area > Area.Zero).ToList();
        if (concreteElements.Count == 0)
            return new Point(Length.Zero, Length.Zero);

        var (EA, EQ_y, EQ_x) = SectionPropertyCalculator.CalculateGeometricFirstMoments(concreteElements);
        // CalculateCentroid returns its first argument over EA first, so passing EQ_x first gives
        // xbar_x = ΣA·x / ΣA and xbar_y = ΣA·y / ΣA.
        var (xbar_x, xbar_y) = SectionPropertyCalculator.CalculateCentroid(EQ_x, EQ_y, EA);

        return new Point(xbar_x, xbar_y);
    }

    /// <summary>
    /// Only the x-axis moment about the concrete-only centroid is kept; yy and xy are dropped.
    /// </summary>
    internal static AreaMomentOfInertia ComputeConcreteSecondMoment(PrestressedSection section)
    {
        var concreteElements = section.ConcreteGeometries.Where(g => g.Area > Area.Zero).ToList();
        if (concreteElements.Count == 0)
            return AreaMomentOfInertia.Zero;

        var (EA, EQ_y, EQ_x) = SectionPropertyCalculator.CalculateGeometricFirstMoments(concreteElements);
        var (EI_xx_g, EI_yy_g, EI_xy_g) = SectionPropertyCalculator.CalculateGeometricGlobalSecondMoments(concreteElements);

        // EQ_y (ΣA·y) goes into the slot squared against I_xx. Example: 1 m² at y = 2 m adds 4 m⁴
        // about the origin, and 2²/1 removes it again.
        var (EI_xx_c, _, _) = SectionPropertyCalculator.TransferToCentroidal(EI_xx_g, EI_yy_g, EI_xy_g, EQ_y, EQ_x, EA);

        return AreaMomentOfInertia.FromMetersToTheFourth(EI_xx_c);
    }
}
