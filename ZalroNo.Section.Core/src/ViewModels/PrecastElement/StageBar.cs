using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.Member;
using static ZalroNo.Section.Core.PrecastElement.PrecastTransport;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// Where one Table 9.12 stage range lands across a member's stage-sequence columns:
/// `StageBar.Over` for the bar that crosses every reached window, `StartingIn` for
/// the bar that opens one the table lists past `Transient`. Columns count from 0 in
/// `Stages.InOrder` - `0` is `Transient` and the last column is `Archived`.
public sealed record StageBar(int FirstColumn, int LastColumn) {
	/// How many columns the bar covers, both ends included.
	public int Span => LastColumn - FirstColumn + 1;

	/// One window's bar - from its `Start` to its `End`, with the `Transported` dip
	/// stretched to `Stage.Transported`'s own column when the element is
	/// `Checked` in transport: Table 9.12's `Transported` row lists no range, so the
	/// dip has no authored end `StageWindow` - but Table 9.12's preamble does say the
	/// element is also *"to be verified against the actions from Section 9.6.2 for
	/// `Transported`"*, and a checked dip is exactly one of those verifications.
	public static StageBar Over(StageWindow window, PrecastTransport transport) {
		// int.Max only ever stretches the bar, so a window whose End already lies past Transported
		// keeps its own end. A transport value other than None or Checked throws rather than guess
		// a span.
		int last = transport switch {
			Checked when window.Covers(Stage.Transport) => int.Max(ColumnOf(window.End), ColumnOf(Stage.Transport)),
			None or Checked => ColumnOf(window.End),
			_ => throw new SwitchExpressionException(transport)
		};
		// The first column always comes from the window's Start; only the last column depends on
		// transport.
		return new StageBar(ColumnOf(window.Start), last);
	}

	/// Table 9.12's one bar a stage range opens: it starts at the range's own start
	/// and runs to the end of the table, so even a branch a member does not walk
	/// keeps its one unbroken row.
	public static StageBar StartingIn(Stage start) => new(ColumnOf(start), ColumnOf(Stage.FinalLong));

	/// Where on the stage-sequence axis `Stage` falls - its `Stages.InOrder` index,
	/// `0` for `Transient`.
	public static int ColumnOf(Stage stage) => Stages.InOrder.IndexOf(stage);

	/// The stage a cell at `column` asserts - the column's own stage; for a branch
	/// column `Stages.Next` picks the fast branch's stage, when there is one.
	public static Stage StartIn(int column) => In(column) is var stage && Stages.IsABranch(stage) && Stages.Next(stage) is { } next
		? next : stage;

	/// The representative a cell at `column` keys - the column's own stage, or for a
	/// branch column the stage that branch ages as.
	public static Stage EndIn(int column) => In(column) is var stage && Stages.IsABranch(stage)
		? Stages.AgesAs(stage) : stage;

	/// <summary>
	/// Clamping turns any out-of-range column into the nearest end instead of throwing: -1 reads as
	/// Transient and a column past the last reads as Archived.
	/// </summary>
	private static Stage In(int column) => Stages.InOrder[int.Clamp(column, 0, Stages.InOrder.Length - 1)];
}

/// <summary>
/// Only imposed, snow and wind go to a national annex, fixed here to the Swedish one; a category
/// outside the listed cases throws.
/// </summary>
public static class LoadPsi {
	/// The psi factors of a load category: the national annex's for imposed, snow
	/// and wind loads, a construction or custom category's own, and none for
	/// permanent loads.
	public static (double Psi0, double Psi1, double Psi2)? Of(PrecastLoadCategory category) => category switch {
		PrecastLoadCategory.Permanent => null,
		PrecastLoadCategory.Imposed or PrecastLoadCategory.Snow or PrecastLoadCategory.Wind =>
			LoadActionPsiResolver.Resolve(category.ToAction(), NationalAnnex.SwedishBfs2024_6()),
		PrecastLoadCategory.Construction c => (c.Psi0, c.Psi1, c.Psi2),
		PrecastLoadCategory.Custom c => (c.Psi0, c.Psi1, c.Psi2),
		_ => throw new SwitchExpressionException(category)
	};
}
