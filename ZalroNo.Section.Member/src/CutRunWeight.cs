using System.Linq;
using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// One run of a slab along the member: it runs from <see cref="From_m"/> to <see cref="To_m"/>
/// further along, with <see cref="ConcreteArea_m2"/> the concrete area the cross-section holds there, averaged over the run,
/// and the slab's vertical setting over it as an <see cref="Eccentricity_m"/>.
/// </summary>
public sealed record CutRunWeight
{
    /// <param name="from_m">where the run starts.</param>
    /// <param name="to_m">where it ends, must be further along.</param>
    /// <param name="concreteArea_m2">the concrete area the cross-section holds along the run, its average; above zero.</param>
    /// <param name="eccentricity_m">the slab's vertical setting along the run, its average; finite.</param>
    public CutRunWeight(double from_m, double to_m, double concreteArea_m2, double eccentricity_m)
    {
        // Finiteness is tested before the order, since a NaN end makes "to_m <= from_m" false and
        // would otherwise pass.
        if (!double.IsFinite(from_m) || !double.IsFinite(to_m) || to_m <= from_m)
            throw new System.ArgumentException(
                $"A run of the slab needs an end beyond its start; got {from_m} m to {to_m} m.");
        // The IsFinite test also rejects NaN, which fails every comparison and so slips past "<=
        // 0".
        if (concreteArea_m2 <= 0 || !double.IsFinite(concreteArea_m2))
            throw new System.ArgumentException(
                $"A run of the slab needs a concrete area above zero; got {concreteArea_m2} m² from "
                + $"{from_m} m to {to_m} m.");
        // The eccentricity may be zero or negative; only a finite value is required.
        if (!double.IsFinite(eccentricity_m))
            throw new System.ArgumentException(
                $"A run of the slab needs a finite eccentricity; got {eccentricity_m} m.");

        From_m = from_m;
        To_m = to_m;
        ConcreteArea_m2 = concreteArea_m2;
        Eccentricity_m = eccentricity_m;
    }

    public double From_m { get; }

    public double To_m { get; }

    public double ConcreteArea_m2 { get; }

    public double Eccentricity_m { get; }
}
