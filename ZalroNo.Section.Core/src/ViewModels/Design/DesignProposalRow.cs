using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// Display row for the Design &amp; Proposals ranking list, combining the ranked
/// <see cref="DesignProposal"/> with its comparison deltas, verification, and
/// rates.
/// </summary>
/// <remarks>
/// Compiled XAML bindings cannot reach properties on an anonymous type, so the
/// handoff projection must be a named type.
/// </remarks>
/// <param name="Id">Stable row identity.</param>
/// <param name="Rank">
/// The proposal's rank, or <see langword="null"/> when it has none.
/// </param>
/// <param name="Proposal">The underlying ranked proposal.</param>
/// <param name="Priced">The proposal priced at the applicable rates.</param>
/// <param name="Objective">The objective this proposal was ranked under.</param>
/// <param name="BaselineDelta">
/// Per-figure delta between this proposal and the comparison baseline.
/// </param>
/// <param name="BaselineVerification">
/// The design-check run of the comparison baseline.
/// </param>
/// <param name="Rates">The material rates the proposal was priced with.</param>
/// <param name="Headline">Headline figures for the selected objective.</param>
/// <param name="Secondary">Secondary comparison figures.</param>
/// <param name="IsProvisional">Whether the proposal is provisional.</param>
/// <param name="IsApplied">Whether the proposal is the one applied to the section.</param>
/// <param name="DifferenceFromCurrent">
/// A plain-language note on how the proposal differs from the current design.
/// </param>
public sealed record DesignProposalRow(
    Guid Id,
    int? Rank,
    DesignProposal Proposal,
    CalcExpr Priced,
    DesignObjective Objective,
    ProposalFigureDelta BaselineDelta,
    DesignCheckRun BaselineVerification,
    MaterialRateResolution Rates,
    ImmutableList<ProposalQuantityFigure> Headline,
    ImmutableList<ProposalQuantityFigure> Secondary,
    bool IsProvisional,
    bool IsApplied,
    string DifferenceFromCurrent)
{
    /// <summary>
    /// The proposal currently applied to the section, or <see langword="null"/>
    /// when there is none.
    /// </summary>
    public DesignProposal? Current { get; init; }

    /// <summary>Whether the currently applied section was a section-free pick.</summary>
    public bool SectionWasFree { get; init; }

    /// <summary>Whether this row is the current design.</summary>
    public bool IsCurrent { get; init; }

    /// <summary>Whether this row is expanded.</summary>
    public bool IsOpen { get; init; }

    /// <summary>Whether this row is shown; shown by default.</summary>
    public bool IsShown { get; init; } = true;

    /// <summary>The section resize this proposal implies.</summary>
    public SectionResize? Resize { get; init; }
}
