/*
 * Represents a tendon-spacing outcome as one of three closed cases, each carrying the spacing
 * rule: individual disks, an optional governing gap for a smeared slab, or the rule alone.
 */
using ZalroNo.Section.DesignCodes.Eurocode2;

using System.Collections.Generic;
using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record TendonSpacingReading
{
    private TendonSpacingReading() { }

    /// <summary>
    /// Each case's positional Rule parameter implements this property, so callers can read the rule
    /// without matching on the case.
    /// </summary>
    public abstract TendonSpacingEvaluator.TendonSpacingRule Rule { get; init; }

    public sealed record Discrete(
      TendonSpacingEvaluator.TendonSpacingRule Rule,
      IReadOnlyList<TendonSpacingEvaluator.TendonDisk> Disks) : TendonSpacingReading;

    public sealed record SmearedSlab(
        TendonSpacingEvaluator.TendonSpacingRule Rule,
        (double gap, TendonSpacingEvaluator.SpacingDirection direction, double width)? Governing) : TendonSpacingReading;


    /// <summary>
    /// Carries the rule but no disks or gap.
    /// </summary>
    public sealed record SuppliersPositions(TendonSpacingEvaluator.TendonSpacingRule Rule) : TendonSpacingReading;
}
