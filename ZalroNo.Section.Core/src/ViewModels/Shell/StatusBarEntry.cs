using System.Collections.Generic;
using System.Linq;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Shell;

/// <summary>
/// One check's line in the status bar: a marked, colour-coded number plus a one-word caption per
/// check the strip currently shows, in the strip's order regardless of which subtab the results
/// grid is on. The number is the same headline the grid shows, so the bar and the grid always
/// carry the same figure.
/// </summary>
/// <param name="Check">
/// The one-word caption a sighted reader gets on a chip, so the limit state still names what the
/// number measures without a hover. Null where the cell has no caption.
/// </param>
public sealed record StatusBarEntry(
	DesignCheckCategory Category,
	string Title,
	string Figure,
	bool IsMeasured,
	bool Fails,
	StatusMark Mark,
	UtilizationBand Band,
	string? Check,
	string? Tooltip)
{
	/// <summary>
	/// What a blind reader gets instead of a caption, whatever the chip's size: the title, the
	/// verdict where it fails, the number and, when there is one, the caption that turns the
	/// figure into a named utilisation.
	/// </summary>
	public string AutomationName =>
		Check is null
			? $"{Title}{Verdict} {Figure}. Opens Results"
			: $"{Title}{Verdict} {Figure}, {Check}. Opens Results";

	/// <summary>
	/// A forced colours user wants the word too, not only the colour the chips stop imposing:
	/// system red across several of these chips is a colour they may not be able to tell apart,
	/// and the number alone names what each is for but not whether it failed.
	/// </summary>
	private string Verdict => Fails && Figure != "fails" ? " fails" : "";

	/// <summary>
	/// Before the analysis has a status the bar lists no checks at all. Otherwise each cell of the
	/// strip gives one entry in the strip's order, with an empty caption or tooltip carried as
	/// null, and it is this list, not the grid's subtab, that decides which checks are on screen.
	/// </summary>
	public static IReadOnlyList<StatusBarEntry> Of(LimitStateStrip strip, AnalysisStatus analysis) =>
		analysis != default
			? [.. strip.Cells.Select(cell => new StatusBarEntry(
				cell.Category, cell.Title, cell.Value, cell.IsMeasured, cell.Failed,
				cell.Mark, cell.Band,
				cell.Check is { Length: > 0 } ? cell.Check : null,
				cell.Tooltip is { Length: > 0 } ? cell.Tooltip : null))]
			: [];
}
