using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Projects the Combinations panel's picker tree (<see cref="LoadGroupingPicker"/>) from a resolved
/// load-case set: <c>All combinations</c> always; an <c>SLS combinations</c> wrapper when SLS is present;
/// the ULS design envelope, envelope groupings and bare combinations only when ULS is present.
/// </summary>
public static class LoadGroupingProjection
{
    public static LoadGroupingPicker Compute(
        IReadOnlyList<LoadCombinationState> loadCases,
        IReadOnlyList<EnvelopeCombinationRow> envelopes,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization,
        CombinationEquationSet equationSet)
    {
        // Returned before any grouping is built, so ResolveForRun resolves against the empty
        // picker's groupings.
        if (loadCases.Count == 0)
        {
            return LoadGroupingPicker.Empty;
        }

        var uls = loadCases.Where(lc => lc.LimitState == LimitState.ULS).ToList();
        var sls = loadCases.Where(lc => lc.LimitState.IsSls()).ToList();

        // ULS units: one wrapper, envelope groupings and bare combinations.
        LoadGrouping.UlsDesignEnvelope? envelopeGrouping = uls.Count == 0 ? null : BuildUlsDesignEnvelope(uls, envelopes, rankingUtilization);
        // With no ULS cases this and the bare build both yield empty lists, and nothing ULS is
        // added.
        var envelopeGroupings = BuildEnvelopeGroupings(envelopes, uls, rankingUtilization);
        var bareGroupings = BuildBareGroupings(uls, rankingUtilization);

        // SLS units, grouped the same way.
        var envelopeGroupingsSls = BuildEnvelopeGroupings(envelopes, sls, rankingUtilization);
        var bareGroupingsSls = BuildBareGroupings(sls, rankingUtilization);

        // One wrapper for the whole list.
        var allCombinations = new LoadGrouping.AllCombinations
        {
            Members = ToMembers(loadCases, rankingUtilization),
            GoverningMemberId = GoverningSubCombinationProjection.Resolve(uls, rankingUtilization)?.ChildId
        };

        // Built once; the grouping list and the picker rows share this instance.
        LoadGrouping.SlsCombinations? slsCombinations = sls.Count == 0
            ? null
            : new LoadGrouping.SlsCombinations
            {
                Members = ToMembers(sls, rankingUtilization),
                GoverningMemberId = null
            };

        // The order here matters to ResolveSelected, which takes the first match. An envelope with
        // both ULS and SLS members yields two groupings with the same EnvelopeId, and the ULS one
        // wins.
        var groupings = new List<LoadGrouping>();
        if (envelopeGrouping is not null)
        {
            groupings.Add(envelopeGrouping);
        }

        groupings.AddRange(envelopeGroupings);
        groupings.AddRange(bareGroupings);
        groupings.Add(allCombinations);
        if (slsCombinations is not null)
        {
            groupings.Add(slsCombinations);
        }

        groupings.AddRange(envelopeGroupingsSls);
        groupings.AddRange(bareGroupingsSls);

        // Single unit: no rows to browse. `Groupings` still carries every grouping for `ResolveForRun`.
        if (loadCases.Count == 1)
        {
            // Returning here skips the row building only. ResolveForRun still sees every grouping.
            return new LoadGroupingPicker { Groupings = groupings, Rows = [] };
        }

        // The ULS design envelope wraps the ULS rows only when both kinds are present or there are two or
        // more envelopes.
        var bothKinds = envelopeGroupings.Count != 0 && bareGroupings.Count != 0 || envelopeGroupings.Count >= 2;

        // Only under the wrapper is the row naming its governing sub-combination starred.
        Guid? ulsGoverningMemberId = bothKinds ? envelopeGrouping?.GoverningMemberId : null;
        // ULS content always carries kind headers, whether or not the envelope wraps it.
        List<LoadGroupingNode> ulsContent = SideContent(envelopeGroupings, bareGroupings, true, equationSet, ulsGoverningMemberId);
        var ulsRows = envelopeGrouping is null || !bothKinds
            ? ulsContent
            : [Row(envelopeGrouping, "ULS design envelope", "Worst case across all ULS combinations", ulsContent)];

        // SLS sits under its own wrapper when there is more than one SLS unit; otherwise under a header.
        var showSlsWrapper = sls.Count > 1;
        // Kind headers are shown only with the SLS wrapper. A single SLS unit gets a plain SLS
        // header instead.
        List<LoadGroupingNode> slsContent = SideContent(envelopeGroupingsSls, bareGroupingsSls, showSlsWrapper, equationSet, null);
        List<LoadGroupingNode> slsRows = showSlsWrapper && slsCombinations is not null
            ? [Row(slsCombinations, "SLS combinations", null, slsContent)]
            : slsContent.Count == 0 ? slsContent : [new LoadGroupingNode.SectionHeader("SLS combinations"), .. slsContent];

        // The ULS rows come before the SLS rows, matching the grouping list order.
        List<LoadGroupingNode> rows = [.. ulsRows, .. slsRows];

        // When no grouping row already covers the whole list, an `All combinations` row leads, listing the
        // cases no other row names.
        if (!rows.SelectMany(row => row.SelfAndDescendants()).OfType<LoadGroupingNode.GroupingRow>().Any(row => row.Grouping.Members.Count == loadCases.Count))
        {
            // Ids named anywhere in the tree are left out of the leading row, so it lists only the
            // cases that are otherwise unreachable.
            var named = rows.SelectMany(row => row.SelfAndDescendants()).Select(row => row.NamedCase?.Id).OfType<Guid>().ToHashSet();
            // Inserted at index 0 so it leads the ULS and SLS rows.
            rows.Insert(0, Row(allCombinations, "All combinations", null, [.. allCombinations.Members
                .Where(member => !named.Contains(member.Id))
                .Select(member => new LoadGroupingNode.MemberRow(member, allCombinations.GoverningMemberId == member.Id))]));
        }

        return new LoadGroupingPicker { Groupings = groupings, Rows = rows };
    }

