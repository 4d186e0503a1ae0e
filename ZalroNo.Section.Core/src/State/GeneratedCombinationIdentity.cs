namespace ZalroNo.Section.Core.State;

using System.Collections.Immutable;
using System.Text.Json.Serialization;

public sealed record GeneratedCombinationIdentity
{
    public required DesignCodes.Combinations.CombinationEquationKey EquationKey { get; init; }

    public Guid? LeadingVariableLoadId { get; init; }

    public Guid? AccidentalLoadId { get; init; }

    /// <summary>
    /// Copying into a sorted set collapses duplicate ids and makes the caller's order irrelevant to
    /// equality and to the stable key.
    /// </summary>
    public GeneratedSubCombinationIdentity WithInferiorLoads(IEnumerable<Guid> inferiorLoadIds) =>
        new()
        {
            Envelope = this,
            InferiorLoadIds = ImmutableSortedSet.Create(inferiorLoadIds.ToArray())
        };

    /// <summary>
    /// Rebinds this envelope's load-id references (leading / accidental) onto another context's load ids through the
    /// provided "incoming id → local id" map. Ids that are absent from the map, and missing ids, are preserved unchanged.
    /// </summary>
    public GeneratedCombinationIdentity RemapLoadIds(IReadOnlyDictionary<Guid, Guid> loadIdMap) =>
        this with
        {
            LeadingVariableLoadId = Remap(this.LeadingVariableLoadId, loadIdMap),
            AccidentalLoadId = Remap(this.AccidentalLoadId, loadIdMap)
        };

    /// <summary>
    /// A null id, or one absent from the map, comes back unchanged.
    /// </summary>
    private static Guid? Remap(Guid? id, IReadOnlyDictionary<Guid, Guid> loadIdMap) =>
        id is { } guid && loadIdMap.TryGetValue(guid, out Guid mapped) ? mapped : id;

    /// <summary>
    /// DeterministicId hashes this text, so any change to its format changes every generated
    /// envelope id.
    /// </summary>
    [JsonIgnore]
    public string StableKey => $"gen-envelope|eq={IdentityKeys.Render(this.EquationKey)}|lead={IdentityKeys.Render(this.LeadingVariableLoadId)}|acc={IdentityKeys.Render(this.AccidentalLoadId)}";

    [JsonIgnore]
    public Guid DeterministicId => IdentityKeys.ToGuid(this.StableKey);
}

public sealed record GeneratedSubCombinationIdentity
{
    public required GeneratedCombinationIdentity Envelope { get; init; }

    public required ImmutableSortedSet<Guid> InferiorLoadIds { get; init; }

    // A sub-combination's identity is its envelope's identity plus the set of its inferior-load ids. Two subs of the same
    // envelope are equal exactly when their inferior-load sets contain the same ids, so equality/hash are hand-written
    // (a record's synthesized members would compare the set by reference).
    public bool Equals(GeneratedSubCombinationIdentity? other) =>
        other is not null
        && Envelope == other.Envelope
        && InferiorLoadIds.SetEquals(other.InferiorLoadIds);

    public override int GetHashCode()
    {
        HashCode hash = new();
        hash.Add(Envelope);
        foreach (Guid id in InferiorLoadIds) // ImmutableSortedSet.GetEnumerator yields the ids in sorted order
        {
            hash.Add(id);
        }
        return hash.ToHashCode();
    }

    /// <summary>
    /// Rebinds the envelope's and inferior-loads' load-id references through the "incoming id → local id" map. The
    /// envelope part reuses the envelope's remap; an inferior id absent from the map is preserved unchanged. The inferior
    /// set is re-sorted by the mapped ids.
    /// </summary>
    public GeneratedSubCombinationIdentity RemapLoadIds(IReadOnlyDictionary<Guid, Guid> loadIdMap) =>
        this with
        {
            Envelope = this.Envelope.RemapLoadIds(loadIdMap),
            InferiorLoadIds = ImmutableSortedSet.Create(this.InferiorLoadIds.Select(id => loadIdMap.TryGetValue(id, out Guid mapped) ? mapped : id).ToArray())
        };

    /// <summary>
    /// The "gen-sub" prefix keeps sub keys apart from envelope keys even when the envelope fields
    /// match.
    /// </summary>
    [JsonIgnore]
    public string StableKey => $"gen-sub|eq={IdentityKeys.Render(this.Envelope.EquationKey)}|lead={IdentityKeys.Render(this.Envelope.LeadingVariableLoadId)}|acc={IdentityKeys.Render(this.Envelope.AccidentalLoadId)}|inf={IdentityKeys.Render(this.InferiorLoadIds)}";

    [JsonIgnore]
    public Guid DeterministicId => IdentityKeys.ToGuid(this.StableKey);
}

/// <summary>
/// Rendering primitives for the generated identities' stable keys.
/// </summary>
internal static class IdentityKeys
{
    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens; a null id renders as "none".
    /// </summary>
    internal static string Render(Guid? id) => id is { } guid ? guid.ToString("N") : "none";

    /// <summary>
    /// Sorting the rendered text ordinally fixes the order, whatever order the ids arrive in.
    /// </summary>
    internal static string Render(IEnumerable<Guid> ids) => string.Join(",", ids.Select(id => id.ToString("N")).Order(StringComparer.Ordinal));

    // The enum's ToString form.
    internal static string Render(DesignCodes.Combinations.CombinationEquationKey key) => key.ToString();

    /// <summary>
    /// Takes the first 16 of SHA-256's 32 bytes, so equal keys always give equal Guids across runs.
    /// </summary>
    internal static Guid ToGuid(string stableKey) => new(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(stableKey)).AsSpan(0, 16));
}
