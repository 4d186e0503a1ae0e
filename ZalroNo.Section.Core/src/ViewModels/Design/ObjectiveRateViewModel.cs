using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// One rate the chosen objective's score multiplies a design by, on the design screen's ranking panel: the rate's
/// own label, its code-style line, its unit, its source and either its formatted <see cref="Value"/> or the reason
/// it is <see cref="Missing"/>. <see cref="IsReinforcement"/> groups the rows. The row is a record so a re-emission
/// with the same facts is the same row.
/// </summary>
public sealed record ObjectiveRateViewModel(
    string Label,
    string LabelCode,
    string? Value,
    string Unit,
    string? Source,
    string? Missing,
    bool IsReinforcement)
{
    /// <summary>
    /// The row one objective's <paramref name="slot"/> becomes, read from <paramref name="rates"/>.
    /// </summary>
    public static ObjectiveRateViewModel For(
        DesignRateSlot slot,
        MaterialRateResolution? rates,
        string? concreteGrade,
        RatesSources? sources) =>
        slot.Read(rates).Match<ObjectiveRateViewModel>(
            resolved => new(
                RankingRatesCopy.RowLabel(slot),
                RankingRatesCopy.RowCode(slot, concreteGrade),
                slot.Format(resolved.Value),
                slot.Unit,
                sources?.For(slot),
                null,
                RankingRatesCopy.IsReinforcement(slot)),
            missing => new(
                RankingRatesCopy.RowLabel(slot),
                RankingRatesCopy.RowCode(slot, concreteGrade),
                null,
                slot.Unit,
                sources?.For(slot),
                missing.RunGateReason,
                RankingRatesCopy.IsReinforcement(slot)));
}