    /// <summary>
    /// The rows for one side's envelope groupings and bare combinations, each kind under its own header
    /// when <paramref name="withKindHeaders"/>. An envelope with more than one member lists its members,
    /// its governing member starred; a row naming <paramref name="containerGoverningMemberId"/> is starred.
    /// </summary>
    private static List<LoadGroupingNode> SideContent(
        IReadOnlyList<LoadGrouping.EnvelopeCombination> envelopes,
        IReadOnlyList<LoadGrouping.BareCombination> bares,
        bool withKindHeaders,
        CombinationEquationSet equationSet,
        Guid? containerGoverningMemberId)
    {
        List<LoadGroupingNode> rows = [];
        if (envelopes.Count != 0)
        {
            if (withKindHeaders)
            {
                rows.Add(new LoadGroupingNode.SectionHeader("Envelope combinations"));
            }

            // An envelope with a single member gets no child rows, since that member would repeat
            // the envelope.
            rows.AddRange(envelopes.Select(envelope => Row(
                envelope,
                envelope.Name,
                CombinationEquations.RailCaption(envelope.EquationKey, equationSet),
                envelope.Members.Count > 1
                    ? [.. envelope.Members.Select(m => new LoadGroupingNode.MemberRow(m, envelope.GoverningMemberId == m.Id))]
                    : [],
                containerGoverningMemberId)));
        }

        if (bares.Count != 0)
        {
            if (withKindHeaders)
            {
                rows.Add(new LoadGroupingNode.SectionHeader("Load combinations"));
            }

            rows.AddRange(bares.Select(bare => Row(bare, bare.Name, null, [], containerGoverningMemberId)));
        }

        return rows;
    }

    private static LoadGroupingNode.GroupingRow Row(
        LoadGrouping grouping,
        string name,
        string? caption,
        IReadOnlyList<LoadGroupingNode> children,
        Guid? containerGoverningMemberId = null)
    {
        // Single requires the governing id to match exactly one member and throws otherwise. A
        // grouping without a governing member, such as any SLS grouping, gets a null utilization.
        var row = new LoadGroupingNode.GroupingRow
        {
            Grouping = grouping,
            Name = name,
            Caption = caption,
            RankingUtilization = grouping.GoverningMemberId is { } governingId
                ? grouping.Members.Single(m => m.Id == governingId).RankingUtilization
                : null,
            IsGoverningMember = false,
            Children = children
        };

        // Starred only when the row names the container's governing case. Otherwise
        // IsGoverningMember stays false.
        if (containerGoverningMemberId is { } containerGoverningId && row.NamedCase?.Id == containerGoverningId)
        {
            return row with { IsGoverningMember = true };
        }

        return row;
    }

    /// <summary>
    /// Resolves <c>UiState.SelectedLoadGrouping</c> against the groupings <see cref="Compute"/> produces
    /// from the run's own inputs.
    /// </summary>
    public static LoadGrouping ResolveForRun(DesignCheckRun run, UiState ui)
    {
        // Recomputed from the run's own inputs, so the selection resolves against what that run
        // checked, not the current state.
        var groupings = Compute(
            run.Inputs.LoadCases,
            run.Inputs.Envelopes,
            run.Rich.PerCaseRankingUtilization,
            CombinationEquationSets.For(run.Inputs.State.DesignCode)).Groupings;
        return ResolveSelected(groupings, ui.SelectedLoadGrouping);
    }

    /// <summary>
    /// Yields null for None, or when no grouping of the selected kind (and id) exists.
    /// </summary>
    public static LoadGrouping ResolveSelected(
        IReadOnlyList<LoadGrouping> groupings,
        LoadGroupingSelection selection) => selection switch
    {
        // Matched by kind, and by envelope or combination id where the selection carries one.
        LoadGroupingSelection.Envelope e => groupings.OfType<LoadGrouping.EnvelopeCombination>()
            .FirstOrDefault(g => g.EnvelopeId == e.EnvelopeId),
        LoadGroupingSelection.UlsDesignEnvelope => groupings.OfType<LoadGrouping.UlsDesignEnvelope>().FirstOrDefault(),
        LoadGroupingSelection.BareCombination c => groupings.OfType<LoadGrouping.BareCombination>()
            .FirstOrDefault(g => g.CombinationId == c.CombinationId),
        LoadGroupingSelection.SlsCombinations => groupings.OfType<LoadGrouping.SlsCombinations>().FirstOrDefault(),
        LoadGroupingSelection.AllCombinations => groupings.OfType<LoadGrouping.AllCombinations>().FirstOrDefault(),
        LoadGroupingSelection.None => null
    };

