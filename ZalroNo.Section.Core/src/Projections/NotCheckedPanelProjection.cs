/*
 * Sorts a design-check run's results into the groups of the not-checked panel and builds the
 * panel's text, counts and actions. Compute places each result with GroupOf and gathers the
 * results into a lookup keyed by group. It then builds each group in GroupOrder with Group, which
 * picks a row builder by group kind; each row builder ends in Row. Group and panel counts are sums
 * of the rows' blocked-check counts, so a result that reaches the panel is counted once however it
 * is shown. The class holds no state: set-aside rows arrive as a set of row ids on each call, and
 * the folded and revealed flags arrive as arguments to IsGroupFolded and ShowGroupCountLabel.
 */
using System.Collections.Immutable;
using System.Diagnostics;

using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;

using NotRun = ZalroNo.Section.DesignCodes.Checks.NotRunKind;

namespace ZalroNo.Section.Core.Projections;

// Not-checked panel of the results view: the run's results that did not reach a finding, grouped as waiting on input, switched off,
// nothing to check, by test and not implemented, in that order, each group made of rows with a heading, a count and an action.
public static class NotCheckedPanelProjection
{
    public const string PanelHeading = "Not checked";

    // The group a never-ran result belongs to, if any.
    public static NotCheckedGroupKind? GroupFor(NotRun kind) => kind switch
    {
        NotRun.WaitingOnPageInput => NotCheckedGroupKind.WaitingOnInput,
        NotRun.WaitingOnRowSetting => null,
        NotRun.SwitchedOff => NotCheckedGroupKind.SwitchedOff,
        NotRun.NothingToCheck => NotCheckedGroupKind.NothingToCheck,
    };

    // The panel's own placement of a result. A never-ran result lands in the group its kind names, unless it carries its own derivation;
    // a passing result lands in ByTest only when it passed on test evidence alone; a not-implemented result lands in NotYetImplemented
    // unless it could not be checked at all. Every other result has no group.
    public static NotCheckedGroupKind? GroupOf(DesignCheckResult result)
    {
        // Case guards are tried in order, so a NotApplicable result without a NotRun kind, a Pass
        // that does not rest on test evidence alone, and any other status all reach the default
        // and get no group.
        switch (result.Status)
        {
            case DesignCheckStatus.NotApplicable when result.NotRun is { } kind:
                // This test comes before the kind lookup, so a never-ran result with a popup stays
                // out of the panel even when its kind maps to a group.
                if (CarriesItsOwnDerivation(result))
                {
                    return null;
                }

                // GroupFor maps the WaitingOnRowSetting kind to null, so never-ran results that wait on
                // their own row's setting stay out of the panel. The NotYetImplemented group is fed only by the
                // NotImplemented status below.
                return GroupFor(kind);
            // The status and standing go to DesignCheckNarrativeProjection, so the ByTest group
            // holds exactly the passes that projection treats as resting on test evidence alone.
            case DesignCheckStatus.Pass when DesignCheckNarrativeProjection.PassesOnTestEvidenceAlone(result.Status, result.Standing):
                return NotCheckedGroupKind.ByTest;
            // Both exclusions must hold: an UnbuiltMemberType result is left out even when it
            // could be checked, and so is a result that DesignRunVerificationProjection reports
            // could not be checked.
            case DesignCheckStatus.NotImplemented when result.CheckType is not DesignCheckType.UnbuiltMemberType
                && !DesignRunVerificationProjection.CouldNotBeChecked(result):
                return NotCheckedGroupKind.NotYetImplemented;
            default:
                return null;
        }
    }

    /// <summary>
    /// Only the presence of a popup is tested; its content is not read.
    /// </summary>
    private static bool CarriesItsOwnDerivation(DesignCheckResult result) => result.Popup is not null;

    // Null when no result passed on test evidence alone.
    public static NotCheckedGroup? ByTestGroup(IEnumerable<DesignCheckResult> results)
    {
        // The rows are built with the empty NoHiddenRows set, so no row in this group is marked
        // hidden, whatever the engineer has set aside.
        var members = results.Where(r => GroupOf(r) == NotCheckedGroupKind.ByTest).ToList();
        return members.Count == 0 ? null : Group(NotCheckedGroupKind.ByTest, members, NoHiddenRows);
    }

