using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The combination results pane's load grouping: a member list, the limit-state side it is judged on, and
/// the member whose results the scoped reads show. Only the nested arms derive from it.
/// </summary>
public abstract record LoadGrouping
{
    private readonly Guid? _governingMemberId;

    /// <summary>
    /// Private, so only the nested records can derive; that keeps every switch below exhaustive and
    /// its default arm unreachable.
    /// </summary>
    private LoadGrouping()
    {
    }

    /// <summary>
    /// Order matters: on the SLS side the first entry is the resolved member. Record equality
    /// compares this list by reference, so equal contents in separate lists do not make two
    /// groupings equal.
    /// </summary>
    public required IReadOnlyList<LoadGroupingMember> Members { get; init; }

    /// <summary>
    /// The limit-state side: fixed for the ULS design envelope and the all/SLS lists, read from the
    /// combination's <see cref="LimitState"/> for a single envelope or bare combination.
    /// </summary>
    public LoadGroupingSide Side => this switch
    {
        UlsDesignEnvelope => LoadGroupingSide.Uls,
        AllCombinations => LoadGroupingSide.Uls,
        SlsCombinations => LoadGroupingSide.Sls,
        EnvelopeCombination envelope => SideOf(envelope.LimitState),
        BareCombination bare => SideOf(bare.LimitState),
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
    };

    /// <summary>
    /// Any limit state other than ULS or an SLS one throws here. Nothing checks it at init, so a
    /// bad grouping fails only on the first read of Side or ResolvedMemberId.
    /// </summary>
    private static LoadGroupingSide SideOf(LimitState limitState) =>
        limitState == LimitState.ULS ? LoadGroupingSide.Uls
        : limitState.IsSls() ? LoadGroupingSide.Sls
        : throw new ArgumentOutOfRangeException(nameof(limitState), limitState,
            "Only ULS and SLS combinations are load groupings.");

    /// <summary>
    /// The governing member, which the scoped reads use on the ULS <see cref="Side"/>.
    /// </summary>
    public required Guid? GoverningMemberId
    {
        get => _governingMemberId;
        // Required, so every initializer must name it, though null is accepted. On the SLS side
        // ResolvedMemberId ignores it.
        init => _governingMemberId = value;
    }

    /// <summary>
    /// The side-appropriate member id for the scoped reads: the governing member on the ULS side, the first
    /// member on the SLS side. Null for an empty SLS grouping.
    /// </summary>
    public Guid? ResolvedMemberId => Side switch
    {
        LoadGroupingSide.Uls => GoverningMemberId,
        LoadGroupingSide.Sls => Members.Count == 0 ? null : Members[0].Id,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Side),
    };

    /// <summary>
    /// The <see cref="LoadGroupingSelection"/> arm this grouping persists under.
    /// </summary>
    public LoadGroupingSelection SelectionArm => this switch
    {
        UlsDesignEnvelope => LoadGroupingSelection.UlsDesignEnvelope.Instance,
        AllCombinations => LoadGroupingSelection.AllCombinations.Instance,
        SlsCombinations => LoadGroupingSelection.SlsCombinations.Instance,
        EnvelopeCombination envelope => new LoadGroupingSelection.Envelope(envelope.EnvelopeId),
        BareCombination bare => new LoadGroupingSelection.BareCombination(bare.CombinationId),
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
    };

    /// <summary>
    /// A single bare load combination.
    /// </summary>
    public sealed record BareCombination : LoadGrouping
    {
        public required Guid CombinationId { get; init; }

        public required string Name { get; init; }

        /// <summary>
        /// Must be ULS or an SLS state, or reading Side throws.
        /// </summary>
        public required LimitState LimitState { get; init; }
    }

    /// <summary>
    /// A single envelope combination under its catalog equation key.
    /// </summary>
    public sealed record EnvelopeCombination : LoadGrouping
    {
        public required Guid EnvelopeId { get; init; }

        public required string Name { get; init; }

        public required CombinationEquationKey EquationKey { get; init; }

        /// <summary>
        /// Same rule as the bare combination: ULS or SLS, else reading Side throws.
        /// </summary>
        public required LimitState LimitState { get; init; }
    }

    /// <summary>
    /// The ULS design envelope, its members also grouped by parent.
    /// </summary>
    public sealed record UlsDesignEnvelope : LoadGrouping
    {
        public required IReadOnlyList<LoadGroupingParentGroup> MembersByParent { get; init; }
    }

    /// <summary>
    /// Every combination, on the ULS side.
    /// </summary>
    public sealed record AllCombinations : LoadGrouping
    {
    }

    /// <summary>
    /// The SLS combinations.
    /// </summary>
    public sealed record SlsCombinations : LoadGrouping
    {
    }
}
