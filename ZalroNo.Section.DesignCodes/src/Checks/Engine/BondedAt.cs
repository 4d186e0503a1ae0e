/*
 * Immutable record grouping, for one bonded position, the share step expressions, the final
 * prestressed section, and separate transfer and final shares.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record BondedAt(
    ImmutableArray<StepExpr> Shares,
    PrestressedSection FinalSection,
    StepExpr TransferShare,
    StepExpr FinalShare);
