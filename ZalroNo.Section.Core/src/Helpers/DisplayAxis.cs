namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// A direction's display letter and its subscript.
/// </summary>
public sealed record DisplayAxis
{
    /// <summary>The letter to display.</summary>
    public required string Letter { get; init; }

    /// <summary>The letter in lowercase.</summary>
    public string Subscript => Letter.ToLowerInvariant();
}
