/*
 * Collects what a cast topping contributes to a member: its concrete grade, a notional size taken
 * from its thickness, the notional size of the slab it covers, and its load runs.
 */
using System;
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Member;

public sealed record ToppingLoadRun(
    double From_m,
    double To_m,
    double Width_m,
    double Eccentricity_m);

public sealed record ToppingFacts
{
    public ToppingFacts(MemberTopping.Cast topping, double slabNotionalSizeCovered_m)
    {
        ArgumentNullException.ThrowIfNull(topping);

        // Rejects zero, negative, NaN and infinite sizes.
        if (slabNotionalSizeCovered_m <= 0 || !double.IsFinite(slabNotionalSizeCovered_m))
            throw new ArgumentOutOfRangeException(nameof(slabNotionalSizeCovered_m),
                "The covered slab needs a finite positive notional size.");

        Concrete = topping.Concrete;
        // A topping that is 0.05 m thick gives a notional size of 0.1 m.
        NotionalSize_m = 2 * topping.Thickness_m;
        SlabNotionalSizeCovered_m = slabNotionalSizeCovered_m;
    }

    public ConcreteGrade Concrete { get; }

    public double NotionalSize_m { get; }

    public double SlabNotionalSizeCovered_m { get; }

    /// <summary>
    /// This is empty unless it is set through init.
    /// </summary>
    public ImmutableArray<ToppingLoadRun> Runs { get; init; } = [];
}
