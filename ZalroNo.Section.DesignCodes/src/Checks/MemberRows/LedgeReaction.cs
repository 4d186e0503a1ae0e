/*
 * These are input records for ledge checks: one depth and one strength at the stage, shared by a
 * list of ledge reactions, one per entry.
 */
using System;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Immutable;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record LedgeReactions(
    Length Depth,
    Pressure StrengthAtTheStage,
    ImmutableArray<LedgeReaction> Ledges);

/// <summary>
/// Reaction values are plain doubles keyed by Guid, in kN per m only by their name; SlabSpan may be
/// null.
/// </summary>
public sealed record LedgeReaction(
    LedgeSide Side,
    Length Projection,
    Expr Setback,
    ImmutableDictionary<Guid, double> Reaction_kNPerM,
    Length? SlabSpan);
