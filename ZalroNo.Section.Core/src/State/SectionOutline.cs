/*
 * The outline a voided section is cut from, written to JSON with an "outlineType" discriminator of
 * "Rectangle" or "Explicit". A Rectangle builds its ring afresh on each ResolveRing call from its
 * two sizes. An Explicit outline builds its ring once, when Boundary_mm is set, and keeps it, so
 * its bounds and ResolveRing read that stored ring. Match hands each outline to the delegate for
 * its own kind.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.Core.State;

/// <summary>
///   The outline a voided section is cut from: a rectangle, or an explicit polygon ring.
/// </summary>
[JsonPolymorphic( TypeDiscriminatorPropertyName = "outlineType" )]
[JsonDerivedType( typeof(Rectangle), "Rectangle" ), JsonDerivedType( typeof(Explicit), "Explicit" )]
public abstract record SectionOutline
{
	/// <summary>The outline's ring.</summary>
	public abstract BoundaryRing ResolveRing();

	/// <summary>
	/// Derived from the outline and not written to JSON.
	/// </summary>
	[JsonIgnore]
	public abstract Double OverallWidth_mm { get; }

	[JsonIgnore]
	public abstract Double OverallHeight_mm { get; }

	public abstract TResult Match<TResult>( Func<Rectangle, TResult> rectangle, Func<Explicit, TResult> @explicit );

	/// <summary>A rectangle with its near corner at the origin.</summary>
	public sealed record Rectangle : SectionOutline
	{
		public Rectangle() : base() { }

		public required Double Width_mm { get; init; }

		public required Double Height_mm { get; init; }

		public override Double OverallWidth_mm => this.Width_mm;

		public override Double OverallHeight_mm => this.Height_mm;

		public override BoundaryRing ResolveRing() =>
			BoundaryRing.Rectangle( Length.FromMillimeters( this.Width_mm ), Length.FromMillimeters( this.Height_mm ) );

		public override TResult Match<TResult>( Func<Rectangle, TResult> rectangle, Func<Explicit, TResult> @explicit ) => rectangle( this );
	}

	/// <summary>An outline given by an explicit polygon ring.</summary>
	public sealed record Explicit : SectionOutline
	{
		private readonly ImmutableArray<Double> _Boundary_mm;

		/// <summary>
		/// Set inside the Boundary_mm init accessor together with _Boundary_mm, so the stored
		/// coordinates and the ring built from them always match.
		/// </summary>
		private readonly BoundaryRing _ResolvedRing;

		public Explicit() : base() { }

		/// <summary>The ring as flat coordinates: x0, y0, x1, y1, ….</summary>
		public required ImmutableArray<Double> Boundary_mm { get => this._Boundary_mm; init => this._ResolvedRing = BoundaryRing.FromFlatMillimeters( ( this._Boundary_mm = value ), nameof( this.Boundary_mm ) ); }

		/// <summary>
		/// Read from the bounds of the stored ring, not recomputed from the coordinates.
		/// </summary>
		public override Double OverallWidth_mm => this._ResolvedRing.Bounds.Width.Millimeters;

		public override Double OverallHeight_mm => this._ResolvedRing.Bounds.Height.Millimeters;

		public override BoundaryRing ResolveRing() => this._ResolvedRing;

		public override TResult Match<TResult>( Func<Rectangle, TResult> rectangle, Func<Explicit, TResult> @explicit ) => @explicit( this );

		/// <summary>Creates an explicit outline from a ring.</summary>
		public static Explicit Of( BoundaryRing ring )
		{
			ArgumentNullException.ThrowIfNull( ring );

			// The ring is flattened to coordinates, and the init accessor then builds the ring
			// back from them.
			return new Explicit { Boundary_mm = ring.ToFlatMillimeters() };
		}

		/// <summary>
		/// Compares the coordinates element by element, in order. An ImmutableArray compares by
		/// array reference, so without this override two outlines with the same points could be
		/// unequal. A ring listing the same points from a different starting vertex is still
		/// unequal.
		/// </summary>
		public Boolean Equals( Explicit? other ) =>
			other is not null && this._Boundary_mm.AsSpan().SequenceEqual( other._Boundary_mm.AsSpan() );

		/// <summary>
		/// Hashes every coordinate in order, so outlines equal under Equals hash alike.
		/// </summary>
		public override Int32 GetHashCode()
		{
			HashCode hash = new HashCode();
			foreach(Double coordinate in this._Boundary_mm)
				hash.Add( coordinate );

			return hash.ToHashCode();
		}
	}

	/// <summary>
	/// The private constructor means the two nested records are the only outlines.
	/// </summary>
	private SectionOutline() : base() { }
}
