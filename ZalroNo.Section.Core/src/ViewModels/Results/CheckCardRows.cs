using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The per-card filter-and-layout rule: the rows a card shows for a toggle pair and each card's
/// wording, with no UI-frame type.
/// </summary>
internal static class CheckCardRows
{
    /// <summary>
    /// Whether the visibility toggle and the two policy toggles admit <paramref name="rows"/> onto
    /// <paramref name="category"/> — in the order the checks were run.
    /// </summary>
    public static IReadOnlyList<DesignCheckRowViewModel> Visible(
        IEnumerable<DesignCheckRowViewModel> rows,
        DesignCheckCategory category,
        bool hideDeactivated,
        bool revealExcluded,
        bool capacityBlockIsUp) =>
        rows.Where(c => c.Category == category)
            .Where(c => !MovedToCapacityBlock(c, capacityBlockIsUp))
            .Where(c => !c.BelongsToNotCheckedPanel)
            .Where(c => !hideDeactivated || c.IsActivated || revealExcluded)
            .ToList();

    /// <summary>
    /// The fixed capacity block's rows, minus those the Not checked panel holds.
    /// </summary>
    public static IReadOnlyList<DesignCheckRowViewModel> CapacityBlock(
        IEnumerable<DesignCheckRowViewModel> rows,
        bool capacityBlockIsUp) =>
        rows.Where(c => MovedToCapacityBlock(c, capacityBlockIsUp))
            .Where(c => !c.BelongsToNotCheckedPanel)
            .ToList();

    /// <summary>
    /// Lays the visible rows out: the rows that stand alone, in the order the checks were run, and
    /// the caveat groups each stated once above the rows they hold.
    /// </summary>
    public static (IReadOnlyList<DesignCheckRowViewModel> Rows, IReadOnlyList<CardCaveatGroup> Groups) Layout(
        IReadOnlyList<DesignCheckRowViewModel> visible)
    {
        var shared = SharedCaveats(visible);
        var grouped = shared.SelectMany(group => group.Rows).ToHashSet();
        // Grouped rows leave the standalone list, which keeps the visible order.
        return ([.. visible.Where(row => !grouped.Contains(row))], shared);
    }

    private static IReadOnlyList<CardCaveatGroup> SharedCaveats(IEnumerable<DesignCheckRowViewModel> visible)
    {
        // Rows offering a suggested fallback never join a group, so each keeps its own caveat.
        var caveated = visible.Where(row => row.Result.Disclosure?.Caveat is not null
                                            && !row.Result.SuggestedFallback.HasValue).ToList();
        // Rows showing their reason in place of the bar take the plain caveat wording; the other
        // caveated rows take the exclusion wording.
        var unheaded = caveated.Where(row => row.ShowsReasonInPlaceOfBar).ToList();
        var groups = new List<CardCaveatGroup>();
        // Rows with withheld cases are grouped first, by the union of their withheld cases.
        foreach (var (set, text) in new (IEnumerable<DesignCheckRowViewModel> Set, Func<WithheldCases, string> Wording)[]
                 {
                     (caveated.Except(unheaded), cases => cases.ExclusionCaveat),
                     (unheaded, cases => cases.Caveat),
                 })
        {
            // Only rows with withheld cases join these groups; caveated rows without them are left
            // to the wording pass below.
            var group = set.Where(row => row.Result.Withheld is not null).ToList();
            // A shared statement needs at least two rows, so a single withheld row keeps its own
            // caveat.
            if (group.Count < 2)
            {
                continue;
            }

            groups.Add(new CardCaveatGroup(
                Stated(text(WithheldCases.Union(group.Select(row => row.Result.Withheld!))), group), group));
            // Only the unheaded set feeds the wording pass, so removing this group from it keeps
            // each row in at most one group.
            unheaded = unheaded.Except(group).ToList();
        }
        // The remaining rows are grouped by their caveat wording.
        groups.AddRange(
            unheaded.GroupBy(row => row.Result.Disclosure!.Caveat!)
                .Where(group => group.Count() >= 2)
                .Select(group => new CardCaveatGroup(Stated(group.Key, [.. group]), [.. group])));
        // Withheld groups with exclusion wording come first, then withheld groups with plain
        // wording, then wording groups in the order each caveat first appears.
        return groups;
    }

    // A group holding a row that could not be checked states the caveat without its unverified lead.
    private static CardCaveat Stated(string text, IReadOnlyList<DesignCheckRowViewModel> rows) =>
        rows.Any(row => row.CouldNotBeChecked)
            ? new CardCaveat(ResultText.WithoutUnverifiedLead(text), false, true)
            : new CardCaveat(
                text,
                rows.Any(row => DesignCheckRowNotes.CaveatSeverity(row.Result) == RowNoteSeverity.Warning),
                false);

    /// <summary>True when the row is the fixed block's category and that block is up.</summary>
    private static bool MovedToCapacityBlock(DesignCheckRowViewModel row, bool capacityBlockIsUp) =>
        capacityBlockIsUp && row.Category == DesignCheckCategory.Detailing;

    /// <summary>
    /// How many of <paramref name="rows"/> the policy toggle excludes from <paramref name="category"/>
    /// — the action the button states. A row the policy sends to the capacity block or to Not checked
    /// is excluded from no card, so it is no count to surface.
    /// </summary>
    public static int Excluded(IEnumerable<DesignCheckRowViewModel> rows, DesignCheckCategory category, bool capacityBlockIsUp) =>
        rows.Count(c => c.Category == category && !MovedToCapacityBlock(c, capacityBlockIsUp)
                        && !c.IsActivated && !c.BelongsToNotCheckedPanel);

    /// <summary>The excluded row's verb — the action adapting to its state (a toggle, not a label).</summary>
    public static string ExcludedLabel(int count, bool revealed) =>
        revealed ? $"Hide {count} excluded" : $"Show {count} excluded";
}
