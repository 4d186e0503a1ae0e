#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

using UnitsNet;

using static System.Math;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// This is the concrete body of a cross section, that can be:
/// <list type="bullet">
/// <item><description> a <see cref="Whole"/> single concrete body outline - <see cref="VoidedOutline"/></description></item>
/// <item><description> or <see cref="Pieces"/> of <see cref="VoidedOutline"/> areas.</description></item>
/// </list>
/// All pieces can be calculated for:
/// <list type="bullet">
/// <item><description> <see cref="Area"/> </description></item>
/// <item><description>  <see cref="CentroidX"/> </description></item>
/// <item><description>  <see cref="CentroidY"/> - from the bottom</description></item>
/// <item><description>  <see cref="Width">Width</see> in the X axis direction</description></item>
/// <item><description>  <see cref="SecondMomentOfAreaX"/></description></item>
/// <item><description>  <see cref="Soffit"/> - Y level that is lower than anything else.</description></item>
/// <item><description>  <see cref="HasCores"/> - one or more.</description></item>
/// <item><description>  <see cref="CoreWidths"/> - in the X axis direction for each core.</description></item>
/// <item><description>  <see cref="LargestCoreArea"/>.</description></item>
/// </list>
/// </summary>
public abstract record ConcreteBody
{
	/// <summary>
	/// The private constructor lets only the nested Whole and Pieces derive, so the switches below
	/// need no fallback arm.
	/// </summary>
	private ConcreteBody() { }

	/// <summary>All <see cref="VoidedOutline"/> that <see cref="ConcreteBody"/> consists of, each being a piece.
	/// If the <see cref="ConcreteBody"/> instance is a <see cref="Whole"/> then this will return that one <see cref="VoidedOutline"/> as an immutable array too.
	/// </summary>
	public abstract ImmutableArray<VoidedOutline> Outlines { get; }

	/// <summary>
	/// The composite centroids divide by this sum, so it must not be zero. For pieces,
	/// SecondMomentOfAreaX shifts each piece to the body centroid. For example, two pieces of 0.1
	/// m² with I = 0.001 m⁴ and centroid Y 0.2 and 0.6 m give 0.002 + 2 × 0.1 × 0.2² = 0.01 m⁴.
	/// </summary>
	public Area Area => this switch
	{
		Whole { Outline: var singlePiece } => singlePiece.Area,
		Pieces { Outlines: var pieces} => Area.FromSquareMeters(pieces.Sum(piece => piece.Area.SquareMeters)),
	};

	/// <summary> Sum of the widths of all pieces in the X axis direction. </summary>
	public Length Width => Length.FromMeters(Outlines.Sum(piece => piece.Polygon.EnvelopeInternal.Width));

	/// <summary>
	/// The <see cref="VoidedOutline.Centroid"/> of the single piece, or the area weighted one if this is a composite <see cref="ConcreteBody"/>.
	/// </summary>
	public Length CentroidX => this switch
	{
		Whole { Outline: var singlePiece }                   => singlePiece.Centroid.X,
		Pieces { Outlines: var pieces } => Length.FromMeters(pieces.Sum(piece => piece.Area.SquareMeters * piece.Centroid.X.Meters)/ Area.SquareMeters)
	};

	/// <summary>
	/// The <see cref="VoidedOutline.Centroid"/> of the single piece, or the area weighted one if this is a composite <see cref="ConcreteBody"/>.
	/// </summary>
	public Length CentroidY  => this switch
	{
		Whole { Outline: var singlePiece }                   => singlePiece.Centroid.Y,
		Pieces { Outlines: var pieces } => Length.FromMeters(pieces.Sum(piece => piece.Area.SquareMeters * piece.Centroid.Y.Meters)/ Area.SquareMeters)
	};

	/// <summary> Moment of inertia to the horizontal centroid X axis only.
	/// </summary>
	public AreaMomentOfInertia SecondMomentOfAreaX => this switch
	{
		Whole { Outline: var singlePiece }                   => singlePiece.SecondMomentOfAreaX,
		Pieces { Outlines: var pieces} => AreaMomentOfInertia.FromMetersToTheFourth(pieces.Sum(piece => piece.SecondMomentOfAreaX.MetersToTheFourth
																							   + piece.Area.SquareMeters * Pow(piece.Centroid.Y.Meters - CentroidY.Meters, 2)))
	};

