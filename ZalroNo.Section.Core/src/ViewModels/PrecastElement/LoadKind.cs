/*
 * Each load pattern a row can take is a sealed nested record carrying its display label, its unit
 * and whether it may span the full width, and the two static lists are the sets a picker can offer
 * in general and along a beam.
 */
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

// The patterns a load row offers. Area loads may run across the full width; line, ledge and
// point loads may not.
public abstract record LoadKind
{
	public sealed record Uniform : LoadKind { public override string Label => "Uniform"; public override string Unit => "kN/m²"; public override bool OffersFullWidth => true; }
	public sealed record Trapezoid : LoadKind { public override string Label => "Trapezoid"; public override string Unit => "kN/m²"; public override bool OffersFullWidth => true; }

	public sealed record Line : LoadKind { public override string Label => "Line"; public override string Unit => "kN/m"; public override bool OffersFullWidth => false; }
	public sealed record LedgeReaction : LoadKind { public override string Label => "Ledge reaction"; public override string Unit => "kN/m"; public override bool OffersFullWidth => false; }
	public sealed record Point : LoadKind { public override string Label => "Point"; public override string Unit => "kN"; public override bool OffersFullWidth => false; }

	/// <summary>
	/// The private constructor limits the kinds to the nested records declared here.
	/// </summary>
	private LoadKind() { }

	public abstract string Label { get; }
	public abstract string Unit { get; }
	public abstract bool OffersFullWidth { get; }

	/// <summary>
	/// Records compare by value, so any new Point() equals the entry held in this list.
	/// </summary>
	public static ImmutableArray<LoadKind> All { get; } = [new Uniform(), new Trapezoid(), new Line(), new Point()];

	/// <summary>
	/// Only kinds whose OffersFullWidth is false are listed, so area loads are not offered along a
	/// beam.
	/// </summary>
	public static ImmutableArray<LoadKind> AlongABeam { get; } = [new Line(), new Point()];
}