    // Computes the whole panel in one pass; groups without rows are left out. The hidden set holds the engineer's set-aside rows;
    // they stay in the group counts.
    public static NotCheckedPanel Compute(DesignCheckRun run, IReadOnlySet<NotCheckedRowId> hidden)
    {
        // A lookup returns an empty sequence for a key it lacks, so the GroupOrder step below can
        // ask for every group kind without checking whether any result landed there.
        var members = run.Results
            .Select(r => (Result: r, Group: GroupOf(r)))
            .Where(x => x.Group is not null)
            .ToLookup(x => x.Group!.Value, x => x.Result);

        // Groups are built first and filtered after, so a group appears only when it has rows, in
        // GroupOrder's order whatever the order of the run's results.
        var groups = GroupOrder
            .Select(kind => Group(kind, members[kind].ToList(), hidden))
            .Where(g => !g.Rows.IsEmpty)
            .ToImmutableList();

        // Hidden rows stay in this sum. For example, a gap row blocking 3 checks that is set
        // aside, plus one by-test row, gives a total of 4.
        var total = groups.Sum(g => g.CheckCount);
        // HiddenRowCount counts rows, not checks: the set-aside gap row above, blocking 3 checks,
        // adds 1.
        return new NotCheckedPanel
        {
            Heading = PanelHeading,
            TotalCheckCount = total,
            TotalCountLabel = CheckCountLabel(total),
            Groups = groups,
            CollapsedSummary = SummaryLine(groups),
            HiddenRowCount = groups.Sum(g => g.Rows.Count(r => r.IsHidden)),
        };
    }

    // The collapsed summary: each group's count and qualifier, joined with a comma and one space, in GroupOrder. Empty when no group
    // holds a row.
    private static string SummaryLine(ImmutableList<NotCheckedGroup> groups)
    {
        if (groups.IsEmpty)
        {
            return string.Empty;
        }

        // For example, a waiting group of 3 checks and a by-test group of 1 give "3 waiting on
        // input, 1 by test".
        return string.Join(", ", groups.Select(g => SummaryPhrase(g.Kind, g.CheckCount)));
    }

    /// <summary>
    /// The count is the group's CheckCount, the number of blocked checks, not the number of rows.
    /// </summary>
    private static string SummaryPhrase(NotCheckedGroupKind kind, int count) => kind switch
    {
        NotCheckedGroupKind.WaitingOnInput => $"{count} waiting on input",
        NotCheckedGroupKind.SwitchedOff => $"{count} switched off",
        NotCheckedGroupKind.NothingToCheck => $"{count} with nothing to check",
        NotCheckedGroupKind.ByTest => $"{count} by test",
        NotCheckedGroupKind.NotYetImplemented => $"{count} not implemented in ZalroNo",
    };

    private static bool WaitsOnItsOwnRow(DesignCheckResult? result) =>
        result is { Status: DesignCheckStatus.NotApplicable, NotRun: NotRun.WaitingOnRowSetting };

    // Null while nothing is set aside, which hides the line.
    public static string? RestoreLine(int hiddenRowCount, bool revealed) =>
         hiddenRowCount != 0 ? $"{hiddenRowCount} set aside - {(revealed ? "stop showing" : "show")}" : null;

    /// <summary>
    /// A foldable group the engineer folded stays folded unless set-aside rows are revealed and the
    /// group holds one; revealing set-aside rows thus opens any folded group that holds one. A
    /// NotYetImplemented group has CanBeFolded false, so this returns false for it.
    /// </summary>
    public static bool IsGroupFolded(NotCheckedGroup group, bool foldedByEngineer, bool hiddenRowsRevealed) =>
        group.CanBeFolded && foldedByEngineer && (!hiddenRowsRevealed || !HoldsASetAsideRow(group));

    /// <summary>
    /// The group's count label is needed when the group is folded, when some row lacks its own
    /// count label, or when a set-aside row means the row labels may not add up visibly to the
    /// group's count.
    /// </summary>
    public static bool ShowGroupCountLabel(NotCheckedGroup group, bool folded) =>
        folded || !group.RowsCarryTheirOwnCount || HoldsASetAsideRow(group);

