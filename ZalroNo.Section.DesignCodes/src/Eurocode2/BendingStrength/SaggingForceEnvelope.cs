using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Immutable;
using System.Linq;
using static System.Math;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>One reinforcement bar's depth and the range its force can take, from low to high.</summary>
public readonly record struct BarForceRange
{
    /// <summary>
    /// Depth is accepted as given. A default instance skips this constructor, but its 0 to 0 range
    /// still meets the ordering rule.
    /// </summary>
    public BarForceRange(double depth_mm, double low_N, double high_N)
    {
        // Equal bounds are allowed, and they describe a bar with a fixed force. Only a range that
        // runs downward is refused.
        if (low_N > high_N)
            throw new System.ArgumentException(
                $"A bar's force range runs from {low_N} N up, not down to {high_N} N.", nameof(high_N));

        Depth_mm = depth_mm;
        Low_N = low_N;
        High_N = high_N;
    }

    public double Depth_mm { get; }
    public double Low_N { get; }
    public double High_N { get; }
}

/// <summary>The stress block and bar forces a sagging section is checked with: the section's
/// width and design concrete strength, the bars' force ranges, the span of the concrete force
/// from low to high, and the moment from the hole's shift of the centroid.</summary>
public sealed record SaggingForceEnvelope(
    double Width_mm, double F_cd_MPa, CompressionBlockFactors Block, ImmutableArray<BarForceRange> Bars,
    double ConcreteForceLow_N, double ConcreteForceHigh_N, double HoleCentroidShiftMoment_Nmm);

/// <summary>A single bar's depth and diameter, for the one place the ledger's own area formula
/// needs them both: a bar's pull at its design strength is its code area times that strength, and
/// the code area is the one fixed by its diameter, to the same rounding every other part of the
/// design keeps to.</summary>
/// <remarks>The constructor refuses a zero or negative diameter; the depth is taken as given.</remarks>
public readonly record struct BarAtDepth
{
    /// <summary>
    /// Once set here, both values are fixed, because the properties have no setters.
    /// </summary>
    public BarAtDepth(double depth_mm, double diameter_mm)
    {
        // ArgumentOutOfRangeException, naming the parameter it threw for: an exception without
        // one leaves the report unable to say which figure was out of reach.
        System.ArgumentOutOfRangeException.ThrowIfNegativeOrZero(diameter_mm);
        Depth_mm = depth_mm;
        Diameter_mm = diameter_mm;
    }

    public double Depth_mm { get; }
    public double Diameter_mm { get; }

    /// <summary>The code bar area for this diameter, to the same rounding every other part of the
    /// design keeps to.</summary>
    public double Area_mm2 => ReinforcementBarCatalog.BarAreaMm2(Diameter_mm);
}
