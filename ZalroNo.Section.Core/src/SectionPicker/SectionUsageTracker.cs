using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.SectionPicker;
public sealed record SectionUsageEntry
{
    public required string SectionId { get; init; }
    public required int UseCount { get; init; }
    public required long LastUsedTicks { get; init; }

    /// <summary>
    /// Only the ticks are serialized. This view is rebuilt on read and always carries a zero
    /// offset.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset LastUsedTime => new(LastUsedTicks, TimeSpan.Zero);
}

public sealed record SectionUsageData
{
    public required ImmutableDictionary<string, SectionUsageEntry> SectionUsageStats { get; init; }

    /// <summary>
    /// Each read builds a fresh record over the shared empty dictionary.
    /// </summary>
    public static SectionUsageData Default => new()
    {
        SectionUsageStats = ImmutableDictionary<string, SectionUsageEntry>.Empty
    };
}

/// <summary>
/// A candidate row in the rung menu. <see cref="Standing"/> is its rung's pass/fail gauge, and
/// <see cref="StandingCheck"/> names the check the bar belongs to.
/// </summary>
/// <param name="Rung">Null for the row that means no strands; <see cref="SelectionKey"/> then reads empty.</param>
public readonly record struct StrandRungRow(string? Rung, string Label, bool IsSelected, RungStanding Standing)
{
    public string SelectionKey => Rung ?? string.Empty;
    public string StandingText => SectionPickerCopy.RungStandingText(Standing);
    /// <summary>
    /// Both fail forms count as failing, though only Fails has a bar.
    /// </summary>
    public bool StandingFails => Standing is RungStanding.Fails or RungStanding.FailsWithoutRatio;
    /// <summary>
    /// Awaits shows its reason through the same formatter as a governing check. Standings with no
    /// check give null.
    /// </summary>
    public string? StandingCheck => Standing switch
    {
        RungStanding.Fails fails => SectionPickerCopy.RungGoverningCheck(fails.GoverningCheck),
        RungStanding.Passes passes => SectionPickerCopy.RungGoverningCheck(passes.GoverningCheck),
        RungStanding.Awaits awaits => SectionPickerCopy.RungGoverningCheck(awaits.Reason),
        RungStanding.NotAppraised or RungStanding.Running
            or RungStanding.FailsWithoutRatio or RungStanding.NotMeasured => null,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Standing),
    };

    public string? StandingCheckName => StandingCheck;
    public bool HasStandingBar => Standing is RungStanding.Passes or RungStanding.Fails;
    /// <summary>
    /// Only Passes and Fails carry a ratio, matching HasStandingBar. Every other standing reports
    /// 0, so its bar reads empty.
    /// </summary>
    public double StandingFill => Standing switch
    {
        RungStanding.Passes passes => passes.WorstUtilisation.BarFill,
        RungStanding.Fails fails => fails.WorstFailing.BarFill,
        RungStanding.NotAppraised or RungStanding.Running
            or RungStanding.FailsWithoutRatio or RungStanding.NotMeasured
            or RungStanding.Awaits => 0,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Standing),
    };
    /// <summary>
    /// A passing rung turns to Warning once its worst utilisation fill reaches 0.85, so 0.85 warns
    /// and 0.84 stays Safe. FailsWithoutRatio still bands as Fail though it draws no bar.
    /// </summary>
    public UtilizationBand StandingBand => Standing switch
    {
        RungStanding.Fails or RungStanding.FailsWithoutRatio => UtilizationBand.Fail,
        RungStanding.Passes passes => passes.WorstUtilisation.BarFill >= UtilizationBands.DefaultWarning
            ? UtilizationBand.Warning
            : UtilizationBand.Safe,
        // Unappraised, in flight, silent, and held rows wear the neutral trough: none is a verdict yet.
        RungStanding.NotAppraised or RungStanding.Running or RungStanding.NotMeasured or RungStanding.Awaits
            => UtilizationBand.Neutral,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Standing),
    };
    public bool StandingRuns => Standing is RungStanding.Running;
}

/// <summary>
/// The implicit string conversion maps null to null, not to NoStrands. Only Of turns a null-rung
/// row into NoStrands.
/// </summary>
public abstract record StrandRungChoice
{
    /// <summary>
    /// The private constructor leaves the three nested records as the only kinds of choice.
    /// </summary>
    private StrandRungChoice() { }

    /// <summary>
    /// The member's own section: <paramref name="Cited"/> with <paramref name="Strands"/> strands.
    /// </summary>
    public sealed record TheMembersOwn(string Cited, int Strands) : StrandRungChoice;

    /// <summary>
    /// A named rung.
    /// </summary>
    public sealed record Rung(string Name) : StrandRungChoice;

    /// <summary>
    /// No strands.
    /// </summary>
    public sealed record NoStrands : StrandRungChoice;

    /// <summary>
    /// Fold a rung menu row's captured <see cref="StrandRungRow.Rung"/> back into the choice it stands for:
    /// null is the one row that means no strands at all.
    /// </summary>
    public static StrandRungChoice Of(StrandRungRow row) =>
        row.Rung is { } rung ? new Rung(rung) : new NoStrands();

    /// <summary>
    /// A rung name read as a <see cref="Rung"/> choice; null stays null.
    /// </summary>
    public static implicit operator StrandRungChoice?(string? rung) =>
        rung is null ? null : new Rung(rung);
}

public readonly record struct StrandAlternativeRow(string Symbol, string Label, bool IsSelected);
