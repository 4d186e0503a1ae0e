using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The order in which a search's candidates are emitted: the lowest score first.
/// Equally-scored candidates keep the order in which the search generated them.
/// </summary>
public static class SearchRanking
{
	/// <summary>The candidates, the lowest score first.</summary>
	public static IEnumerable<ScoredCandidate> BestFirst(IEnumerable<ScoredCandidate> candidates) => candidates.OrderBy(c => c.Score.Value);

	/// <summary>
	/// The candidates, the lowest score first, until the <paramref name="cancellation"/> token is
	/// cancelled. The token is checked before each candidate; once it is cancelled the sequence ends.
	/// </summary>
	public static IEnumerable<ScoredCandidate> BestFirst(this IEnumerable<ScoredCandidate> candidates, CancellationToken cancellation)
	{
		// OrderBy is stable, so ties keep generation order. It reads every candidate before
		// yielding any, so cancellation cannot shorten that read.
		foreach (ScoredCandidate candidate in BestFirst(candidates))
		{
			// Cancellation ends the sequence without throwing.
			if (cancellation.IsCancellationRequested) { break; }
			yield return candidate;
		}
	}
}
