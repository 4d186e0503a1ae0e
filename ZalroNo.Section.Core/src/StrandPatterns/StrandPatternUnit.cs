namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>One choosable unit of a saved pattern: a tendon on a discrete layout or a layer on a smeared slab, with a displayable position.</summary>
public sealed record StrandPatternUnit
{
    /// <summary>
    /// This is the strand's or layer's own id, the key Keeping filters on.
    /// </summary>
    public required Guid Id { get; init; }

    public required string Name { get; init; }

    public required string Where { get; init; }
}
