using System.Collections.Immutable;

using ACadSharp;

using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.Cad;

/// <summary>The shape an instance of a named symbol block is allowed to take: <see cref="Exactly"/> instances must match the drawing exactly, <see cref="Form"/> instances must only be roughly as drawn - an instance of the named member, not one of a structurally different variant.</summary>
public sealed record CadSymbolShape(string Exactly, string Form);

/// <summary>A freestanding text element (<c>TEXT</c> or <c>MTEXT</c>) taken straight from the drawing - a PE's name or an engineer's note about a section, whatever its text says. Not structurally attached to any geometry: a label, not a dimension.</summary>
public sealed record CadAnnotation(string Layer, Point Position, string Text);

/// <summary>One value from a title block's attribute on a layout - a value in the drawing belonging to the block whose name it carries, not a value that still has to be looked up by the block's name.</summary>
public sealed record CadSheetField(string Layout, string Block, string Tag, string Value);

/// <summary>How a symbol mapping's shape constraints select the layers it applies to.</summary>
public abstract record CadLayerSelection
{
	/// <summary>
	/// Private so that only the three nested records can derive from this type, since nested types
	/// can still reach a private constructor. Code that checks which kind of selection it holds can
	/// treat EveryLayer, NamesStartingWith and Named as the full set. Both name-based cases compare
	/// layer names ignoring case, so "Section 1" and "SECTION 1" select the same layers.
	/// </summary>
	private CadLayerSelection()
	{
	}

	/// <summary>Every layer in the drawing.</summary>
	public sealed record EveryLayer : CadLayerSelection
	{
		/// <inheritdoc/>
		public override bool Includes(string layerName) => true;
	}

	/// <summary>Every layer whose name starts with <see cref="Prefix"/> - the drawing's `SECTION {n}` sections, and any other prefix-numbered layer family (soil profiles, layout sheets).</summary>
	public sealed record NamesStartingWith(string Prefix) : CadLayerSelection
	{
		/// <inheritdoc/>
		public override bool Includes(string layerName) => layerName.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Exactly the named layers - the drawing block's own fixed layer set.</summary>
	public sealed record Named(ImmutableArray<string> Names) : CadLayerSelection
	{
		/// <inheritdoc/>
		public override bool Includes(string layerName) => Names.Any(n => string.Equals(n, layerName, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Whether this selection applies to <paramref name="layerName"/>.</summary>
	public abstract bool Includes(string layerName);
}
