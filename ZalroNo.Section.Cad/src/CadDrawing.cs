using System.Collections.Immutable;

using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// The resolved result of reading one drawing. <see cref="BoundariesCutShort"/> falls back to
/// empty and <see cref="EntitiesDrawnDashed"/> falls back to zero; every other member is required.
/// </summary>
public sealed record CadDrawing
{
	/// <summary>Where the drawing came from — display and diagnostic context only, never identity.</summary>
	public required string Source { get; init; }

	/// <summary>The unit the drawing was resolved to, and which rule supplied it.</summary>
	public required CadUnitResolution Unit { get; init; }

	/// <summary>Every layer named in the file. A listing, never a validated reference.</summary>
	public required ImmutableArray<string> Layers { get; init; }

	/// <summary>
	/// The candidates in <em>z-rank</em> order — smallest area first, so a candidate's rank is its
	/// position in this array.
	/// </summary>
	public required ImmutableArray<CadRegion> Regions { get; init; }

	/// <summary>
	/// Candidates turned away before reading — a configured layer or block, a multi-boundary
	/// shape, a malformed entity — so the user is shown what was turned away rather than a blank.
	/// </summary>
	public required ImmutableArray<CadRejection> Rejections { get; init; }

	/// <summary>
	/// How many candidate entities were drawn dashed through a non-continuous linetype — a
	/// data-quality note. <c>0</c> is the default.
	/// </summary>
	public int EntitiesDrawnDashed { get; init; }

	/// <summary>
	/// The dead-ends met while tracing: paths that failed to close into a boundary. Empty by default.
	/// </summary>
	public ImmutableArray<TracedPath> BoundariesCutShort { get; init; } = ImmutableArray<TracedPath>.Empty;

	/// <summary>
	/// The block cross-sections the file's <c>INSERT</c>s resolved against a configured mapping,
	/// each placed symbol's footprint as a region.
	/// </summary>
	public required ImmutableArray<CadPlacedSymbol> Symbols { get; init; }

	/// <summary>
	/// Text in the file that was <em>not</em> a sheet field: notes, dimension callouts, leader
	/// annotations.
	/// </summary>
	public required ImmutableArray<CadAnnotation> Annotations { get; init; }

	/// <summary>
	/// The titleblock fields discovered from where the drawing's own text places them — labels with
	/// their values beside them.
	/// </summary>
	public required ImmutableArray<CadSheetField> SheetFields { get; init; }
}
