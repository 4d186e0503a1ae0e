using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Insights;

/// <summary>
/// Which symbol an engine scope's own reinforcement area carries, EN 1992‑1‑1 §9.2.1.1,
/// §9.5.2 and §9.6.2.
/// </summary>
/// <remarks>
/// The ratio of §9.2.1.1 is about <em>tension</em> reinforcement, so the symbol reads
/// <c>ρ<sub>s</sub></c> there. Both §9.5.2 and §9.6.2 are about <em>longitudinal</em>
/// reinforcement without regard to which face holds it, so a column and a wall read
/// <c>ρ<sub>tot</sub></c>.
/// </remarks>
public sealed record ReinforcementRatioBasis(
    string Title,
    string Clause,
    bool ReadsTotal)
{
    /// <summary>
    /// Display for the beam form.
    /// </summary>
    public static ReinforcementRatioBasis TensionBars { get; } =
        new("Tension reinforcement ratio", "9.2.1.1", ReadsTotal: false);

    /// <summary>
    /// Display for a column, and for a beam that carries any longitudinal reinforcement.
    /// </summary>
    public static ReinforcementRatioBasis CompressionMember { get; } =
        new("Total reinforcement ratio", "9.5.2", ReadsTotal: true);

    /// <summary>
    /// Display for a wall.
    /// </summary>
    public static ReinforcementRatioBasis Wall { get; } =
        new("Vertical reinforcement ratio", "9.6.2", ReadsTotal: true);

    /// <summary>
    /// The citation of the clause.
    /// </summary>
    public string Ec2Reference => ClauseCitation.Reference(Clause);

    /// <summary>
    /// <c>ρ_tot</c> against <c>ρ_s</c>, read off the flag.
    /// </summary>
    public SymbolDef Symbol => ReadsTotal
        ? ReinforcementRatioExpr.AllBars
        : ReinforcementRatioExpr.TensionBars;
}
