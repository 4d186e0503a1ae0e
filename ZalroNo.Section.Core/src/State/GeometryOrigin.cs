using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Where the drawn geometry of a section came from.
/// </summary>
/// <remarks>
/// <para>
/// Encoded as a type-discriminated union. A solid that came from a slip-form catalog carries
/// the profile it was picked by. A section traced off a drawing carries the drawing instead.
/// </para>
/// <para>
/// A traced section carries the boundary <i>as drawn</i>. <c>AsRead_mm</c> holds the vertices
/// as the drawing stated them, in millimetres and in reading order. <c>AsReadVoids_mm</c> holds
/// the holes as the drawing stated them, in reading order.
/// </para>
/// </remarks>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "originType")]
[JsonDerivedType(typeof(GeometryOrigin.CatalogProfile), nameof(GeometryOrigin.CatalogProfile))]
[JsonDerivedType(typeof(GeometryOrigin.TracedDrawing), nameof(GeometryOrigin.TracedDrawing))]
public abstract record GeometryOrigin
{
    /// <summary>
    /// The private constructor keeps every case nested in this record, which is what makes Match
    /// exhaustive.
    /// </summary>
    private GeometryOrigin()
    {
    }

    /// <summary>
    /// Exhaustive dispatch over the cases. Supply a function for each.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<CatalogProfile, TResult> catalogProfile,
        Func<TracedDrawing, TResult> tracedDrawing);

    /// <summary>The solid was picked by a slip-form catalog entry — that profile.</summary>
    public sealed record CatalogProfile : GeometryOrigin
    {
        /// <summary>
        /// Identifier of the catalog entry the section was picked by.
        /// </summary>
        public required string ProfileId
        {
            get => _profileId;
            init
            {
                // IsNullOrWhiteSpace also refuses a blank id. System.Text.Json runs init setters,
                // so a blank id in stored JSON fails deserialization too.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(
                        "A picked profile records the catalog id it was picked by.",
                        nameof(ProfileId));
                _profileId = value;
            }
        }

        /// <summary>
        /// The revision of the catalog this profile was picked from, numbered from 1.
        /// </summary>
        public required int CatalogRevision
        {
            get => _catalogRevision;
            init
            {
                // Zero and negative revisions are refused, since revisions are numbered from 1.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(
                        nameof(CatalogRevision), value,
                        "A catalog revision is numbered from 1.");
                _catalogRevision = value;
            }
        }

        /// <summary>
        /// Where the cut sits on the source web, when the pick recorded one; otherwise
        /// <see langword="null"/>.
        /// </summary>
        public SlabCut? Cut
        {
            get => _cut;
            // There is no check here: null means the pick recorded no cut.
            init => _cut = value;
        }

        private readonly string _profileId = "";
        private readonly int _catalogRevision;

        private readonly string _source = "";
        private readonly SlabCut? _cut;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<CatalogProfile, TResult> catalogProfile,
            Func<TracedDrawing, TResult> tracedDrawing) => catalogProfile(this);

        /// <summary>
        /// The published information the profile's dimensions were transcribed from. This is
        /// the place you would check the numbers against.
        /// </summary>
        public required string Source
        {
            get => _source;
            init
            {
                // A blank source is refused just like a blank id.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(
                        "A picked profile records the published source its dimensions were transcribed from.",
                        nameof(Source));
                _source = value;
            }
        }
    }

    /// <summary>
    /// The section traced off a drawing. It records which drawing, which layer, when, and the
    /// boundary as read.
    /// </summary>
    public sealed record TracedDrawing : GeometryOrigin
    {
        /// <summary>
        /// The drawing the boundary was traced from, as the support files put it. This is a file
        /// name, or a reference under the drawings directory. The record refuses a section
        /// traced off a nameless file.
        /// </summary>
        public required string File
        {
            get => _file;
            init
            {
                // A whitespace-only file name counts as nameless.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(
                        "A traced section records the drawing it was traced from.",
                        nameof(File));
                _file = value;
            }
        }

        /// <summary>
        /// The layer of the drawing the boundary was read from.
        /// </summary>
        public required string Layer
        {
            get => _layer;
            init
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(
                        "A traced section records which layer of the drawing the boundary was read from.",
                        nameof(Layer));
                _layer = value;
            }
        }

        /// <summary>
        /// The day the section was traced.
        /// </summary>
        public required DateOnly TracedOn
        {
            get => _tracedOn;
            init => _tracedOn = value;
        }

        /// <summary>
        /// How the page's own dimension ring was closed, when it was not closed as drawn.
        /// Otherwise <see langword="null"/>.
        /// </summary>
        public ClosedGaps? Closure
        {
            get => _closure;
            // Null means the dimension ring was closed as drawn.
            init => _closure = value;
        }

        /// <summary>
        /// What the page declared in the layers the import read the line and the holes from.
        /// Otherwise <see langword="null"/>.
        /// </summary>
        public DeclaredRings? Declarations
        {
            get => _declarations;
            // Null means the page declared nothing; Of returns null in that case.
            init => _declarations = value;
        }

        /// <summary>
        /// The boundary <i>exactly as the drawing read it</i>: the flat coordinate sequence
        /// <c>[x0, y0, x1, y1, …]</c> in millimetres, in reading order.
        /// </summary>
        public required ImmutableArray<double> AsRead_mm
        {
            get => _asRead_mm;
            init
            {
                _asRead_mm = value;
                // The ring is built when the property is set, so AsRead always matches the wire
                // array. Anything FromFlatMillimeters refuses fails while the record is being
                // built or deserialized.
                _asRead = BoundaryRing.FromFlatMillimeters(value, nameof(AsRead_mm));
            }
        }

        /// <summary>
        /// The holes the drawing stated, as read. Each hole's coordinates are in
        /// <see cref="AsRead_mm"/>'s flat form, in the order the drawing read them.
        /// </summary>
        /// <remarks>
        /// Empty when the drawing held no holes; a default array is refused.
        /// </remarks>
        public required ImmutableArray<ImmutableArray<double>> AsReadVoids_mm
        {
            get => _asReadVoids_mm;
            init
            {
                // This check runs before Select, because enumerating a default ImmutableArray
                // throws, and this way the error names the property.
                if (value.IsDefault)
                    throw new ArgumentException(
                        "A traced section records the holes it read; a drawing that held none records an empty list.",
                        nameof(AsReadVoids_mm));
                _asReadVoids_mm = value;
                // Each hole is read in order, so AsReadVoids[i] always comes from
                // AsReadVoids_mm[i].
                _asReadVoids = [.. value.Select(
                    static hole => BoundaryRing.FromFlatMillimeters(hole, nameof(AsReadVoids_mm)))];
            }
        }

        /// <summary>
        /// The boundary the drawing stated, read from <see cref="AsRead_mm"/>.
        /// </summary>
        [JsonIgnore]
        public BoundaryRing AsRead => _asRead;

        /// <summary>
        /// The holes the drawing stated, each read from <see cref="AsReadVoids_mm"/>, the wire form.
        /// </summary>
        [JsonIgnore]
        public ImmutableArray<BoundaryRing> AsReadVoids => _asReadVoids;

        private readonly string _file = "";
        private readonly string _layer = "";
        private readonly ImmutableArray<double> _asRead_mm;
        private readonly BoundaryRing _asRead;

        private readonly ImmutableArray<ImmutableArray<double>> _asReadVoids_mm;
        private readonly ImmutableArray<BoundaryRing> _asReadVoids;
        private readonly DateOnly _tracedOn;

        private readonly ClosedGaps? _closure;

        private readonly DeclaredRings? _declarations;

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<CatalogProfile, TResult> catalogProfile,
            Func<TracedDrawing, TResult> tracedDrawing) => tracedDrawing(this);

        /// <summary>
        /// Written by hand because ImmutableArray compares by reference, so the synthesized
        /// equality would call two reads of the same drawing unequal. This compares the wire arrays
        /// element by element and leaves out AsRead and AsReadVoids, since both are built from
        /// those arrays.
        /// </summary>
        public bool Equals(TracedDrawing? other)
        {
            if (other is null) return false;

            return File == other.File
                   && Layer == other.Layer
                   && TracedOn == other.TracedOn
                   && Closure == other.Closure
                   && Declarations == other.Declarations
                   && _asRead_mm.AsSpan().SequenceEqual(other._asRead_mm.AsSpan())
                   && SameRings(_asReadVoids_mm, other._asReadVoids_mm);
        }

        private static bool SameRings(
            ImmutableArray<ImmutableArray<double>> rings,
            ImmutableArray<ImmutableArray<double>> others)
        {
            // The lengths are compared first so the loop can index both arrays at once.
            if (rings.Length != others.Length) return false;
            for (var i = 0; i < rings.Length; i++)
                if (!rings[i].AsSpan().SequenceEqual(others[i].AsSpan())) return false;
            return true;
        }

        /// <summary>
        /// Must agree with Equals, so it hashes the coordinate values rather than the array
        /// references.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(File);
            hash.Add(Layer);
            hash.Add(TracedOn);
            hash.Add(Closure);
            hash.Add(Declarations);
            foreach (var value in _asRead_mm) hash.Add(value);
            foreach (var hole in _asReadVoids_mm)
            {
                // The hole length goes into the hash so that holes [1,2],[3,4] and [1,2,3],[4]
                // hash apart even though their values run in the same order.
                hash.Add(hole.Length);
                foreach (var value in hole) hash.Add(value);
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// How many boundaries the import closed before the boundary was traced, and the widest
    /// gap it closed.
    /// </summary>
    public sealed record ClosedGaps
    {
        /// <summary>The number of boundaries the import closed: never zero.</summary>
        public required int Rings
        {
            get => _rings;
            // No closure is recorded as a null Closure, so zero is refused here rather than
            // stored.
            init => _rings = value > 0
                ? value
                : throw new ArgumentOutOfRangeException(nameof(Rings), value,
                    "A recorded closure closed at least one boundary; record none as a null Closure.");
        }

        /// <summary>The widest gap any of them closed, in millimetres: never zero.</summary>
        public required double LargestGap_mm
        {
            get => _largestGap_mm;
            // A NaN fails the comparison and is refused along with zero and negative gaps.
            init => _largestGap_mm = value > 0
                ? value
                : throw new ArgumentOutOfRangeException(nameof(LargestGap_mm), value,
                    "A recorded closure closed a gap wider than zero.");
        }

        /// <summary>
        /// The closure as a sentence: the ring count and the largest gap, in the invariant culture.
        /// </summary>
        [JsonIgnore]
        public string Sentence =>
            string.Format(
                CultureInfo.InvariantCulture, "{0} ring{1} closed, largest gap {2:0.##} mm",
                Rings, Rings == 1 ? "" : "s", LargestGap_mm);

        private readonly int _rings;
        private readonly double _largestGap_mm;
    }

    /// <summary>
    /// What the drawing declared: the hole loops the page drew, and how many reinforcement bars,
    /// prestressing strands and marks it declared.
    /// </summary>
    /// <remarks>
    /// A section carries the record or nothing, never a fabricated zero.
    /// </remarks>
    public sealed record DeclaredRings
    {
        /// <summary>Declared holes.</summary>
        public required int Voids
        {
            get => _voids;
            // Voids must always be given, even when it is zero. The other counts default to zero
            // when left out.
            init => _voids = NotNegative(value, nameof(Voids));
        }

        /// <summary>
        /// Reinforcement bars the page declared.
        /// </summary>
        public int Bars
        {
            get => _bars;
            init => _bars = NotNegative(value, nameof(Bars));
        }

        /// <summary>
        /// Prestressing strands the page declared.
        /// </summary>
        public int Strands
        {
            get => _strands;
            init => _strands = NotNegative(value, nameof(Strands));
        }

        /// <summary>Marks the page declared.</summary>
        public int Marks
        {
            get => _marks;
            init => _marks = NotNegative(value, nameof(Marks));
        }

        /// <summary>
        /// Reinforcement bars declared by block marks.
        /// </summary>
        public int MarkBars
        {
            get => _markBars;
            init => _markBars = NotNegative(value, nameof(MarkBars));
        }

        /// <summary>
        /// The counts as a sentence, listing only the nonzero ones.
        /// </summary>
        [JsonIgnore]
        public string Sentence => string.Join(", ",
            Counted(Bars, "ring", "declared a reinforcement bar", "declared reinforcement bars")
                .Concat(Counted(MarkBars, "block mark", "declared a reinforcement bar", "declared reinforcement bars"))
                .Concat(Counted(Strands, "ring", "declared prestressing strands"))
                .Concat(Counted(Marks, "block mark", "declared prestressing strands"))
                .Concat(Counted(Voids, "ring", "declared a void", "declared voids")));

        /// <summary>
        /// The declared counts, or <see langword="null"/> when every count is zero or less.
        /// </summary>
        public static DeclaredRings? Of(int voids, int bars, int strands, int marks,
            int markBars) =>
            voids <= 0 && bars <= 0 && strands <= 0 && marks <= 0 && markBars <= 0
                ? null
                : new DeclaredRings { Voids = voids, Bars = bars, Strands = strands,
                    Marks = marks, MarkBars = markBars };

        private static IEnumerable<string> Counted(int count, string unit, string what,
            string? plural = null)
        {
            // Zero counts are left out of the sentence. Negative counts never reach here because
            // NotNegative refuses them.
            if (count == 0) yield break;

            // Voids 1 gives "1 ring declared a void" and Voids 2 gives "2 rings declared voids".
            // Strands has no plural form, so 3 gives "3 rings declared prestressing strands".
            yield return count == 1
                ? $"1 {unit} {what}"
                : string.Format(CultureInfo.InvariantCulture, "{0} {1}s {2}",
                    count, unit, plural ?? what);
        }

        /// <summary>
        /// Of sends every count through here, so a negative count next to a positive one throws
        /// instead of being dropped.
        /// </summary>
        private static int NotNegative(int value, string field) => value >= 0
            ? value
            : throw new ArgumentOutOfRangeException(field, value,
                "A declared-ring count is never negative.");

        private readonly int _voids;
        private readonly int _bars;
        private readonly int _strands;
        private readonly int _marks;
        private readonly int _markBars;
    }
}