    private static bool HoldsASetAsideRow(NotCheckedGroup group) => group.Rows.Any(row => row.IsHidden);

    /// <summary>
    /// Takes the group's results and the engineer's set-aside row ids, and returns one group whose
    /// counts include the hidden rows.
    /// </summary>
    private static NotCheckedGroup Group(NotCheckedGroupKind kind, IReadOnlyList<DesignCheckResult> members, IReadOnlySet<NotCheckedRowId> hidden)
    {
        // The NotYetImplemented builder is not given the hidden set, so its rows are never marked
        // hidden.
        var rows = kind switch
        {
            NotCheckedGroupKind.WaitingOnInput => GapRows(members, hidden),
            NotCheckedGroupKind.SwitchedOff => SwitchRows(members, hidden),
            NotCheckedGroupKind.NotYetImplemented => UnbuiltRows(members),
            NotCheckedGroupKind.NothingToCheck => SettledRows(members, hidden),
            NotCheckedGroupKind.ByTest => ByTestRows(members, hidden),
        };

        // Each row's BlockedCheckCount is the number of results it holds, so this is the number of
        // checks in the group, hidden rows included.
        var total = rows.Sum(r => r.BlockedCheckCount);
        return new NotCheckedGroup
        {
            Kind = kind,
            Heading = GroupHeading(kind),
            CheckCount = total,
            CountLabel = CheckCountLabel(total),
            RowsCarryTheirOwnCount = rows.All(r => r.CountLabel is not null),
            Rows = rows,
            // An unbuilt Check is shown, never folded.
            CanBeFolded = kind != NotCheckedGroupKind.NotYetImplemented,
        };
    }

    // Not one unbuilt Check may be set aside.
    private static ImmutableList<NotCheckedRow> UnbuiltRows(IReadOnlyList<DesignCheckResult> members) =>
        members.Select(r => Row(new NotCheckedRowId.UnbuiltCheck(r.CheckType), [r], r.DisplayName, null, null, false, NoHiddenRows, false, false))
            .Select(row => row with { Detail = NotCheckedPanelCopy.UnderNotYetImplementedGroup(row.Detail) })
            .ToImmutableList();

    // One row per missing input, shared by every check that waited on it.
    private static ImmutableList<NotCheckedRow> GapRows(IReadOnlyList<DesignCheckResult> waiting, IReadOnlySet<NotCheckedRowId> hidden) =>
        waiting.GroupBy(r => r.MissingInput!.Value)
            .Select(g =>
            {
                // The row id depends only on the missing input, so a row set aside for that input
                // stays set aside across runs that rebuild the panel.
                var id = new NotCheckedRowId.InputGap(g.Key);
                var blocked = g.ToImmutableList();
                string heading = GapHeading(g.Key);
                // Only these three gaps try a shared caveat; for the others the shared detail is
                // null, and Row falls back to listing the blocked checks by name.
                string? detail = g.Key is MissingInputGap.AnalysableSection or MissingInputGap.StrandReference or MissingInputGap.LoadingCondition
                    ? SharedCaveat(g)
                    : null;
                // The gap heading and detail apply only when two or more results share the row.
                // With one result, Row shows that result's display name and its own caveat
                // instead.
                return Row(id, blocked, heading, detail, GapAction(g.Key), true, hidden, true, false);
            })
            .ToImmutableList();

    // One row per switch, shared by every check it took off.
    private static ImmutableList<NotCheckedRow> SwitchRows(IReadOnlyList<DesignCheckResult> switchedOff, IReadOnlySet<NotCheckedRowId> hidden) =>
        switchedOff.GroupBy(r => r.SwitchedOffBy!.Value)
            .Select(g => Row(new NotCheckedRowId.Switch(g.Key), [.. g], SwitchHeading(g.Key), null, SwitchOnAction(g.Key), true, hidden, true, false))
            .ToImmutableList();

