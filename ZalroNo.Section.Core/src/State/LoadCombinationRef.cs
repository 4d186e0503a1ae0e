using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Identity-stable reference to a <see cref="LoadCombinationState"/>: the combo's own Guid for
/// user-authored combinations, or the <see cref="GeneratedSubCombinationIdentity"/> for generated
/// sub-envelope combinations, which are referenced by value.
/// </summary>
[JsonDerivedType(typeof(UserAuthored), "user")]
[JsonDerivedType(typeof(Generated), "generated")]
public abstract record LoadCombinationRef
{
    /// <summary>The live id this ref resolves to in a given session.</summary>
    [JsonIgnore] public abstract Guid RuntimeId { get; }

    /// <summary>Re-points this ref at a freshly loaded session's ids; unmapped ids pass through unchanged.</summary>
    public abstract LoadCombinationRef Remap(
        IReadOnlyDictionary<Guid, Guid> basicLoadIdMap,
        IReadOnlyDictionary<Guid, Guid> loadCombinationIdMap);

    /// <summary>Identity ref of a live combo — generated combos by their identity, everything else by id.</summary>
    public static LoadCombinationRef For(LoadCombinationState combination)
        => combination.GeneratedIdentity is { } identity
            ? new Generated { Identity = identity }
            : new UserAuthored(combination.Id);

    /// <summary>A ref to a user-authored combination by its id.</summary>
    public sealed record UserAuthored(Guid LoadCombinationId) : LoadCombinationRef
    {
        /// <summary>
        /// Valid only while the user combination keeps this id; Remap moves it onto a reloaded
        /// session's id.
        /// </summary>
        [JsonIgnore] public override Guid RuntimeId => LoadCombinationId;

        public override LoadCombinationRef Remap(
            IReadOnlyDictionary<Guid, Guid> basicLoadIdMap,
            IReadOnlyDictionary<Guid, Guid> loadCombinationIdMap)
            => loadCombinationIdMap.TryGetValue(LoadCombinationId, out var mapped)
                ? new UserAuthored(mapped)
                : this;
    }

    /// <summary>A ref to a generated sub-envelope combination, referenced by its value.</summary>
    public sealed record Generated : LoadCombinationRef
    {
        public required GeneratedSubCombinationIdentity Identity { get; init; }

        /// <summary>
        /// The runtime id is read from the identity, not stored on the ref.
        /// </summary>
        [JsonIgnore] public override Guid RuntimeId => Identity.DeterministicId;

        public override LoadCombinationRef Remap(
            IReadOnlyDictionary<Guid, Guid> basicLoadIdMap,
            IReadOnlyDictionary<Guid, Guid> loadCombinationIdMap)
            => this with { Identity = Identity.RemapLoadIds(basicLoadIdMap) };
    }
}
