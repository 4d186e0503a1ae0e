using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// A precast element's own strand layout: rows at heights above the soffit, each row
/// holding the strand positions along it.
/// </summary>
/// <remarks>
/// <para>
/// Unlike a distributed pattern, these are positions <em>on the section</em>. They are
/// part of the saved element (format 1.35) rather than an editor diagnostic, which is
/// why the shape is the immutable record every other persisted state uses.
/// </para>
/// <para>
/// Every position is a strand seated in the outline. The envelope rule holds: a
/// cleared strand plane is meaningless, so a section with no strands states none rather than a
/// grid of cleared positions. A position's debonded lengths travel with it, so editing
/// one strand cannot shift another.
/// </para>
/// </remarks>
public sealed record OwnStrandLayout {
    private const double POSITION_TOLERANCE_mm = 1;

    private readonly double _diameter_mm;
    private readonly ImmutableArray<OwnStrandRow> _rows = ImmutableArray<OwnStrandRow>.Empty;

    /// <summary>
    /// All strands in the layout have the same diameter.
    /// </summary>
    public required double Diameter_mm {
        get => _diameter_mm;
        init {
            // Only catalogued diameters pass, which is why Area_mm2 can read the catalogue area
            // without checking for a missing value.
            if (!StrandSizeCatalog.AreaOf(value).HasValue) {
                throw new ArgumentOutOfRangeException(nameof(Diameter_mm), value,
                    $"A strand size the product knows: {string.Join(", ", StrandSizeCatalog.Strands.Select(s => $"Ø{s.Diameter_mm:0.0}"))}.");
            }

            _diameter_mm = value;
        }
    }

    /// <summary>
    /// Strand rows from the soffit, lowest first. Immutable so the equality the editor's
    /// relayout test relies on is of state, and so a saved layout cannot be mutated behind
    /// its geometry.
    /// </summary>
    public required ImmutableArray<OwnStrandRow> Rows {
        get => _rows;
        init {
            // Rejects a default array as well as an empty one. With every row also holding at
            // least one strand, the maximum over all strands always has an element to take.
            if (value.IsDefaultOrEmpty) {
                throw new ArgumentException("An own strand layout holds at least one row.", nameof(Rows));
            }

            _rows = value;
        }
    }

    /// <summary>
    /// A layout of the one size the product packages, dropping empty rows. A row that lost
    /// all its strands to re-spacing is gone rather than left on the section.
    /// </summary>
    public static OwnStrandLayout Of(double diameter_mm,
        IEnumerable<(double across_mm, double height_mm)> strands) =>
        Of(diameter_mm, strands.Select(strand => (strand.across_mm, strand.height_mm, default(DebondedLengths))));

    /// <summary>
    /// A layout of the one size the product packages, each strand carrying its debonding.
    /// </summary>
    public static OwnStrandLayout Of(double diameter_mm,
        IEnumerable<(double across_mm, double height_mm, DebondedLengths debonded)> strands) =>
        new() {
            Diameter_mm = diameter_mm,
            Rows = strands
                .GroupBy(strand => Math.Round(strand.height_mm, 1))
                .Select(row => new OwnStrandRow {
                    Height_mm = row.First().height_mm,
                    Strands = row.Select(strand => new OwnStrandPosition(strand.across_mm, strand.debonded)).ToArray().ToImmutableArray()
                }).ToArray().ToImmutableArray()
        };

    /// <summary>The area of one strand of the layout's size, in mm².</summary>
    [JsonIgnore]
    public double Area_mm2 => StrandSizeCatalog.AreaOf(Diameter_mm).Value;

    /// <summary>The number of strands over all rows.</summary>
    [JsonIgnore]
    public int StrandCount => Rows.Sum(row => row.Strands.Length);

    /// <summary>The longest total debonded length of any strand, both ends together, in m.</summary>
    [JsonIgnore]
    public double LongestDebondedLength_m =>
        Rows.SelectMany(row => row.Strands).Max(strand => strand.Debonded.Left_m + strand.Debonded.Right_m);

    /// <summary>
    /// The outline's own strand plane, resolved on the EC2 section frame: origin at the
    /// extreme-bottom-left fibre, y measured from the soffit.
    /// </summary>
    public static (double left_mm, double soffit_mm, double right_mm)? FrameOf(GeometryState geometry) {
        // A void breaks the scalar width: voided outlines spell their ducts in the ring,
        // so the frame reads the resolved outline rather than the width pair.
        if (geometry is VoidedOutlineGeometryState voided) {
            BoundaryBox bounds = voided.Outline.ResolveRing().Bounds;
            return (bounds.MinX.Millimeters, bounds.MinY.Millimeters, bounds.MaxX.Millimeters);
        }

        // Rectangular and inverted T outlines start at the origin and end at their overall width.
        // Any other geometry has no frame, so placing or looking up strands on it throws.
        return geometry is RectangularGeometryState or InvertedTGeometryState
            ? (0, 0, geometry.OverallWidth)
            : null;
    }

    /// <summary>The strands this layout occupies on a geometry, in the beam's coordinates.</summary>
    public ImmutableArray<StrandState> StrandsOn(GeometryState geometry) {
        ArgumentNullException.ThrowIfNull(geometry);
        (double left_mm, double soffit_mm, _) = FrameOf(geometry)
                                                ?? throw new InvalidOperationException(
                                                    "An own strand layout is placed on a hollow core section or a beam.");

        // Offsets each strand by the frame's left edge and soffit, rows in stored order and
        // strands in row order. That order is what the arrangement comparison relies on. For
        // example, a frame with left -600 and soffit 0 puts a strand 50 mm across in a row 40 mm
        // high at (-550, 40).
        return Rows.SelectMany(row => row.Strands.Select(strand => StrandState.Create(left_mm + strand.Across_mm, soffit_mm + row.Height_mm)))
                   .ToArray().ToImmutableArray();
    }