    /// <summary>
    /// One row per result, with its id built from the NotRun kind and check type. These rows have
    /// no action and no count label, can be set aside, and are marked settled.
    /// </summary>
    private static ImmutableList<NotCheckedRow> SettledRows(IReadOnlyList<DesignCheckResult> members, IReadOnlySet<NotCheckedRowId> hidden) =>
        members.Select(r => Row(new NotCheckedRowId.SingleCheck(r.NotRun!.Value, r.CheckType), [r], r.DisplayName, null, null, false, hidden, true, true))
            .ToImmutableList();

    /// <summary>
    /// Built like settled rows, then copied with a clause taken from the result's Ec2Paragraph
    /// through ResultText.
    /// </summary>
    private static ImmutableList<NotCheckedRow> ByTestRows(IReadOnlyList<DesignCheckResult> members, IReadOnlySet<NotCheckedRowId> hidden) =>
        members.Select(r => Row(new NotCheckedRowId.ByTestCheck(r.CheckType), [r], r.DisplayName, null, null, false, hidden, true, true) with { Clause = ResultText.Clause(r.Ec2Paragraph) })
            .ToImmutableList();

    /// <summary>
    /// Sets the order of the groups in Compute and so the order of phrases in the collapsed
    /// summary.
    /// </summary>
    private static readonly NotCheckedGroupKind[] GroupOrder =
    [
        NotCheckedGroupKind.WaitingOnInput,
        NotCheckedGroupKind.SwitchedOff,
        NotCheckedGroupKind.NothingToCheck,
        NotCheckedGroupKind.ByTest,
        NotCheckedGroupKind.NotYetImplemented,
    ];

    /// <summary>
    /// Passed by builders whose rows must not be marked hidden.
    /// </summary>
    private static readonly IReadOnlySet<NotCheckedRowId> NoHiddenRows = ImmutableHashSet<NotCheckedRowId>.Empty;

    // Shared constructor tail of every row. A row that holds a single result reads that result's own heading and caveat.
    private static NotCheckedRow Row(
        NotCheckedRowId id,
        ImmutableList<DesignCheckResult> blocked,
        string? headingWhenShared,
        string? detailWhenShared,
        NotCheckedAction? action,
        bool statesItsOwnCount,
        IReadOnlySet<NotCheckedRowId> hidden,
        bool canBeSetAside,
        bool isSettled) => new()
    {
        Id = id,
        Heading = blocked is [{ } only] ? only.DisplayName : headingWhenShared,
        Detail = blocked is [{ } only2] ? only2.Disclosure?.Caveat : detailWhenShared ?? string.Join(", ", blocked.Select(NamedInTheList)),
        BlockedCheckCount = blocked.Count,
        CountLabel = statesItsOwnCount ? CheckCountLabel(blocked.Count) : null,
        Action = action,
        BlockedChecks = [.. blocked.Select(r => r.DisplayName)],
        IsHidden = canBeSetAside && hidden.Contains(id),
        CanBeSetAside = canBeSetAside,
        IsSettled = isSettled,
    };

    /// <summary>
    /// A check that has a NoCrackWidthLimit value is listed with a qualifier built from that limit;
    /// every other check is listed by display name alone.
    /// </summary>
    private static string NamedInTheList(DesignCheckResult blocked) => blocked.NoCrackWidthLimit is { } limit
        ? NotCheckedPanelCopy.Qualified(blocked.DisplayName, CrackControlCopy.InformationOnly(limit))
        : blocked.DisplayName;

    // The caveat every blocked result shares, or null when they differ or carry none.
    private static string? SharedCaveat(IEnumerable<DesignCheckResult> blocked)
    {
        // Distinct treats a missing caveat as a value of its own. Caveats "A" and "A" reduce to
        // ["A"] and give "A". "A" and a missing one give two entries and so null, as do
        // all-missing caveats, because the single remaining element is null and fails the non-null
        // pattern.
        var caveats = blocked.Select(r => r.Disclosure?.Caveat).Distinct().ToList();
        return caveats is [{ } caveat] ? caveat : null;
    }

    /// <summary>
    /// Group counts and the panel total share this label, so both read the same way for the same
    /// number.
    /// </summary>
    private static string CheckCountLabel(int count) => NotCheckedPanelCopy.CheckCount(count);

