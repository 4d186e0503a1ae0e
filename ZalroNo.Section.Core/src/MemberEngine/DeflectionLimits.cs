namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The member's deflection limits as span-to-deflection ratios (EN 1168 §7.4.1 (4) and (5)): the
/// camber or sag a place may show, and the movement it may mark up under a later load.
/// </summary>
public sealed record DeflectionLimits(double SagSpanRatio, double MovementSpanRatio)
{
    /// <summary>Span / 250 for sag and span / 500 for movement.</summary>
    public static DeflectionLimits Default { get; } = new(250, 500);
}
