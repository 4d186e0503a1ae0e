using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     The member sub-combination whose section strength check ranked least comfortable for an envelope. Naming it is
///     honest only because the check is deterministic: escalating to the resolved section design re-ranks the
///     sub-combinations exactly as this did, so the same one leads the escalated drill-down and its member breakdown.
///     <paramref name="InteractionUtilization" /> is the full-section strength check's <b>uncapped</b> combined ratio -
///     the figure the drill-down rows show and that ranked the member - so leading with this member and showing its
///     number agree.
/// </summary>
public sealed record GoverningSubCombination(Guid ChildId, string ChildName, double InteractionUtilization);

/// <summary>
///     Resolves an envelope's governing sub-combination for the results reveal. Returns null rather than a default
///     member when nothing stands on it: the name costs a check no single member needed and points a reviewer at a
///     combination that proved nothing the envelope check did not already prove, a drill-down deep link missing its
///     pick is served to a URI that knows nothing about an envelope, and only the full-section strength check's own
///     ranking ever justifies a member sub-combination.
/// </summary>
public static class GoverningSubCombinationProjection
{
	/// <summary>
	///     The member whose ranking figure is the greatest one truly compared. A member without one - an axial demand
	///     on a cold-formed column no provided geometry satisfies - is left out rather than rebased to zero: "the
	///     least over-stressed member" is an invitation for a reviewer to check the wrong combination, not an honest
	///     answer to anything the check declined to rank.
	/// </summary>
	public static GoverningSubCombination? Resolve(
		IReadOnlyList<LoadCombinationState> members,
		IReadOnlyDictionary<(DesignCheckType CheckType, Guid SubCombinationId), double> rankingUtilization)
	{
		// The starting value of 0 and the strict comparison below mean a member ranking at 0 or
		// less is never picked. When all members rank that way, the result is null.
		GoverningSubCombination? worst = null;
		var worstUtilization = 0.0;

		foreach (var member in members)
		{
			// Only the bending entry ranks a member. A member without one is skipped rather than
			// counted as zero.
			if (!rankingUtilization.TryGetValue((DesignCheckType.UlsBending, member.Id), out var utilization))
				continue;

			// When two members tie, the one earlier in the list is kept.
			if (utilization <= worstUtilization)
				continue;

			worstUtilization = utilization;
			worst = new GoverningSubCombination(member.Id, member.Name, utilization);
		}

		return worst;
	}

	/// <summary>Resolves over the design's load cases for one envelope; sub-combinations only.</summary>
	public static GoverningSubCombination? Resolve(
		Guid envelopeId,
		IReadOnlyList<LoadCombinationState> loadCases,
		IReadOnlyDictionary<(DesignCheckType CheckType, Guid SubCombinationId), double> rankingUtilization)
	{
		// List order is preserved, so a tie goes to the load case that comes first among the
		// design's load cases.
		var members = loadCases.Where(lc => lc.ParentEnvelopeId == envelopeId)
							   .ToList();

		return Resolve(members, rankingUtilization);
	}
}