    private static string GroupHeading(NotCheckedGroupKind kind) => kind switch
    {
        NotCheckedGroupKind.WaitingOnInput => "Waiting on input",
        NotCheckedGroupKind.SwitchedOff => "Switched off",
        NotCheckedGroupKind.NothingToCheck => "Nothing to check",
        NotCheckedGroupKind.ByTest => "By test",
        NotCheckedGroupKind.NotYetImplemented => "Not implemented in ZalroNo",
    };

    /// <summary>
    /// Used only as the shared heading, so it shows only when two or more results were switched off
    /// by the same switch.
    /// </summary>
    private static string SwitchHeading(CheckSwitch @switch) => @switch switch
    {
        CheckSwitch.ChordAdequacyOptIn => "Tension chord check is off",
        CheckSwitch.RestraintCrackWidthOptIn => "Restraint cracking is not checked",
        CheckSwitch.ExposureClassCrackWidthLimit => "No crack-width limit",
        CheckSwitch.FireDesign => "Fire design is off",
        CheckSwitch.StrandDetailing => "Strands accepted as placed",
        CheckSwitch.SpallingAtRelease => "Spalling left to the producer",
    };

    /// <summary>
    /// The two opt-in switches get actions of their own kind; the other switches send the engineer
    /// to the page where the setting lives.
    /// </summary>
    private static NotCheckedAction SwitchOnAction(CheckSwitch @switch) => @switch switch
    {
        CheckSwitch.ChordAdequacyOptIn => new NotCheckedAction.TurnOnChordAdequacy("Turn on"),
        CheckSwitch.RestraintCrackWidthOptIn => new NotCheckedAction.TurnOnRestraintCrackWidth("Turn on"),
        CheckSwitch.ExposureClassCrackWidthLimit => new NotCheckedAction.GoToPage(NavDestination.ExposureClass, "Set a limit"),
        CheckSwitch.FireDesign => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set a fire class"),
        CheckSwitch.StrandDetailing => new NotCheckedAction.GoToPage(NavDestination.Settings, "Open settings"),
        CheckSwitch.SpallingAtRelease => new NotCheckedAction.GoToPage(NavDestination.Prestressing, "Review release"),
    };

    /// <summary>
    /// AnalysableSection and StrandReference share one heading but lead to different pages in
    /// GapAction. BearingSupport and SlabSpan have headings even though GapAction throws for them,
    /// so this method does not throw on those values.
    /// </summary>
    internal static string GapHeading(MissingInputGap gap) => gap switch
    {
        MissingInputGap.UlsCombination => "No ULS combination",
        MissingInputGap.SlsCharacteristicCombination => "No characteristic combination",
        MissingInputGap.SlsFrequentCombination => "No frequent combination",
        MissingInputGap.SlsQuasiPermanentCombination => "No quasi-permanent combination",
        MissingInputGap.EquCombination => "No equilibrium combination",
        MissingInputGap.AccidentalCombination => "No accidental combination",
        MissingInputGap.ShearForce => "No shear force",
        MissingInputGap.CombinedShearAndTorsion => "No combination with both shear and torsion",
        MissingInputGap.BendingDemand => "No axial force or bending moment",
        MissingInputGap.Reinforcement => "No reinforcement",
        MissingInputGap.BarsOnBothSides => "Bars on one side only",
        MissingInputGap.SlabReinforcementLayers => "No slab reinforcement layers",
        MissingInputGap.CatalogReference => "The section could not be built",
        MissingInputGap.AnalysableSection or MissingInputGap.StrandReference => "Not in the catalog",
        MissingInputGap.ReleaseTensileStrength => "No tensile strength at release",
        MissingInputGap.FireClass => "No fire class",
        MissingInputGap.FireCombination => "No fire combination",
        MissingInputGap.SupportCondition => "No support condition",
        MissingInputGap.FireExposure => "No exposed sides",
        MissingInputGap.BucklingLengthInFire => "No buckling length in fire",
        MissingInputGap.Bracing => "No bracing",
        MissingInputGap.WallFireExposure => "No exposed sides of the wall",
        MissingInputGap.DryingExposure => "No face exposed to drying",
        MissingInputGap.PrestressLosses or MissingInputGap.PrestressAgeAtTransfer => "Prestress losses not computable",
        MissingInputGap.CreepCoefficient => "Creep coefficient not computable",
        MissingInputGap.LoadingCondition => "No loading condition stated",
        MissingInputGap.InterfaceRoughness => "No interface roughness",
        MissingInputGap.ToppingCastingAge => "No topping casting age",
        MissingInputGap.BearingSupport => "No support stated for a final bearing",
        MissingInputGap.SlabSpan => "No slab span stated for a ledge load",
    };

