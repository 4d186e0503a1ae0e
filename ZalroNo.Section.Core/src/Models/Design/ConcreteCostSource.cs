using System;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Where the indicative concrete rate a design optimises against comes from:
/// <list type="bullet">
///   <item><see cref="Seeded"/> reads the seeded indicative-market table
///   (<see cref="IndicativeMarketCosts_2026_07"/>) for the design's grade;</item>
///   <item><see cref="Custom"/> carries your own <see cref="Custom.CostPerM3"/>, rejecting one that isn't
///   strictly positive.</item>
/// </list>
/// </summary>
public abstract record ConcreteCostSource
{
    /// <summary>
    /// The private constructor means only the nested Seeded and Custom records can derive from this
    /// type. That keeps the set of sources closed, so the switch in ResolveCostPerM3 needs no
    /// fallback arm. Adding a new source means adding a new arm there.
    /// </summary>
    private ConcreteCostSource() { }

    /// <summary>The cost this source supplies for <paramref name="grade"/> (€/m³), or
    /// <see langword="null"/> when this is <see cref="Seeded"/> and there is no grade or the table
    /// has no cost for it.</summary>
    public double? ResolveCostPerM3(ConcreteStrengthClass? grade) => this switch
    {
        Custom custom => custom.CostPerM3,
        Seeded when grade is { } resolved => IndicativeMarketCosts_2026_07.TryConcreteCostPerM3(resolved),
        Seeded => null,
    };

    /// <summary>Indicative market costs (<see cref="IndicativeMarketCosts_2026_07"/>) — uses the grade
    /// itself to look up the cost, no number of its own to carry.</summary>
    public sealed record Seeded : ConcreteCostSource;

    /// <summary>Your own numbers, skipping the seed.</summary>
    public sealed record Custom(double CostPerM3) : ConcreteCostSource
    {
        /// <summary>The concrete rate in €/m³; a non-positive rate is rejected on construction.</summary>
        public double CostPerM3 { get; init; } = CostPerM3 is > 0
            ? CostPerM3
            : throw new ArgumentOutOfRangeException(nameof(CostPerM3), CostPerM3, $"The concrete cost must be strictly positive (€/m³), but was {CostPerM3}.");
    }

    /// <summary>The source used when none is chosen: <see cref="Seeded"/>.</summary>
    public static ConcreteCostSource Default { get; } = new Seeded();
}
