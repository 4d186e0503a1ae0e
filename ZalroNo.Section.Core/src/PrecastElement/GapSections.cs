namespace ZalroNo.Section.Core.PrecastElement;

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

using ZalroNo.Section.Member;

/// <summary>
/// The cross-sections a coverage gap lies between: the extremes of the stations the unresolved reading bound, and the
/// stages its charts sit in. <c>Count</c> is how many distinct stations of the member's <c>OfSections</c>
/// cross-sections the gap spans.
/// </summary>
public sealed record GapSections(int Count, int OfSections, double From_m, double To_m, ImmutableArray<Stage> InStages)
{
	/// <summary>
	/// The building step that sizes the gap: the station extremes the readings bound and the stages they sit in.
	/// </summary>
	public static GapSections Over(
		System.Collections.Generic.IEnumerable<double> xs,
		System.Collections.Generic.IEnumerable<Stage> stages,
		int sections)
	{
		// Repeated stations count once: xs 2.0, 0.5, 2.0 gives Count 2, From 0.5, To 2.0. An empty
		// xs throws at stations[0].
		var stations = xs.Distinct().Order().ToImmutableArray();
		// Stages come out in Stages.InOrder order, not input order; duplicates collapse and stages
		// absent from InOrder drop out.
		var present = stages.ToHashSet();
		return new(
			stations.Length,
			sections,
			stations[0],
			stations[stations.Length - 1],
			ImmutableCollectionsMarshal.AsImmutableArray(Stages.InOrder.Where(present.Contains).ToArray()));
	}

	/// <summary>The gap's station count, its extremes and its stages joined by commas, as one value.</summary>
	public (int Count, double From_m, double To_m, string Stages) Place =>
		(this.Count, this.From_m, this.To_m, string.Join(',', this.InStages));
}