    /// <summary>
    /// Several gaps share a destination and label. For example, all six combination gaps and
    /// CombinedShearAndTorsion lead to Forces with "Add combination".
    /// </summary>
    private static NotCheckedAction GapAction(MissingInputGap gap) => gap switch
    {
        MissingInputGap.UlsCombination or
        MissingInputGap.SlsCharacteristicCombination or
        MissingInputGap.SlsFrequentCombination or
        MissingInputGap.SlsQuasiPermanentCombination or
        MissingInputGap.EquCombination or
        MissingInputGap.AccidentalCombination or
        MissingInputGap.CombinedShearAndTorsion => new NotCheckedAction.GoToPage(NavDestination.Forces, "Add combination"),
        MissingInputGap.ShearForce or MissingInputGap.BendingDemand => new NotCheckedAction.GoToPage(NavDestination.Forces, "Add forces"),
        MissingInputGap.Reinforcement or MissingInputGap.SlabReinforcementLayers => new NotCheckedAction.GoToPage(NavDestination.Reinforcement, "Add reinforcement"),
        MissingInputGap.BarsOnBothSides => new NotCheckedAction.GoToPage(NavDestination.Reinforcement, "Add bars"),
        MissingInputGap.CatalogReference => new NotCheckedAction.GoToPage(NavDestination.Geometry, "Review geometry"),
        MissingInputGap.AnalysableSection => new NotCheckedAction.GoToPage(NavDestination.Geometry, "Review geometry"),
        MissingInputGap.StrandReference => new NotCheckedAction.GoToPage(NavDestination.Prestressing, "Review prestressing"),
        MissingInputGap.ReleaseTensileStrength => new NotCheckedAction.GoToPage(NavDestination.Prestressing, "Add tensile strength"),
        MissingInputGap.FireClass => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set a fire class"),
        MissingInputGap.FireCombination => new NotCheckedAction.GoToPage(NavDestination.Forces, "Add characteristic loads"),
        MissingInputGap.SupportCondition => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set support condition"),
        MissingInputGap.FireExposure => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set exposed sides"),
        MissingInputGap.BucklingLengthInFire => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set buckling length"),
        MissingInputGap.Bracing => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set bracing"),
        MissingInputGap.WallFireExposure => new NotCheckedAction.GoToPage(NavDestination.Fire, "Set exposed sides"),
        MissingInputGap.DryingExposure => new NotCheckedAction.GoToPage(NavDestination.CreepShrinkage, "Set drying exposure"),
        MissingInputGap.PrestressLosses or MissingInputGap.CreepCoefficient => new NotCheckedAction.GoToPage(NavDestination.CreepShrinkage, "Review creep and shrinkage"),
        MissingInputGap.PrestressAgeAtTransfer => new NotCheckedAction.GoToPage(NavDestination.Prestressing, "Review age at transfer"),
        MissingInputGap.LoadingCondition => new NotCheckedAction.GoToPage(NavDestination.Forces, "State loading conditions"),
        MissingInputGap.InterfaceRoughness => new NotCheckedAction.GoToPage(NavDestination.Geometry, "Choose roughness"),
        MissingInputGap.ToppingCastingAge => new NotCheckedAction.GoToPage(NavDestination.Geometry, "State casting age"),
        // Member gaps: no member row reaches the section's panel.
        MissingInputGap.BearingSupport or MissingInputGap.SlabSpan =>
            throw new UnreachableException($"{gap} is a member's gap, and no member row reaches the section's Not checked panel."),
    };
}
