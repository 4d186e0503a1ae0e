namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
///     A date range over which a document governs: <c>[<see cref="Start"/>, <see cref="End"/>)</c> — from its
///     effective date up to, and excluding, the withdrawal date (<c>null</c>: still in force).
/// </summary>
public sealed record InForcePeriod
{
    public InForcePeriod(DateOnly start, DateOnly? end = null)
    {
        // A null end skips the check; an end equal to the start is allowed and, with the end
        // excluded, leaves a period covering no day.
        if (end is { } endDate && endDate < start)
            throw new ArgumentOutOfRangeException(nameof(end), end, $"A document cannot stop governing ({endDate:O}) before it starts ({start:O}).");

        Start = start;
        End = end;
    }

    /// <summary>The date from which the document governs.</summary>
    public DateOnly Start { get; }

    /// <summary>The withdrawal date, or <c>null</c> while the document is still in force.</summary>
    public DateOnly? End { get; }
}
