using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What a Proposals row says in words.
/// </summary>
///
/// <remarks>
/// <para>
/// Lives behind the same ratchet the figures' copy does. The row carries the value, its
/// colour, how both read together and how a difference orders, and hands <b>how to phrase
/// a change</b> to the view. Putting the phrasing next to the row means another view over
/// the same handoff — or the same view after the next respelling of the copy — finds its
/// words already written instead of writing them again.
/// </para>
/// <para>
/// What changes with it is the committed record the keyboard snapshots: every heading and
/// stripe and button there is the committed one, so rewording one is a change the
/// automated gate cannot see. Every string here names its place in that record, because a
/// committed string is not this project's to edit.
/// </para>
/// </remarks>
public static class ProposalRowCopy
{
    /// <summary>
    /// The tags a row shares with the results grid: the committed and the
    /// agreed-on layout.
    /// </summary>
    public const string CurrentTag = "CURRENT";
    /// <summary>
    /// The tag words match what the results grid shows for the same two layouts, so a rewording
    /// here belongs there as well.
    /// </summary>
    public const string AppliedTag = "APPLIED";

    /// <summary>
    /// The column headers in the committed record's CONTEXT column.
    /// Proposals owns only the current/proposed labels and the CHANGE header.
    /// </summary>
    public const string CurrentColumn = "CURRENT";
    /// <summary>
    /// CurrentColumn spells the same word as CurrentTag but heads a column, so either can be
    /// reworded without touching the other.
    /// </summary>
    public const string ChangeColumn = "CHANGE";

    /// <summary>
    /// The proposed column's header: the proposal's rank when it has one, the bare label
    /// otherwise.
    /// </summary>
    public static string ProposalColumn(int? rank) =>
        rank is { } n ? $"PROPOSAL {n}" : "PROPOSAL";

    /// <summary>
    /// The accent button's wording. A button says the verb, every time.
    /// </summary>
    public const string Apply = "Apply";

    /// <summary>
    /// The same verb after it. The snapshot shows the end state, and the reader should not
    /// have to know what <see cref="Apply"/> did to find the way back.
    /// </summary>
    public const string Undo = "Undo";

    /// <summary>The shortcut that reverses an apply, said beside the button.</summary>
    public const string UndoNote = "Ctrl+Z undoes it too.";

    /// <summary>
    /// What applying does to this card's own section and what stays one shortcut away from
    /// it. A value, not a constant: it names the size being applied when the proposal
    /// resizes the section.
    /// </summary>
    public static string ApplyNote(SectionResize? resize) =>
        resize is null
            ? "Replaces the bars and stirrups. Ctrl+Z undoes it."
            : $"Resizes the section to {resize.To} mm and replaces its bars and stirrups. Ctrl+Z undoes it.";

    /// <summary>
    /// A quantity's label over its figure in the Context column. It names what the
    /// figure counts rather than repeating the RANKED BY label above the list.
    /// </summary>
    public static string QuantityLine(DesignObjective objective) =>
        objective.Match(
            co2 => "CO₂, " + co2.UnitLabel,
            cost => "Cost, " + cost.UnitLabel,
            steel => "Steel, " + steel.UnitLabel);

    /// <summary>
    /// A comparison's <c>±</c> badge: the change in signed value, and beside it the same
    /// change as a percentage of the baseline. They agree on direction by construction —
    /// both carry the difference's sign.
    /// </summary>
    public static string Change(string magnitude, double change, double? fraction)
    {
        // The sign comes from change alone and is reused for the percentage, while the fraction
        // goes through Math.Abs. That way the two halves never disagree, whatever sign the
        // fraction carries. magnitude is expected unsigned: change 3.0 with fraction 0.05 reads
        // "+" magnitude " (+" percent ")".
        var sign = change > 0.0 ? "+" : "-";
        // A null fraction means there is no baseline figure to divide by, so only the signed
        // magnitude shows, with no parenthesis.
        return fraction is not { } r
            ? sign + magnitude
            : $"{sign}{magnitude} ({sign}{DomainObjects.Formatting.DisplayFormat.AsPercent(Math.Abs(r))})";
    }

    /// <summary>
    /// N0 groups thousands in the current culture and drops decimals: 1234 reads "Show 1,234 more"
    /// under en-US.
    /// </summary>
    public static string ShowMore(int more) => $"Show {more:N0} more";
    /// <summary>
    /// check is used as given, so its casing carries straight into the sentence.
    /// </summary>
    public static string Governs(string check) => check + " governs";

    /// <summary>
    /// A card's second line: the section size and the stirrups, whichever of them the
    /// layout names, or nothing when it names neither.
    /// </summary>
    public static string? SecondLine(LayoutWords layout, string? size) =>
        (size, layout.Stirrups) switch
        {
            (null, null) => null,
            (null, { } stirrups) => "Stirrups " + stirrups,
            ({ } mm, null) => mm + " mm",
            ({ } mm, { } stirrups) => mm + " mm, stirrups " + stirrups,
        };

    /// <summary>
    /// The committed runtime's own informational ribbon. One strip,
    /// first in the bar, and every row says it.
    /// </summary>
    public const string SectionLine = "Section, mm";

    /// <summary>A SectionSize that names no axis puts no figure in the strip.</summary>
    public const string NoFigure = "-";

    /// <summary>
    /// The heading over the whole list, said once, above every other line.
    /// </summary>
    public const string ListHeading = "Proposals";

    /// <summary>
    /// The list-level reassurance when no proposal carries a check detail: the same
    /// promise — every checked rule held — stated once for the whole run. Each phrase is
    /// the run's own shape of the sentence: a re-run with baselines, the first run without,
    /// and a single proposal.
    /// </summary>
    public const string EveryOtherCheckPasses = "Every other check passes.";
    /// <summary>
    /// The re-run shape, read against the baseline card as well as the proposal.
    /// </summary>
    public const string EveryOtherCheckPassesOnBoth = "Every other check passes, on both.";
    /// <summary>
    /// The single-proposal shape.
    /// </summary>
    public const string EveryOtherCheckPassesOnTheProposal = "Every other check passes on this proposal.";

    /// <summary>
    /// The committed record's trailing line: <c>0 pass every check, cost first</c>, which
    /// counts the passing layouts and names the ranking.
    /// </summary>
    public static string ListTrailing(int passing, DesignObjective rankBy) =>
        $"{passing:N0} pass every check, {DesignObjectiveCopy.InSentence(rankBy)} first";
}
