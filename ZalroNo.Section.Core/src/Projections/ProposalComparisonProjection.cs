using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The shape the two columns print — computing it touches no screen, so any test reads it
/// without one.
///
/// Each line carries only what differs: the two numbers against each other, never the
/// sign — the colours and the words 'better' and 'worse' do that. A row that did not
/// change prints the same figure twice and an empty sentence, and <c>Unchanged</c> lets a
/// tooltip decline rather than restate itself.
/// </summary>
public static class ProposalComparisonProjection
{
    // Ratio's figures read off the quantity they were taken from, not off a checking row.
    private static readonly DesignObjective[] Quantities =
    [
        DesignObjective.MinimumSteelMass, DesignObjective.MinimumCost, DesignObjective.MinimumCo2,
    ];

    /// <summary>
    /// A proposal against the current design — or, against itself, the section and its
    /// quantities twice. The current design is the section on screen, worked against the
    /// same code and the same rates, and the check rows of the run that is showing.
    /// </summary>
    public static ProposalComparison Of(
        DesignProposal proposal,
        DesignProposal? current,
        DesignCheckRun? currentRun,
        MaterialRateResolution rates,
        bool sectionWasFree,
        bool isTheCurrentLayout)
    {
        // Against another layout, every row sets the current design's figure beside the
        // proposal's. The foot line weighs both runs.
        if (!isTheCurrentLayout)
            return new ProposalComparison(
                Lines(proposal, current, currentRun, rates, sectionWasFree),
                InformationNotes(proposal.Verification),
                FootLine(proposal, currentRun));
        // Against itself, the rows are built with the proposal on both sides, then the second
        // column and the change are blanked so each figure prints once. The foot line reads only
        // the proposal's own run.
        return new ProposalComparison(
            Lines(proposal, proposal, proposal.Verification, rates, sectionWasFree)
                .Select(line => line with { Proposal = string.Empty, Change = string.Empty, ChangeValue = null })
                .ToImmutableList(),
            InformationNotes(proposal.Verification),
            EveryOtherCheckPasses(proposal.Verification) ? "Every other check passes." : null,
            CurrentAlone: true);
    }

    // The Checks rows keyed by what they check, beyond the two the card already carries
    // and the information rows — those speak in bars, and a ratio above one is the point.
    private static ImmutableList<ProposalComparisonLine> Lines(
        DesignProposal proposal,
        DesignProposal? current,
        DesignCheckRun? currentRun,
        MaterialRateResolution rates,
        bool sectionWasFree)
    {
        var lines = ImmutableList.CreateBuilder<ProposalComparisonLine>();

        var before = current?.Candidate.Geometry;
        var after = proposal.Candidate.Geometry;
        // A free section always gets the row, printing "-" with no current design. Otherwise the
        // row needs a current geometry and a resize that SectionResize reports.
        if (sectionWasFree || (before is not null && SectionResize.Between(before, after) is not null))
            lines.Add(new("Section, mm", before is null ? "-" : SectionResize.SizeOf(before), SectionResize.SizeOf(after), string.Empty, null));

        // Each listed check type must appear once in a run, since ToDictionary throws on a repeat.
        // With no run the map is empty and every before column prints "-".
        var design = currentRun?.Results.Where(CurrentDesignProjection.Lists).ToDictionary(r => r.CheckType)
            ?? new Dictionary<DesignCheckType, DesignCheckResult>();
        foreach (var row in proposal.Verification.Results.Where(r => CurrentDesignProjection.Lists(r) || AboveItsLimitAsInformation(r)))
        {
            // A check the current run lacks prints "-". Unchanged is set only where the current
            // row failed.
            design.TryGetValue(row.CheckType, out var before_row);
            lines.Add(new(row.DisplayName,
                before_row is null ? "-" : DesignCheckNarrativeProjection.PercentText(before_row.Utilization),
                DesignCheckNarrativeProjection.PercentText(row.Utilization),
                string.Empty,
                null,
                CurrentFails: before_row?.Status is DesignCheckStatus.Fail));
        }

        // Only the first priced quantity opens the group, and only when a section or check row
        // sits above it.
        var groupOpens = true;
        foreach (var objective in Quantities)
        {
            var value = objective.Price(proposal.Takeoff, rates);
            // An unpriced quantity gets no row rather than a zero.
            if (value is null) continue;
            lines.Add(Quantity(objective, current is null ? null : objective.Price(current.Takeoff, rates), value.Value)
                with { OpensItsGroup = groupOpens && lines.Count > 0 });
            groupOpens = false;
        }
        return lines.ToImmutable();
    }

    private static ProposalComparisonLine Quantity(
        DesignObjective objective, CalcExpr? current, CalcExpr after)
    {
        var label = ProposalRowCopy.QuantityLine(objective);
        var now = objective.FormatValue(after.Value);
        if (current is not { } was)
            return new(label, "-", now, string.Empty, null);

        var before = objective.FormatValue(was.Value);
        var beforePrinted = objective.Printed(was.Value);
        // The change is taken on printed values, so two values that print alike count as unchanged
        // and get no sentence.
        var change = objective.Printed(after.Value) - beforePrinted;

        if (change == 0)
            return new(label, before, now, string.Empty, null);

        var delta = new CalcExpr(after.Expr - was.Expr, 1);
        // A fraction exists only when the before figure printed above zero, e.g. 200 to 150 gives
        // -50 and -0.25.
        var fractional = beforePrinted > 0 ? change / beforePrinted : (double?)null;
        return new(label, before, now,
            ProposalRowCopy.Change(objective.FormatValue(Math.Abs(change)), change, fractional),
            delta);
    }

    /// <summary>
    /// A check row whose limit is surpassed but carries an Information standing — the code
    /// has the say-so, so the line belongs on screen even though the engine withholds the
    /// Overstress it would apply to any other code.
    /// </summary>
    private static bool AboveItsLimitAsInformation(DesignCheckResult? row) =>
        row is {IsActivated: true, Standing: RowStanding.Information}
        && row.Utilization is RowUtilization.Measured {Ratio: > 1.0};

    // Distinct, since the run that is showing adds the Combination caveat to what a flange
    // outside its permitted range already carries.
    private static ImmutableList<string> InformationNotes(DesignCheckRun run) =>
        run.Results.Where(AboveItsLimitAsInformation).Select(row => row.Standing)
            .OfType<RowStanding.Information>().Select(information => information.RowNote)
            .Distinct().ToImmutableList();

    // Both let the code speak — the version that is showing has its Overstress on its
    // chip, off the section.
    private static string? FootLine(DesignProposal proposal, DesignCheckRun? currentRun)
    {
        // The foot line is given only when every other check passes on this proposal.
        if (!EveryOtherCheckPasses(proposal.Verification))
            return null;

        // "On both" needs a current run whose other checks also pass.
        return currentRun is not null && EveryOtherCheckPasses(currentRun)
            ? "Every other check passes, on both."
            : "Every other check passes on this proposal.";
    }

    // A set opening with absent marks is not having what it sets out to have — the reading
    // that made two cards calling themselves full lift earlier, with different sets behind
    // the label. Not one of these marks is the engine condemning the section: that is an
    // Overstress, a ratio above one, and it is withheld below.
    private static bool EveryOtherCheckPasses(DesignCheckRun run) =>
        run.Results.Where(r => r.IsActivated && !CurrentDesignProjection.Lists(r))
            .All(r => r.Status is DesignCheckStatus.Pass or DesignCheckStatus.NoData);
}
