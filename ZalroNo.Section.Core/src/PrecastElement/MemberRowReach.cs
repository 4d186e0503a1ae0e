namespace ZalroNo.Section.Core.PrecastElement;

using System.Collections.Generic;
using System.Linq;

using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Projections;

/// <summary>
/// The reach of one member's design-check row: the decided reading the row names, drawn from one row's worth of
/// checks.
/// </summary>
public static class MemberRowReach
{
	/// <summary>
	/// The check that leads its member's row: among the checks judged on their utilization, the highest-utilization
	/// one failing under load when one exists, else the first check that could not be checked, else the
	/// highest-utilization capacity ratio among the judged checks.
	/// </summary>
	public static T Leading<T>(this IEnumerable<T> checks)
		where T : class, IGoverningCandidate
	{
		// Materialised once because both the judged filter and the fallback enumerate the checks.
		var all = checks.ToList();
		var judged = all.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization).ToList();
		// Each step yields null when nothing matches, handing over to the next; MaxBy keeps the
		// earliest check on a utilization tie.
		return judged.Where(check => check.Status == DesignCheckStatus.Fail).MaxBy(check => check.Utilization)
			?? all.FirstOrDefault(MemberGap.CouldNotBeChecked)
			?? judged.Where(GoverningCheckProjection.IsCapacityRatio).MaxBy(check => check.Utilization);
	}
}
