using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// How a cross-section's bars are defined: an explicit hand-tuned list, or a
/// generated pattern the user can regenerate.
/// </summary>
/// <remarks>
/// Both variants feed the same <see cref="ReinforcementState.Bars"/> everywhere a
/// layout is read; only editing differs — bar commands act on the list, and
/// pattern edits go through <see cref="ReinforcementState.EditBars"/>.
/// </remarks>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "layoutType")]
[JsonDerivedType(typeof(Explicit), "Explicit")]
[JsonDerivedType(typeof(Pattern), "Pattern")]
public abstract record ReinforcementLayout
{
    /// <summary>
    /// Only types in this assembly can derive, which keeps Match's two handlers covering every case
    /// shown here.
    /// </summary>
    private protected ReinforcementLayout()
    {
    }

    /// <summary>Dispatches to the matching case's handler.</summary>
    public abstract T Match<         T>(
        Func<Explicit, T>    explicitBars,
        Func<Pattern, T>     pattern);

    /// <summary>
    /// Bars the user placed by hand — the bar commands' target.
    /// </summary>
    public sealed record Explicit : ReinforcementLayout
    {
        /// <remarks>
        /// Init-only backing field for <see cref="Bars"/>.
        /// </remarks>
        private readonly System.Collections.Immutable.ImmutableList<ReinforcementBarState> _bars;

        /// <summary>The user-placed bars, in insertion order.</summary>
        public required System.Collections.Immutable.ImmutableList<ReinforcementBarState> Bars
        {
            get => _bars;
            init => _bars = value;
        }

        public override T Match<         T>(
            Func<Explicit, T>      explicitBars,
            Func<Pattern, T>       pattern) => explicitBars(this);
}

    /// <summary>
    /// A generated layout. User-placed bars that are not part of the pattern live
    /// in <see cref="Extras"/> and survive regeneration.
    /// </summary>
    public sealed record Pattern : ReinforcementLayout
{
    /// <remarks>
    /// Equality compares <see cref="Request"/> and the stored lists by reference;
    /// the cached <see cref="Bars"/> is outside the equality contract.
    /// </remarks>
    private readonly System.Collections.Immutable.ImmutableList<ReinforcementBarState> _extras = [];

    /// <summary>User-placed bars outside the generated pattern (order-preserving).</summary>
    public System.Collections.Immutable.ImmutableList<ReinforcementBarState> Extras
    {
        get => _extras;
        // Setting Extras clears the cached Bars; a with copy carries the old cache along, so
        // without the reset it would show the previous extras.
        init { _extras = value; _bars = null; }
    }

    /// <summary>
    /// Starts empty because DerivedBars is not serialized, so a pattern built without it shows only
    /// its extras.
    /// </summary>
    private readonly System.Collections.Immutable.ImmutableList<ReinforcementBarState> _derivedBars = [];

    /// <summary>
    /// Lazily built cache for Bars, where null means rebuild on the next read. It is not readonly
    /// because the Bars getter assigns it.
    /// </summary>
    private System.Collections.Immutable.ImmutableList<ReinforcementBarState> _bars;

    /// <summary>
    /// The generated bars for this cross-section, stored as data rather than
    /// recomputed on read.
    /// </summary>
    /// <remarks>
    /// <see cref="JsonIgnoreAttribute"/> like <see cref="Bars"/>: output of a request
    /// the persisted state already carries.
    /// </remarks>
    [JsonIgnore]
    public System.Collections.Immutable.ImmutableList<ReinforcementBarState> DerivedBars
    {
        get => _derivedBars;
        // Same cache reset as Extras, so new generated bars show on the next read.
        init { _derivedBars = value; _bars = null; }
    }

        /// <summary>The generated bars followed by the extras.</summary>
        [JsonIgnore]
        public System.Collections.Immutable.ImmutableList<ReinforcementBarState> Bars =>
            _bars ??= _extras.IsEmpty ? _derivedBars : _derivedBars.AddRange(_extras);

        /// <summary>The generator settings the shown pattern was built from.</summary>
        public required Services.Design.ReinforcementLayoutRequest Request { get; init; }

        /// <summary>
        /// The cache is left out, so copies that have or have not read Bars yet still compare equal
        /// when the request and both list references match.
        /// </summary>
        public bool Equals(Pattern? other) =>
            other is not null
            && Request == other.Request
            && ReferenceEquals(_extras, other._extras)
            && ReferenceEquals(_derivedBars, other._derivedBars);

        /// <summary>
        /// Uses the same three members as Equals and skips the cache, keeping equal patterns on
        /// equal hashes.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(Request, _extras, _derivedBars);

        public override T Match<         T>(
            Func<Explicit, T>      explicitBars,
            Func<Pattern, T>       pattern) => pattern(this);
}
}
