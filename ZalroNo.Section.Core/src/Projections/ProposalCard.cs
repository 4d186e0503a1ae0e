/*
 * Bundles one design proposal with its identifier, an optional rank, its priced total, and two
 * immutable lists of priced figures: headline and secondary.
 */
using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

public sealed record ProposalCard(
        Guid Id,
        int? Rank,
        DesignProposal Proposal,
        CalcExpr Priced,
        ImmutableList<ProposalQuantityFigure> Headline,
        ImmutableList<ProposalQuantityFigure> Secondary)
{
}
