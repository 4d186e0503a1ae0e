using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The A_s,max limit when provided reinforcement EXCEEDS it: U = provided /
/// limit with no minimum-area clamp (§9.2.1.1(3), §9.5.2(3), §9.6.2(1)) —
/// unlike As,max,check, whose demand is max(computed, minimum).
/// </summary>
public sealed record MaximumReinforcementLimit
{
    /// <summary>
    /// Private, so every instance comes from the three factories. Flexural and CompressionMember
    /// return null when the national parameter gives no area factor. Wall always returns a limit.
    /// </summary>
    private MaximumReinforcementLimit([NaturalNotation] string symbol, double areaFactor, string clause, string? annotation)
    {
        // The symbol is parsed into a SymbolDef once here, not on each read.
        Symbol = SymbolDef.Natural(symbol);
        AreaFactor = areaFactor;
        Clause = clause;
        Annotation = annotation;
    }

    public SymbolDef Symbol { get; }
    public double AreaFactor { get; }
    public string Clause { get; }
    /// <summary>
    /// Derived from Clause on every read, so it cannot drift from it.
    /// </summary>
    public string EurocodeRef => ClauseCitation.Reference(Clause);
    /// <summary>
    /// Null when no lap-doubling note applies. Only the column limit and the first wall branch set
    /// it.
    /// </summary>
    public string? Annotation { get; }

    /// <summary>9.2.1.1(3): the beam/one-way-slab limit.</summary>
    public static MaximumReinforcementLimit? Flexural(MaximumReinforcement ndp) =>
        ndp.Match<MaximumReinforcementLimit?>(a => new MaximumReinforcementLimit("A_s,max", a.AreaFactor, "9.2.1.1(3)", null), () => null);

    /// <summary>9.5.2(3): the column limit; outside laps, doubled at a lap.</summary>
    public static MaximumReinforcementLimit? CompressionMember(MaximumReinforcement ndp) =>
        ndp.Match<MaximumReinforcementLimit?>(a => new MaximumReinforcementLimit("A_s,max", a.AreaFactor, "9.5.2(3)", "Outside laps. At a lap the limit may be doubled."), () => null);

    /// <summary>9.6.2(1): the wall vertical limit; outside laps, doubled at a lap.</summary>
    public static MaximumReinforcementLimit? Wall(WallMaximumVerticalReinforcement ndp) =>
        ndp.Match(
            (o => new MaximumReinforcementLimit("A_s,vmax", o.AreaFactor, "9.6.2(1)", "Outside laps. At a lap the limit may be doubled.")),
            (s => new MaximumReinforcementLimit("A_s,vmax", s.AreaFactor, "9.6.2(1)", null)));
}
