using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using System.Linq;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// Stirrup (enclosing link) configuration for a prestress tendon profile. Leg positions along the
/// bottom leg are spaced equally across the reduced beam width, consistent with rectangular
/// annotation: left/right corners are hook locations; interior legs use <see cref="StirrupLegLayout"/>.
/// </summary>
public sealed record StirrupConfig
{
    /// <summary>Nominal bar diameter of the link.</summary>
    public Length Diameter { get; init; }

    /// <summary>Concrete cover to the link.</summary>
    public Length Cover { get; init; }

    /// <summary>Number of legs.</summary>
    public int LegCount { get; init; }

    /// <summary>Cross-sectional area of one leg.</summary>
    public Area AreaPerLeg { get; init; }

    /// <summary>Number of points used to discretize the bar.</summary>
    public int DiscretizationPoints { get; init; } = 4;

    private StirrupConfig(Length diameter, Length cover, int legCount,
        int discretizationPoints = 4, bool skipValidation = false)
    {
        // Only Empty skips these checks, because its zero diameter and cover would otherwise fail
        // them.
        if (!skipValidation)
        {
            // The two minimum legs are the left and right hooks that GetLegXPositions always
            // emits. Each extra leg adds one interior position.
            if (legCount < 2)
                throw new ArgumentException("A closed link has at least two legs", nameof(legCount));
            if (diameter.Value <= 0)
                throw new ArgumentException("Diameter must be positive", nameof(diameter));
            if (cover.Value <= 0)
                throw new ArgumentException("Cover must be positive", nameof(cover));
            if (discretizationPoints < 3)
                throw new ArgumentException("Discretization points must be at least 3", nameof(discretizationPoints));
        }

        Diameter = diameter;
        Cover = cover;
        LegCount = legCount;
        // AreaPerLeg is computed only here. A with-copy that changes Diameter keeps the old area,
        // and TotalLegArea follows that old area.
        AreaPerLeg = CalculateArea(diameter);
        DiscretizationPoints = discretizationPoints;
    }

    /// <summary>Create a stirrup configuration.</summary>
    public static StirrupConfig Create(Length diameter, Length cover, int legCount = 2,
        int discretizationPoints = 4)
    {
        return new StirrupConfig(diameter, cover, legCount, discretizationPoints);
    }

    /// <summary>Instance representing no stirrup.</summary>
    public static StirrupConfig Empty =>
        new(Length.Zero, Length.Zero, 2, 4, skipValidation: true);

    /// <summary>Bottom leg length and y center line for the TDM-style open rectangle.</summary>
    public (Length Hbase, Length Hlegs, Length ShearFlowHeightBot, Length ShearFlowHeightTop) CalculateBounds(
        Length sectionWidth, Length sectionHeight)
    {
        var barRadius = Diameter / 2;
        // Bottom and top centrelines sit at the same offset, c + φ/2. For example, c = 30 mm and φ
        // = 10 mm give 35 mm.
        var bottomCenter = Cover + barRadius;
        var topCenter = Cover + barRadius;

        // Between mandrel bend centreplanes: B - 2*(c + φ/2)
        var bottomLegLength = sectionWidth - 2 * Cover - Diameter;
        // Example: H = 500 mm, c = 30 mm and φ = 10 mm give 500 − 60 − 10 = 430 mm.
        var verticalHeight = sectionHeight - 2 * Cover - Diameter;

        return (bottomLegLength, verticalHeight, bottomCenter, topCenter);
    }

    /// <summary>
    /// X coordinates for bottom-row legs from left hook (x = c + φ/2) to right hook, with intermediate legs
    /// uniformly spaced between them. Matches <see cref="StirrupLegLayout.IntermediateLegXsMm"/>.
    /// </summary>
    public IReadOnlyList<Length> GetLegXPositions(Length sectionWidth)
    {
        // Only the width matters here. The zero height gives a negative vertical length, which is
        // discarded.
        var (legSpan, _, _, _) = CalculateBounds(sectionWidth, Length.Zero);
        // Hook centerlines at web faces: MX = c + φ/2 from each outer edge → span = B − 2(c + φ/2).
        var leftLegX = CalculateBounds(sectionWidth, Length.Zero).ShearFlowHeightBot;

        // Example: B = 300 mm, c = 30 mm, φ = 10 mm and 3 legs give a span of 230 mm, with legs at
        // 35, 150 and 265 mm.
        var xs = new List<Length> { leftLegX };
        xs.AddRange(
            StirrupLegLayout.IntermediateLegXsMm(leftLegX.Millimeters, legSpan.Millimeters, LegCount)
                .Select(mm => Length.FromMillimeters(mm)));
        // Both hooks are always emitted. When the span is zero or negative, no interior legs are
        // added and only these two remain.
        xs.Add(leftLegX + legSpan);
        return xs;
    }

    /// <summary>Total area of all stirrup legs (for shear capacity).</summary>
    public Area TotalLegArea => AreaPerLeg * LegCount;

    #region Private helpers
    private static Area CalculateArea(Length diameter)
    {
        return Area.FromSquareMillimeters(ReinforcementBarCatalog.BarAreaMm2(diameter.Millimeters));
    }
    #endregion
}

/// <summary>Spacing helpers for stirrup legs along the bottom leg.</summary>
public static class StirrupLegLayout
{
    /// <summary>
    /// Spacing between successive bottom-leg lines (center-to-center pitch) = span / (legs − 1).
    /// </summary>
    public static double? LegPitchMm(double legSpan_mm, int legCount) =>
        legCount < 2 || legSpan_mm <= 0 ? null : legSpan_mm / (legCount - 1);

    /// <summary>
    /// Clear spacing between legs along the bottom strip — subtracts nominal bar diameter from the pitch
    /// so the value answers "between adjacent stirrup bars", matching text annotations on construction drawings.
    /// (Pure pitch = span/(n−1) is also valid; callers pick which to display.)
    /// </summary>
    public static double? LegClearSpacingMm(double legSpan_mm, int legCount, double stirrupDiameter_mm) =>
        LegPitchMm(legSpan_mm, legCount) is { } pitch ? pitch - stirrupDiameter_mm : null;

    /// <summary>
    /// Enumerates evenly spaced bottom-leg strip centrelines from <c>leftLegX_mm</c> to
    /// <c>leftLegX_mm + legSpan_mm</c> (exclusive of endpoints) using <see cref="LegPitchMm"/>.
    /// </summary>
    public static IReadOnlyList<double> IntermediateLegXsMm(double leftLegX_mm, double legSpan_mm, int legCount)
    {
        // Fewer than two legs or a non-positive span gives no pitch, and so no interior legs.
        if (LegPitchMm(legSpan_mm, legCount) is not { } pitch)
            return Array.Empty<double>();

        var xs = new List<double>();
        // This loop runs legCount − 2 times. The endpoints are left out because the caller adds
        // the hooks itself.
        for (var i = 1; i < legCount - 1; i++)
            xs.Add(leftLegX_mm + pitch * i);
        return xs;
    }
}