    private static List<LoadGrouping.EnvelopeCombination> BuildEnvelopeGroupings(
        IReadOnlyList<EnvelopeCombinationRow> envelopes,
        IReadOnlyList<LoadCombinationState> sideCases,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization)
    {
        var groupings = new List<LoadGrouping.EnvelopeCombination>();
        foreach (var envelope in envelopes)
        {
            // An envelope with no case on this side is skipped, so each side lists only its own
            // envelopes.
            var members = sideCases.Where(lc => lc.ParentEnvelopeId == envelope.Id).ToList();
            if (members.Count == 0)
            {
                continue;
            }

            groupings.Add(new LoadGrouping.EnvelopeCombination
            {
                EnvelopeId = envelope.Id,
                Name = envelope.Name,
                EquationKey = envelope.Identity.EquationKey,
                LimitState = envelope.LimitState,
                Members = ToMembers(members, rankingUtilization),
                GoverningMemberId = GoverningMemberOf(members, envelope.LimitState, rankingUtilization)
            });
        }

        return groupings;
    }

    private static List<LoadGrouping.BareCombination> BuildBareGroupings(
        IReadOnlyList<LoadCombinationState> sideCases,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization) =>
        sideCases
            .Where(lc => lc.ParentEnvelopeId is null)
            .Select(bare => new LoadGrouping.BareCombination
            {
                CombinationId = bare.Id,
                Name = bare.Name,
                LimitState = bare.LimitState,
                Members = [ToMember(bare, rankingUtilization)],
                GoverningMemberId = GoverningMemberOf([bare], bare.LimitState, rankingUtilization)
            })
            .ToList();

    private static LoadGrouping.UlsDesignEnvelope BuildUlsDesignEnvelope(
        IReadOnlyList<LoadCombinationState> ulsCases,
        IReadOnlyList<EnvelopeCombinationRow> envelopes,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization)
    {
        // Groups follow the envelopes' declaration order; bare combinations, and any group whose envelope
        // isn't listed, sort last.
        var envelopeNames = envelopes.ToDictionary(e => e.Id, e => e.Name);
        // ToDictionary throws if two envelopes share an Id.
        var declarationOrder = envelopes.Select((e, i) => (e.Id, Index: i)).ToDictionary(t => t.Id, t => t.Index);

        // A null key (bare combinations) and an envelope id missing from the list both rank
        // int.MaxValue. The ordinal string tie-break puts the bare group, keyed by an empty
        // string, ahead of the unlisted envelopes and keeps their order deterministic.
        List<LoadGroupingParentGroup> membersByParent = ulsCases
            .GroupBy(lc => lc.ParentEnvelopeId)
            .OrderBy(g => g.Key is { } id && declarationOrder.TryGetValue(id, out var index) ? index : int.MaxValue)
            .ThenBy(g => g.Key?.ToString() ?? string.Empty, StringComparer.Ordinal)
            .Select(g => new LoadGroupingParentGroup(
                ParentEnvelopeId: g.Key,
                ParentEnvelopeName: g.Key is { } id ? envelopeNames.GetValueOrDefault(id) : null,
                Members: ToMembers(g, rankingUtilization)))
            .ToList();

        // Members is flattened in group order, so it follows the same order as MembersByParent.
        return new LoadGrouping.UlsDesignEnvelope
        {
            Members = membersByParent.SelectMany(b => b.Members).ToList(),
            MembersByParent = membersByParent,
            GoverningMemberId = GoverningSubCombinationProjection.Resolve(ulsCases, rankingUtilization)?.ChildId
        };
    }

    /// <summary>
    /// SLS groupings never get a governing member, so none of their member rows is starred.
    /// </summary>
    private static Guid? GoverningMemberOf(
        IReadOnlyList<LoadCombinationState> members,
        LimitState limitState,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization) =>
        limitState != LimitState.ULS ? null : GoverningSubCombinationProjection.Resolve(members, rankingUtilization)?.ChildId;

    private static List<LoadGroupingMember> ToMembers(
        IEnumerable<LoadCombinationState> cases,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization) =>
        cases.Select(lc => ToMember(lc, rankingUtilization)).ToList();

    /// <summary>
    /// Only ULS cases carry a ranking utilization, read from the bending check entry. SLS cases and ULS
    /// cases with no entry get null.
    /// </summary>
    private static LoadGroupingMember ToMember(
        LoadCombinationState lc,
        IReadOnlyDictionary<(DesignCheckType Type, Guid Case), double> rankingUtilization) =>
        new(
            lc.Id,
            lc.Name,
            lc.LimitState == LimitState.ULS && rankingUtilization.TryGetValue((DesignCheckType.UlsBending, lc.Id), out var ru)
                ? ru
                : null);
}
