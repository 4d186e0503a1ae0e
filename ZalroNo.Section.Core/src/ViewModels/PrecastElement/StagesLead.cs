using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.PrecastElement;
using static ZalroNo.Section.Core.PrecastElement.MemberVerdict;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// The decide panel's case for a verdict of its own - the member is unmeasured or its
/// table has no rows yet, and either way the grid is not what the panel is about to
/// say: `Of` picks which and carries its list.
public sealed record StagesLead {
	/// <summary>
	/// Both lists start empty rather than default, so callers can enumerate them without a check.
	/// </summary>
	public ImmutableArray<BandNeed> Needs { get; init; } = [];

	public ImmutableArray<BandAwait> Awaits { get; init; } = [];

	/// `RunReads` mapping's line for a screen not run, when the verdict names one.
	public string? NotRunReason { get; init; }

	/// For any other verdict both lists are empty and no reason is given.
	public static StagesLead Of(MemberVerdict verdict, GoverningTableViewModel table) {
		// Both arguments are checked up front, even for verdicts that never read the table.
		ArgumentNullException.ThrowIfNull(verdict);
		ArgumentNullException.ThrowIfNull(table);

		// A NotRun with no missing inputs falls back to its reason, then its detail; a Waiting
		// once the table has rows gives an empty lead.
		return verdict switch {
			NotRun => MissingInput.Of(verdict) is var placed && placed.IsEmpty
				? new StagesLead { NotRunReason = PrecastElementCopy.NotRunLine(
					PrecastElementCopy.VerdictReason(verdict) ?? PrecastElementCopy.VerdictDetail(verdict)) }
				: new StagesLead { Needs = BandNeed.Of(placed) },
			// a table with no rows yet lists the inputs the wait is for.
			Waiting w => table.HasRows switch {
				false => new StagesLead { Awaits = BandAwait.Needed(w.Inputs) },
				true => new StagesLead()
			},
			Passes or Fails or Running or Cancelled or Refused or Stopped => new StagesLead(),
			_ => throw new SwitchExpressionException(verdict)
		};
	}
}
