using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Turns a ranking into the rows the Proposals page and panel bind to.
/// </summary>
/// <remarks>
/// <para>
/// <b>One quantity, two rows under it.</b> Each row reads either the proposal's own value
/// beside a change derived from the two, or the baseline's value with nothing against it.
/// <see cref="ProposalFigureDelta"/> says what that change is and how it agrees with
/// <see cref="ProposalFigureDelta.Colour"/>; this projection only decides which card it is
/// measured from.
/// </para>
/// <para>
/// <b>Three cards at a time</b>, unless the reader has asked for the rest
/// (<see cref="DesignPageUiState.ShowsEveryProposal"/>) — see <see cref="TopOfTheList"/>.
/// </para>
/// </remarks>
public static class ProposalRowsProjection
{
    /// <summary>
    /// What this page shows before it is asked for more (the
    /// Proposals page: <i>Three at a time. Show N more</i>).
    /// </summary>
    public const int TopOfTheList = 3;

    /// <summary>
    /// The page's card list for a ranked proposal set, in ranking order.
    /// <para>
    /// Every card is measured against one baseline, chosen by the run's standing: the
    /// applied proposal once there is one, the search's own start while the design is still
    /// where the search began, and the live design's own check once the design has moved.
    /// The card that is the applied proposal carries no change and no layout difference of
    /// its own.
    /// </para>
    /// <para>
    /// <i>CURRENT</i> marks the card whose layout is the searched start's, and only while the
    /// design has not moved from it.
    /// </para>
    /// </summary>
    ///
    /// <returns>
    /// Empty when there is no ranking or standing to list — the page says that on its own
    /// terms (<see cref="ProposalsEmptyState"/>).
    /// </returns>
    public static IReadOnlyList<DesignProposalRow> Cards(
        ProposalRanking? ranking,
        (DesignProposalSet Set, DesignRunStanding Standing, GeometryState? Geometry)? standing,
        DesignCheckRun? liveBaseline,
        DesignPageUiState page)
    {
        // Both the ranking and the standing tuple are required. Geometry may still be null inside
        // the tuple.
        if (ranking is null || standing is not (var set, var rs, var geometry))
        {
            return Array.Empty<DesignProposalRow>();
        }
        (DesignProposal?, Guid?) against = rs switch
        {
            // A committed proposal: every other card is read against it.
            DesignRunStanding.Applied { Proposal: var p, Id: var id }
                => (p, id),
            // Still at the search's own start.
            DesignRunStanding.AtTheSearchedDesign
                => (set.CurrentBaseline, null),
            // The design moved since the run: read against what is live now, if anything is.
            DesignRunStanding.DesignMoved
                => (liveBaseline is null ? null : DesignVerification.LiveBaseline(liveBaseline, set.SourceCriteria), null),
        };
        // Only an Applied standing yields a baseline id, so only then can a card be the baseline
        // itself. The switch above has no default arm: a standing it does not list throws
        // SwitchExpressionException.
        var baseline = against.Item1;
        // When a live check run is given, every row reports it in any standing, not only
        // DesignMoved. The baseline proposal's own verification is the fallback.
        var baselineVerification = liveBaseline ?? baseline?.Verification;
        // An infeasible baseline gets no price, so changes are measured against null rather than
        // against a layout that failed a check.
        var baselinePrice = baseline is null || baseline.Feasibility is ProposalFeasibility.Infeasible
            ? null
            : ranking.Price(baseline);
        var atTheSearchedDesign = rs is DesignRunStanding.AtTheSearchedDesign;
        var sectionWasFree = set.SourceCriteria.Restrictions.SearchesASizeAxis;
        var rows = new List<DesignProposalRow>();
        // at counts from zero in ranking order: with five cards, indices 0–2 are shown and 3–4
        // stay hidden until ShowsEveryProposal.
        rows.AddRange(ProposalQuantityFiguresProjection.Over(ranking)
            .Select((card, at) =>
            {
                // The applied proposal's own card has nothing to be compared with.
                var isTheBaseline = against.Item2 is { } baselineId && card.Id == baselineId;
                // With no baseline (DesignMoved without a live check), the layout difference is
                // null and no card can be CURRENT.
                return new DesignProposalRow(
                    card.Id, card.Rank, card.Proposal, card.Priced, ranking.Objective,
                    isTheBaseline ? null : ProposalFigureDelta.OfCurrent(card.Priced, baselinePrice),
                    baselineVerification,
                    ranking.Rates,
                    card.Headline,
                    card.Secondary,
                    false,
                    isTheBaseline,
                    baseline is null || isTheBaseline
                        ? null
                        : ProposalLayoutDifference.WhereTheSummaryReadsTheSame(card.Proposal.Candidate, baseline.Candidate))
                {
                    // Which Apply restores: the reinforcement by construction, and a section
                    // size only where this card resizes it.
                    Current = baseline,
                    SectionWasFree = sectionWasFree,
                    IsCurrent = atTheSearchedDesign && baseline is not null && card.Proposal.Candidate.LayoutKey == baseline.Candidate.LayoutKey,
                    IsOpen = card.Id == page.OpenProposal,
                    IsShown = page.ShowsEveryProposal || at < TopOfTheList,
                    Resize = SectionResize.Between(geometry, card.Proposal.Candidate.Geometry),
                };
            }));
        return rows;
    }

    /// <summary>
    /// The ranked prefix a generation that has not settled still holds: the best
    /// <see cref="TopOfTheList"/> proposals verified so far, re-ranked among themselves
    /// (<see cref="ProposalRanking.At"/>) and all shown. Nothing is compared against a
    /// baseline proposal yet; each row carries the live design's own check.
    /// </summary>
    public static IReadOnlyList<DesignProposalRow> BestSoFar(
        IReadOnlyList<DesignProposal> verifiedSoFar,
        DesignObjective objective,
        MaterialRateResolution priced,
        DesignCheckRun liveBaseline)
    {
        // Nothing verified yet gives an empty list before any ranking is built.
        if (verifiedSoFar.Count == 0)
        {
            return Array.Empty<DesignProposalRow>();
        }
        // The first ranking keeps the leading three of everything verified so far. The second
        // ranks only those, so each row's rank, objective and rates come from the three alone.
        var leading = ProposalRanking.At(verifiedSoFar, objective, priced).Ranked
            .Take(TopOfTheList).Select(entry => entry.Proposal).ToList();
        // Re-ranked over the surviving three.
        var top = ProposalRanking.At(leading, objective, priced);
        // There is no baseline proposal to measure from, so rows get no change figure or layout
        // difference, and none is marked as the baseline.
        return ProposalQuantityFiguresProjection.Over(top)
            .Select(card => new DesignProposalRow(
                card.Id, card.Rank, card.Proposal, card.Priced, top.Objective,
                null,
                liveBaseline,
                top.Rates,
                card.Headline,
                card.Secondary,
                true,
                false,
                null))
            .ToList();
    }
}
