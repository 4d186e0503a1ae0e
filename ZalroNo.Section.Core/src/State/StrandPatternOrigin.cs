using ZalroNo.Section.PrefabCatalog;

using System;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// How a strand arrangement came to be on the section being edited — and, for a saved one, its
/// identity — or <see langword="null"/> when the designer entered it by hand.
/// </summary>
/// <remarks>
/// A pattern is either traced to a published catalog position or taken from the designer's own
/// library. <c>[JsonPolymorphic]</c> writes the <c>patternType</c> discriminant alongside the data.
/// </remarks>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "patternType")]
[JsonDerivedType(typeof(Published), nameof(Published))]
[JsonDerivedType(typeof(Saved), nameof(Saved))]
public abstract record StrandPatternOrigin
{
    /// <summary>
    /// Only the nested records can call this private constructor, so Published and Saved are the
    /// only kinds and Match covers every case. Their nameof names are written as the patternType
    /// value, so renaming either record changes stored JSON.
    /// </summary>
    private StrandPatternOrigin()
    {
    }

    /// <summary>
    /// Calls the handler that matches this origin's kind and returns its result.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<Published, TResult> published,
        Func<Saved, TResult> saved);

    /// <summary>
    /// A pattern traced to a published catalog position, carrying that position's provenance.
    /// </summary>
    public sealed record Published : StrandPatternOrigin
    {
        private readonly string _profileId = "";
        private readonly string _rung = "";
        private readonly string _alternativeSymbol = "";
        private readonly int _catalogRevision;
        private readonly string _source = "";

        /// <summary>
        /// The catalog id of the profile that publishes this pattern.
        /// </summary>
        public required string ProfileId
        {
            get => _profileId;
            // The check runs inside init, so an object initializer or deserialization that
            // supplies a blank or whitespace-only id throws there.
            init => _profileId = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException(
                    "An applied strand pattern records the catalog id of the profile that publishes it.",
                    nameof(ProfileId))
                : value;
        }

        /// <summary>
        /// The rung this pattern was ordered by.
        /// </summary>
        public required string Rung
        {
            get => _rung;
            init => _rung = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException(
                    "An applied strand pattern records the rung it was ordered by.",
                    nameof(Rung))
                : value;
        }

        /// <summary>
        /// The position's alternative table symbol, verbatim from the catalog.
        /// </summary>
        public required string AlternativeSymbol
        {
            get => _alternativeSymbol;
            init => _alternativeSymbol = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException(
                    "An applied strand pattern records the strand alternative it was ordered in.",
                    nameof(AlternativeSymbol))
                : value;
        }

        /// <summary>
        /// Which revision of the catalog this pattern came from.
        /// </summary>
        public required int CatalogRevision
        {
            get => _catalogRevision;
            // Zero and negative values throw. The first accepted revision is 1.
            init => _catalogRevision = value <= 0 ? throw new ArgumentOutOfRangeException(nameof(CatalogRevision), value, "A catalog revision is numbered from 1.") : value;
        }

        /// <summary>
        /// The published source the positions were transcribed from.
        /// </summary>
        public required string Source
        {
            get => _source;
            init => _source = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException(
                    "An applied strand pattern records the published source its positions were transcribed from.",
                    nameof(Source))
                : value;
        }

        /// <summary>
        /// The position's cut as the designer ordered it.
        /// </summary>
        public SlabCut Cut
        {
            // Cut is neither required nor checked, so an unset cut holds its type's default.
            get;
            init;
        }

        /// <summary>
        /// This origin as the <see cref="StrandPatternRef"/> that identifies which pattern is in play.
        /// </summary>
        [JsonIgnore]
        public StrandPatternRef Pattern => new(Rung, AlternativeSymbol);

        /// <summary>
        /// A Published origin always calls the published handler and never the saved one.
        /// </summary>
        public override TResult Match<TResult>(
            Func<Published, TResult> published,
            Func<Saved, TResult> saved) => published(this);
    }

    /// <summary>
    /// An arrangement taken from a pattern in the designer's own library, keeping the identity
    /// needed to find it again and what it said at the time.
    /// </summary>
    public sealed record Saved : StrandPatternOrigin
    {
        private readonly string _name = "";

        /// <summary>
        /// Being required, the id must be set in every initializer, and System.Text.Json rejects a
        /// payload without it. Its value is not checked.
        /// </summary>
        public required Guid PatternId
        {
            get;
            init;
        }

        /// <summary>The name the pattern was saved under.</summary>
        public required string Name
        {
            get => _name;
            // Name is checked the same way as the Published fields: a blank or whitespace-only
            // name throws during initialization.
            init => _name = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException(
                    "A saved strand pattern records the name it was saved under.",
                    nameof(Name))
                : value;
        }

        /// <summary>The arrangement's note at the time it was saved.</summary>
        public string Note
        {
            // Unlike Name, Note is neither required nor checked, so it can be left unset.
            get;
            init;
        }

        /// <summary>The day the pattern was saved.</summary>
        public required DateOnly SavedOn
        {
            get;
            init;
        }

        /// <summary>
        /// A Saved origin always calls the saved handler and never the published one.
        /// </summary>
        public override TResult Match<TResult>(
            Func<Published, TResult> published,
            Func<Saved, TResult> saved) => saved(this);
    }
}

/// <summary>
/// Identifies one strand pattern: the rung it is ordered by together with its alternative table
/// symbol. Carried by <see cref="StrandPatternOrigin.Published"/>.
/// </summary>
public sealed record StrandPatternRef(string Rung, string AlternativeSymbol);
