using System.Linq;

using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.Shell;

/// <summary>
/// What the status bar reads: the state of the running check at its left, and the limit states at
/// its right. One value rather than two: the verdict figures are derived from the state and are
/// stale the moment the state changes, and a left half and a right half published apart showed
/// one check between them on screen.
/// </summary>
public sealed record StatusBarReading(AnalysisStatus Analysis, string Status)
{
	/// <summary>
	/// What a bar with nothing displayed shows: up to date, with no unverified rows. A fresh
	/// shell, before the first edit, is up to date rather than blank, because there is nothing
	/// stale to warn about yet.
	/// </summary>
	public static readonly StatusBarReading Idle = new(
		AnalysisStatus.UpToDate,
		StatusBarCopy.Status(AnalysisStatus.UpToDate, []));
}