    /// <summary>
    /// The debonding the layout holds for the strand at a position. Debonding lives on the
    /// layout, not in <see cref="StrandState"/>, so the geometry mapping carries it across.
    /// </summary>
    public DebondedLengths DebondingAt(GeometryState geometry, double x_mm, double y_mm) {
        (double left_mm, double soffit_mm, _) = FrameOf(geometry)
                                                ?? throw new InvalidOperationException(
                                                    "An own strand layout needs a section frame.");

        // SingleOrDefault gives the default lengths when no strand lies within tolerance of the
        // point, and throws when two or more strands in the layout do.
        return Rows.SelectMany(row => row.Strands
                   .Where(strand => SamePosition(left_mm + strand.Across_mm, soffit_mm + row.Height_mm, x_mm, y_mm))
                   .Select(strand => strand.Debonded)).SingleOrDefault();
    }

    /// <summary>The element's discrete strand plane, every strand at the packaged size.</summary>
    public DiscreteStrands LayoutOn(GeometryState geometry, double initialStress_MPa) =>
        DiscreteStrands.Uniform(StrandsOn(geometry),
            Area_mm2,
            initialStress_MPa,
            Diameter_mm);

    /// <summary>
    /// Whether the element's plane is this layout: same size, same positions, same order.
    /// The editor seeds the grid from the layout and reads it back as <c>own:</c>; a plane
    /// it recognises as its own arrangement is this layout, not a distributed pattern.
    /// Stresses are not compared, only the arrangement, so a plane whose strands have moved
    /// is recognised as a pattern rather than a reseeded layout.
    /// </summary>
    public bool IsTheLayoutOf(PrestressLayout layout, GeometryState geometry) =>
        FrameOf(geometry).HasValue && layout.IsTheSameArrangementAs(LayoutOn(geometry, 1395));

    /// <summary>
    /// Both offsets must be strictly under the 1 mm tolerance: a strand 0.99 mm off in x still
    /// matches, one exactly 1.0 mm off does not.
    /// </summary>
    public static bool SamePosition(double x_mm, double y_mm, double otherX_mm, double otherY_mm) =>
        Math.Abs(x_mm - otherX_mm) < POSITION_TOLERANCE_mm && Math.Abs(y_mm - otherY_mm) < POSITION_TOLERANCE_mm;

    /// <summary>
    /// Compares the rows element by element. ImmutableArray's own equality compares the underlying
    /// array reference, so the generated record equality would call two equal layouts read
    /// separately unequal.
    /// </summary>
    public bool Equals(OwnStrandLayout? other) =>
        other is not null && Diameter_mm == other.Diameter_mm && Rows.SequenceEqual(other.Rows);

    /// <summary>
    /// Only the diameter, the row count and the first row feed the hash. Layouts equal under Equals
    /// share all three, so hashing stays consistent, but layouts differing only in later rows
    /// collide.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Diameter_mm, Rows.Length, Rows.FirstOrDefault());
}

/// <summary>
/// One row of strands: a height above the soffit and the position along it of each strand.
/// Each position carries its strand's debonded lengths: a strand moved along a row
/// must keep its own lengths, not take the whole row's.
/// </summary>
public sealed record OwnStrandRow {
    private readonly double _height_mm;
    private readonly ImmutableArray<OwnStrandPosition> _strands = ImmutableArray<OwnStrandPosition>.Empty;

    /// <summary>
    /// Height of the row above the soffit, in mm.
    /// </summary>
    public required double Height_mm {
        get => _height_mm;
        init {
            // The height must be finite and strictly above 0, so no row sits on the soffit itself.
            if (!double.IsFinite(value) || value <= 0) {
                throw new ArgumentOutOfRangeException(nameof(Height_mm), value, "A height above the soffit over 0 mm.");
            }

            _height_mm = value;
        }
    }

    /// <summary>
    /// Position of each strand along the row, in mm from the left edge. Immutable so the
    /// row's equality is a state comparison and the saved state cannot be mutated.
    /// </summary>
    public required ImmutableArray<OwnStrandPosition> Strands {
        get => _strands;
        init {
            // The position may be exactly 0 mm, on the left edge, but not negative, infinite or
            // NaN.
            if (value.IsDefaultOrEmpty || !value.All(strand => double.IsFinite(strand.Across_mm) && strand.Across_mm >= 0)) {
                throw new ArgumentException("A row holds at least one strand, each at 0 mm or more from the left edge.", nameof(Strands));
            }

            _strands = value;
        }
    }

    /// <summary>
    /// Element-wise comparison for the same reason as the layout. OwnStrandPosition is a record
    /// struct, so each position compares by its offset and its debonding.
    /// </summary>
    public bool Equals(OwnStrandRow? other) =>
        other is not null && Height_mm == other.Height_mm && Strands.SequenceEqual(other.Strands);

    /// <summary>
    /// Same scheme as the layout's hash: only the height, the strand count and the first strand
    /// feed it.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Height_mm, Strands.Length, Strands.FirstOrDefault());
}

/// <summary>
/// One strand seated at a row: its position along the row and its own debonded lengths.
/// Debonding belongs to the strand, not the row, so a strand moved along its row keeps
/// its lengths.
/// </summary>
public readonly record struct OwnStrandPosition(double Across_mm, DebondedLengths Debonded = default);
