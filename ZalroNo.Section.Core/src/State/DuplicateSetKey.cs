namespace ZalroNo.Section.Core.State;

/// <summary>
/// Identity for a set of duplicate-element warnings.
/// Joins member IDs within a group with ',' and joins groups with '|'.
/// Yields null when there is nothing to join.
/// </summary>
public sealed record DuplicateSetKey
{
    private DuplicateSetKey(string value)
    {
        Value = value;
    }

    public string Value { get; }

    /// <summary>No duplicate set: an empty key, which no set of groups ever produces.</summary>
    public static DuplicateSetKey None { get; } = new(string.Empty);

    public static DuplicateSetKey? Of(IEnumerable<IEnumerable<Guid>> groups)
    {
        var raw = string.Join("|", groups.Select(g => string.Join(",", g)));
        // A single empty group also yields null, but two empty groups join to "|" and give a key.
        return raw.Length == 0 ? null : new DuplicateSetKey(raw);
    }
}
