using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A geometry state defined by an outline and the voids cut from it.
/// </summary>
public abstract record VoidedOutlineGeometryState : GeometryState
{
	// Conditional, so the resolved outlines are collected with their states rather than living as long as the process.
	private static readonly ConditionalWeakTable<VoidedOutlineGeometryState, VoidedOutline> ResolvedOutlines = new ConditionalWeakTable<VoidedOutlineGeometryState, VoidedOutline>();

	/// <summary>
	/// Title of the single step that the concrete-area expression is wrapped in.
	/// </summary>
	private const string ConcreteAreaStep = "Concrete area";

	private readonly SectionOutline _Outline;

	private readonly ImmutableList<VoidShape> _Voids;

	private readonly GeometryOrigin _Origin;

	/// <summary>
	/// Each derived state supplies its own symbol for explicit voids. It is behaviour, not data, so
	/// it is kept out of the JSON.
	/// </summary>
	[JsonIgnore]
	protected abstract SymbolDef ExplicitVoidSymbol { get; }

	/// <summary>The outline the member's cross-section comes from — a rectangle or an explicit ring.</summary>
	public required SectionOutline Outline
	{
		get => _Outline;
		init => _Outline = value;
	}

	/// <summary>The voids cut from the outline before its area is totalled; empty for a member with none.</summary>
	public ImmutableList<VoidShape> Voids
	{
		get => _Voids;
		init => _Voids = value;
	}

	/// <summary>
	///   Where the outline came from; cited with the measured outline area when present.
	/// </summary>
	public GeometryOrigin Origin
	{
		get => _Origin;
		init => _Origin = value;
	}

	/// <summary>
	/// The overall dimensions come from the outline alone, because voids never change the extent.
	/// </summary>
	[JsonIgnore]
	public override double OverallWidth => Outline.OverallWidth_mm;

	[JsonIgnore]
	public override double OverallHeight => Outline.OverallHeight_mm;

	[JsonIgnore]
	public override double Area_mm2 => Resolve().Area.SquareMillimeters;

	[JsonIgnore]
	public override double TopPerimeter_mm => Resolve().TopPerimeter.Millimeters;

	[JsonIgnore]
	public override double BottomPerimeter_mm => Resolve().BottomPerimeter.Millimeters;

	[JsonIgnore]
	public override double LeftPerimeter_mm => Resolve().LeftPerimeter.Millimeters;

	[JsonIgnore]
	public override double RightPerimeter_mm => Resolve().RightPerimeter.Millimeters;

	[JsonIgnore]
	public override double CentroidY_mm => Resolve().Centroid.Y.Millimeters;

	[JsonIgnore]
	public override double WebWidth_mm => Resolve().MinimumWebWidth.Millimeters;

	[JsonIgnore]
	public override double CentroidX_mm => Resolve().Centroid.X.Millimeters;

	// A_c as the outline's own expression less one term per distinct circular void diameter (largest
	// first) and the terms of the explicit voids.
	[JsonIgnore]
	public override Expr AreaExpr
	{
		get
		{
			Expr expr = this.OutlineAreaExpr();
			// Circular diameters are taken in void order. Explicit voids map to null and are
			// dropped by OfType.
			List<double> circularDiameters = Voids.Select<VoidShape, double?>( v => v.Match( c => c.Diameter_mm, _ => ( double? )null ) )
				.OfType<double>().ToList();
			// The position in this list becomes the subscript. For example, diameters 100, 150,
			// 100 become d_1 = 150 and d_2 = 100, and d_2 carries a count of 2.
			List<double> distinctDiameters = circularDiameters.Distinct().OrderByDescending( d => d ).ToList();
			foreach(double diameter in distinctDiameters)
				expr -= CircularVoidsExpr( diameter, circularDiameters.Count( c => c == diameter ), distinctDiameters );
			foreach(Expr explicitVoid in ExplicitVoidTerms())
				expr -= explicitVoid;

			return Expr.Step( "A_c", expr, ConcreteAreaStep, UnitConversion.SquareMillimeters );
		}
	}

	// A rectangle reads as b·h; any other outline as the area measured inside its ring.
	private Expr OutlineAreaExpr() =>
		Outline.Match(
			r => Expr.Var( "b", r.Width_mm, "mm" ) with { Label = "section width" } *
				Expr.Var( "h", r.Height_mm, "mm" ) with { Label = "section depth" },
			e => this.MeasuredOutline( e.ResolveRing().EnclosedArea.SquareMillimeters ) );