	/// <summary>
	/// Outlines is never empty (one for Whole, at least two for Pieces), so Min always has an
	/// element.
	/// </summary>
	public Length Soffit => Length.FromMeters(Outlines.Min(piece => piece.Polygon.EnvelopeInternal.MinY));

	/// <summary>
	/// Any interior ring of any piece counts as a core.
	/// </summary>
	public bool HasCores => Outlines.Any(piece => piece.Polygon.NumInteriorRings > 0 );

	/// <summary>
	/// The array from ToArray is referenced nowhere else, so wrapping it without a copy keeps the
	/// result unchanged. There is one envelope width per hole, in ring order across pieces.
	/// </summary>
	public ImmutableArray<Length> CoreWidths => ImmutableCollectionsMarshal.AsImmutableArray(Outlines
	                                            .SelectMany(piece => piece.Polygon.Holes)
	                                            .Select(core => Length.FromMeters(core.EnvelopeInternal.Width))
	                                            .ToArray());

	/// <summary>
	/// Each hole ring becomes a polygon only so its area can be read. With no cores the result is
	/// zero, so Max does not throw on an empty sequence.
	/// </summary>
	public Area LargestCoreArea => Area.FromSquareMeters(Outlines
	                                                     .SelectMany(piece => piece.Polygon.Holes
		                                                                 .Select(core => piece.Polygon.Factory.CreatePolygon(core).Area))
	                                                     .DefaultIfEmpty(0d)
	                                                     .Max()
	                                                    );


	public Length? A50Level() => this switch
	{
		Whole { Outline: var singlePiece }                   => singlePiece.A50Level(),
		Pieces { Outlines: var pieces } => VoidedOutline.A50Level(pieces)
	};

	public IReadOnlyList<OutlineWeb> Webs() => this switch
	{
		Whole { Outline: var singlePiece }                   => OutlineWebs.Of(singlePiece),
		Pieces { Outlines: var pieces } => OutlineWebs.Of(pieces)
	};

	/// <summary>A concrete body made of one single outline.</summary>
	public sealed record Whole(VoidedOutline Outline) : ConcreteBody
	{
		/// <summary>
		/// Builds a new one-element array on each access.
		/// </summary>
		public override ImmutableArray<VoidedOutline> Outlines => [Outline];
	}

	/// <summary>A concrete body made of two or more separate outlines.</summary>
	public sealed record Pieces : ConcreteBody
	{
		public Pieces(ImmutableArray<VoidedOutline> outlines)
		{
			// A single outline belongs in Whole. The seedless Aggregate in AreaExpr also relies on
			// this list being non-empty.
			Outlines = outlines.Length > 1
				           ? outlines
				           :  throw new ArgumentException($"A section in pieces is at least two of them, and this one is {outlines.Length}.", nameof(outlines));
		}

		/// <summary> Unlike in the <see cref="Whole"/> version, in here this is all the pieces that compose the concrete body.
		/// </summary>
		public override ImmutableArray<VoidedOutline> Outlines
		{
			// Set only in the constructor, after the length check.
			get;
		}

		/// <summary> Derives from <see cref="VoidedOutline.Area"/> of each <see cref="VoidedOutline"/> <see cref="Outlines"/>, calculated individually. </summary>
		/// <param name="description">A text that describes the context/origin of the values.</param>
		/// <returns> A tree of pure mathematical formula. </returns>
		public Expressions.Expr AreaExpr(string description) => Expressions.Expr
		                                                                     .Step("A_c", Outlines
		                                                                                  .Select((outline, index) => Expressions.Expr
		                                                                                                                          .Var($"A_c,{index + 1}", outline.Area.SquareMillimeters, "mm²")
		                                                                                                                          with
		                                                                                                                          { Label = "area of the piece" })
		                                                                                  .Cast<Expressions.Expr>().Aggregate((sum, piece) => sum + piece), description, Expressions.UnitConversion.SquareMillimeters);
	}
}
