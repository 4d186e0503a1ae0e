using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Whether the four shadow-objective per-unit material rates — embodied CO₂ and cost, both per kg of
/// steel and per m³ of concrete — resolved from the actual design's live-widget EPD/LCC assets or from
/// the recorded defaults. Only the slots <see cref="DesignObjective.RateSlots" /> declares are read;
/// the rest stay <see cref="RateResolution.Resolved" /> at their defaults and never surface a Missing
/// reason.
/// </summary>
public sealed record MaterialRateResolution
{
    /// <summary>Embodied carbon per kg of steel. Read by <see cref="DesignRateSlot.SteelCo2" />.</summary>
    public required RateResolution SteelCo2PerKg { get; init; }

    /// <summary>Embodied carbon per m³ of concrete. Read by <see cref="DesignRateSlot.ConcreteCo2" />.</summary>
    public required RateResolution ConcreteCo2PerM3 { get; init; }

    /// <summary>Cost per kg of steel. Read by <see cref="DesignRateSlot.SteelCost" />.</summary>
    public required RateResolution SteelCostPerKg { get; init; }

    /// <summary>Cost per m³ of concrete. Read by <see cref="DesignRateSlot.ConcreteCost" />.</summary>
    public required RateResolution ConcreteCostPerM3 { get; init; }

    /// <summary>
    /// The first <see cref="RateResolution.Missing" /> among exactly the rates
    /// <paramref name="objective" /> declares in <see cref="DesignObjective.RateSlots" />, or
    /// <see langword="null" /> when every such rate resolved. Ignores the rest of this record, which the
    /// shadow law never read for this objective, so a forged payload naming
    /// <see cref="DesignObjective.MinimizeEmbodiedCarbon" /> while stamping a Missing
    /// <see cref="SteelCostPerKg" /> cannot launch the shadow pass over the cost rate.
    /// </summary>
    public RateResolution.Missing? FirstMissing(DesignObjective objective)
    {
        // Set of the rate slots this objective reads. Duplicate slots collapse, and an objective
        // that declares no slots gets null back: nothing is read, so nothing can be missing. Only
        // these slots are checked, so Missing values stamped on slots the objective never reads
        // are ignored.
        var declared = objective.RateSlots.ToHashSet();
        // This array's order, not the order in RateSlots, decides which Missing counts as first.
        // For example, if an objective declares SteelCo2 and ConcreteCo2 and both are Missing, the
        // ConcreteCo2 reason is returned. Reordering this array changes which gate reason a run
        // reports. Every slot must appear here, or a declared rate would never be checked.
        return new[]
            {
                DesignRateSlot.ConcreteCo2,
                DesignRateSlot.SteelCost,
                DesignRateSlot.ConcreteCost,
                DesignRateSlot.SteelCo2,
            }
            .Where(declared.Contains)
            .Select(slot => slot.Read(this))
            .OfType<RateResolution.Missing>()
            .FirstOrDefault();
    }

    /// <summary>
    /// Implicit promotion of a bare <see cref="MaterialImpactFactors" /> pair to a fully-
    /// <see cref="RateResolution.Resolved" /> resolution. Lets light-weight scenario constructors that
    /// don't exercise the strict-run gate chain hand raw factors directly; the pipeline path goes
    /// through <see cref="Of" /> at the boundary.
    /// </summary>
    public static implicit operator MaterialRateResolution(MaterialImpactFactors factors) => Of(factors);

    /// <summary>
    /// Lifts a bare <see cref="MaterialImpactFactors" /> pair into a resolution with every rate stamped
    /// <see cref="RateResolution.Resolved" />. Used by the light-weight scenario constructors and the
    /// converter back-compat surface that don't exercise the strict-run gate chain; the strict path
    /// constructs this record directly with live <see cref="RateResolution" /> values.
    /// </summary>
    public static MaterialRateResolution Of(MaterialImpactFactors factors) => new()
    {
        SteelCo2PerKg = new RateResolution.Resolved(factors.SteelCo2PerKg),
        ConcreteCo2PerM3 = new RateResolution.Resolved(factors.ConcreteCo2PerM3),
        SteelCostPerKg = new RateResolution.Resolved(factors.SteelCostPerKg),
        ConcreteCostPerM3 = new RateResolution.Resolved(factors.ConcreteCostPerM3),
    };
}
