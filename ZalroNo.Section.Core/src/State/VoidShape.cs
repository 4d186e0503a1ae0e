using System.Collections.Immutable;
using System.Text.Json.Serialization;

using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.Core.State;

/// <summary>
///   One void cut from a section's outline: either a circle or an explicit polygon ring.
/// </summary>
[JsonPolymorphic( TypeDiscriminatorPropertyName = "voidType" )]
[JsonDerivedType( typeof(Circular), "Circular" ), JsonDerivedType( typeof(Explicit), "Explicit" )]
public abstract record VoidShape
{
	/// <summary>The ring this void cuts.</summary>
	public abstract BoundaryRing ResolveRing();

	/// <summary>
	/// This gives exhaustive dispatch over the two shapes. The private constructor keeps Circular
	/// and Explicit as the only subclasses.
	/// </summary>
	public abstract TResult Match<TResult>( Func<Circular, TResult> circular, Func<Explicit, TResult> @explicit );

	/// <summary>A circular void.</summary>
	public sealed record Circular : VoidShape
	{
		/// <summary>
		///   The number of segments the circle is approximated with.
		/// </summary>
		public const Int32 RingVertexCount = 128;

		private readonly Double _Diameter_mm;

		public Circular() : base() { }

		/// <summary>The diameter of the hole.</summary>
		public required Double Diameter_mm { get => this._Diameter_mm; init => this._Diameter_mm = value > 0 ? value : throw new ArgumentOutOfRangeException( nameof( this.Diameter_mm ), value, "A circular void needs a diameter greater than zero." ); }

		/// <summary>Horizontal centre of the hole.</summary>
		public required Double CenterX_mm { get; init; }

		/// <summary>Vertical centre of the hole.</summary>
		public required Double CenterY_mm { get; init; }

		public override TResult Match<TResult>( Func<Circular, TResult> circular, Func<Explicit, TResult> @explicit ) => circular( this );

		/// <summary>
		/// The resolved ring is a 128-segment polygon, so its area differs slightly from the π·d²/4
		/// cited in reports.
		/// </summary>
		public override BoundaryRing ResolveRing() => BoundaryRing.Circle(
			new Point( Length.FromMillimeters( this.CenterX_mm ), Length.FromMillimeters( this.CenterY_mm ) ),
			Length.FromMillimeters( this.Diameter_mm ), RingVertexCount );
	}

	/// <summary>A void given by an explicit polygon ring.</summary>
	public sealed record Explicit : VoidShape
	{
		/// <summary>
		/// These are the coordinates exactly as given. They are the only input to equality and
		/// hashing.
		/// </summary>
		private readonly ImmutableArray<Double> _Boundary_mm;

		/// <summary>
		/// The ring is built in the Boundary_mm initializer, so bad coordinates throw during
		/// construction or deserialisation. It is left out of equality.
		/// </summary>
		private readonly BoundaryRing _ResolvedRing;

		public Explicit() : base() { }

		/// <summary>The void's ring as flat coordinates: x0, y0, x1, y1, ….</summary>
		public required ImmutableArray<Double> Boundary_mm { get => this._Boundary_mm; init => this._ResolvedRing = BoundaryRing.FromFlatMillimeters( ( this._Boundary_mm = value ), nameof( this.Boundary_mm ) ); }

		/// <summary>The number of distinct vertices of the ring.</summary>
		[JsonIgnore]
		public Int32 VertexCount => this._ResolvedRing.Points.Count - 1;

		/// <summary>The ring, resolved once when <see cref="Boundary_mm"/> is set.</summary>
		public override BoundaryRing ResolveRing() => this._ResolvedRing;

		public override TResult Match<TResult>( Func<Circular, TResult> circular, Func<Explicit, TResult> @explicit ) => @explicit( this );

		/// <summary>
		///   Creates an explicit void from a ring.
		/// </summary>
		public static Explicit Of( BoundaryRing ring )
		{
			// The ring is re-flattened and resolved again through the Boundary_mm initializer.
			ArgumentNullException.ThrowIfNull( ring );

			return new Explicit { Boundary_mm = ring.ToFlatMillimeters() };
		}

		/// <summary>
		/// Comparison is by coordinate sequence only. The same ring starting at another vertex or
		/// wound the other way is unequal.
		/// </summary>
		public Boolean Equals( Explicit? other ) =>
			other is not null && this._Boundary_mm.AsSpan().SequenceEqual( other._Boundary_mm.AsSpan() );

		/// <summary>
		/// The hash covers the same coordinates as Equals, so equal voids hash alike.
		/// </summary>
		public override Int32 GetHashCode()
		{
			HashCode hash = new HashCode();
			foreach(Double coordinate in this._Boundary_mm)
				hash.Add( coordinate );

			return hash.ToHashCode();
		}
	}

	private VoidShape() : base() { }
}