	// The circular voids of one diameter: d alone when there is only one diameter, otherwise indexed;
	// the count multiplies the circle's area when there is more than one hole of that size.
	private static Expr CircularVoidsExpr( double diameter_mm, int count, List<double> allDiameters )
	{
		// The diameter comes from the same list, so IndexOf always finds it.
		string name = allDiameters.Count == 1 ? "d" : $"d_{allDiameters.IndexOf( diameter_mm ) + 1}";
		Expr voidArea = new Parens( Expr.Var( "π", Math.PI, null ) with { Label = "circle constant" } *
			new PowExpr( Expr.Var( name, diameter_mm, "mm" ) with { Label = "void diameter" }, 2 ) / 4 );

		// A lone hole of a size is written without a multiplier.
		return count == 1 ? voidArea : new Const( count, null ) * voidArea;
	}

	// One term per explicit void, measured off its ring; voids of the same size collapse into their
	// count times one area.
	private IEnumerable<Expr> ExplicitVoidTerms()
	{
		// The index is the 1-based position among all voids, circles included. For voids [circle,
		// explicit, explicit] the indices are 2 and 3.
		List<(int index, double area)> measured = Voids.Select( ( v, i ) => ( index: i + 1, area: v.Match( _ => ( double? )null, e => e.ResolveRing().EnclosedArea.SquareMillimeters ) ) )
			.Where( v => v.area != null ).Select( v => ( v.index, v.area!.Value ) ).ToList();
		if(measured.Count == 0)
			yield break;
		// A single explicit void never collapses. Sizes that match within tolerance are shown as
		// their average.
		if(measured.Count > 1 && AllTheSameSize( measured.Select( v => v.area ) ))
		{
			yield return new Const( measured.Count, null ) * Expr.Var( ExplicitVoidSymbol, measured.Average( v => v.area ), "mm²" ) with
				{ Label = "measured area of one void" };
			yield break;
		}

		foreach((int index, double area) in measured)
			yield return Expr.Var( ExplicitVoidSymbol.Indexed( Voids.Count == 1 ? null : index ), area, "mm²" ) with
				{ Label = "measured void area" };
	}

	// Equal within a relative tolerance that absorbs the round-off of measuring the rings.
	private static bool AllTheSameSize( IEnumerable<double> areas_mm2 )
	{
		List<double> areas = areas_mm2.ToList();
		// Callers pass at least two areas, so Max and Min have values.
		double max = areas.Max();

		// The tolerance is relative to the largest area. For a largest area of 1,000,000 mm², a
		// spread of up to 1 mm² still counts as the same size.
		return max - areas.Min() <= 1e-6 * max;
	}

	// The outline is measured, not derived from its dimensions, so its term carries its own symbol —
	// annotated with where it came from when the origin is known.
	private Var MeasuredOutline( double value_mm2 ) => this.Origin is { } origin
		? Expr.Var( "A_outline", value_mm2, "mm²" ) with { Label = "area inside the outline", Annotation = MeasuredFrom( origin ) }
		: Expr.Var( "A_outline", value_mm2, "mm²" ) with { Label = "area inside the outline", Explanation = GeometryProvenanceCopy.MeasuredFromOwnBoundary() };

	// Cites the catalogue profile or the traced drawing the outline came from.
	private string MeasuredFrom( GeometryOrigin origin ) =>
		origin.Match(
			profile => GeometryProvenanceCopy.MeasuredFromCatalogProfile( GeometryOriginStandings.CitationFor( profile ) ),
			TracedCitation );

	// A traced drawing reads as imported or as edited, depending on how the geometry stands against it.
	private string TracedCitation( GeometryOrigin.TracedDrawing origin ) =>
		GeometryOriginStandings.GradeTracedDrawing( this, origin ) switch
		{
			TracedDrawingStanding.AsImported => GeometryProvenanceCopy.MeasuredFromTracedDrawing( origin.File, origin.Layer, origin.Closure?.Sentence, origin.Declarations?.Sentence ),
			TracedDrawingStanding.Edited => GeometryProvenanceCopy.MeasuredFromEditedDrawing( origin.File, origin.Layer, origin.Closure?.Sentence, origin.Declarations?.Sentence )
		};

	// The outline's ring with every void's ring as an inner ring. Memoised per state so repeated
	// property reads share one result.
	public VoidedOutline Resolve() =>
		ResolvedOutlines.GetValue(
			this,
			state => VoidedOutline.Create(
				state.Outline.ResolveRing(),
				[.. state.Voids.Select( v => v.ResolveRing() )] ) );

	/// <summary>
	/// Voids defaults to empty rather than null, so states built without voids still resolve and
	/// total correctly.
	/// </summary>
	protected VoidedOutlineGeometryState() : base() =>
		this._Voids = ImmutableList<VoidShape>.Empty;
}
