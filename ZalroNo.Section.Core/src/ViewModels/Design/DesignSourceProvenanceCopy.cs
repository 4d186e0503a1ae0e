using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// Shared provenance wording for a concrete rate's figures, so every place that
/// shows a grade's source phrases it the same way.
/// </summary>
/// <remarks>
/// The <b>CO2</b> side comes either from the engineer's own figure or from the
/// Boverket climate database's per-grade A1-A3 column. The <b>cost</b> side is
/// a single note. Pure view-model derivation, with no UI dependency.
/// </remarks>
public static class DesignSourceProvenanceCopy
{
    /// <summary>
    /// The cost-side note shown beside market default rates.
    /// </summary>
    public const string CostSeedNoteText = "Indicative market defaults - review the rates for your project and region.";

    /// <summary>
    /// The table's citation and application date.
    /// </summary>
    public static string BoverketSourceNote { get; } =
        "Boverket klimatdatabas 02.07.000 (in force 2026-01-20).";

    /// <summary>
    /// The derivation line behind a concrete grade's CO₂ figure.
    /// </summary>
    public static string ConcreteCo2Derivation(ConcreteRateRow row, string grade, double? co2PerM3)
    {
        // The Boverket side takes its figure from co2PerM3, and a null gives a "no default"
        // sentence rather than a number. The engineer side reads its own Co2PerM3 and ignores both
        // co2PerM3 and grade, naming a grade only when QuotedFor is set. Figures round to whole
        // kilograms, so 312.6 shows as "313".
        return row.Match(
            boverket: b => co2PerM3 is { } co2
                ? $"Boverket klimatdatabas 02.07.000, {b.Column} column, " +
                  $"grade {grade}: {co2:0} kg CO₂e/m³ (A1-A3)."
                : $"Boverket klimatdatabas has no {b.Column}-column default for grade {grade}.",
            engineer: e => e.Co2PerM3 is { } eCo2
                ? (e.Quoted is { } quoted
                    ? $"{eCo2:0} kg CO₂e/m³, quoted by {e.Name} {quoted:yyyy-MM-dd}" +
                      (e.QuotedFor is { } q ? $" for grade {q}" : "") + "."
                    : $"{eCo2:0} kg CO₂e/m³, quoted by {e.Name}. No quote date recorded.")
                : $"No CO₂ figure entered for {e.Name}.");
    }

    /// <summary>The provenance caption for concrete's single source row.</summary>
    public static string ConcreteRateTableProvenance(ConcreteRateRow active)
    {
        // Every Boverket row shares one fixed caption whatever its column; only engineer rows
        // vary, by name and quote date.
        return active.Match(
            boverket: _ => BoverketSourceNote,
            engineer: e => e.Quoted is { } quoted
                ? $"{e.Name}, your own figure, quoted {quoted:yyyy-MM-dd}."
                : $"{e.Name}, your own figure. No quote date recorded.");
    }
}
