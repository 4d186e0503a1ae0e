using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// <para>
/// Why a design-check row gives no verdict. <see cref="NotStated"/> carries the
/// awaited input. <see cref="NotComputed"/>, <see cref="DoesNotApply"/> and
/// <see cref="NotRun"/> carry nothing.
/// </para>
/// <para>
/// Equality is by value.
/// </para>
/// </summary>
/// <remarks>
/// The constructor is private, so only the nested variants derive from this type.
/// </remarks>
public abstract record Absence 
{
	/// <summary>
	/// No type outside this record can derive from it, and the four nested variants are sealed. So
	/// the switch in Rank lists every non-null absence and needs no discard arm.
	/// </summary>
	private Absence()
	{
	}

	/// <summary>
	/// The check does not apply to this element, and nothing needs to be entered
	/// for it. Ranks lowest.
	/// </summary>
	public sealed record DoesNotApply() : Absence;

	/// <summary>
	/// The check waits on an input that the element does not carry.
	/// </summary>
	public sealed record NotStated(AwaitedInput Input) : Absence;

	/// <summary>
	/// The check cannot be computed for this element's inputs, and nothing can
	/// be entered to finish it. Above <see cref="NotStated"/> in rank.
	/// </summary>
	public sealed record NotComputed() : Absence;

	/// <summary>
	/// The check has not run yet. Ranks highest.
	/// </summary>
	public sealed record NotRun() : Absence;

	/// <summary>
	/// <para>
	/// Why <paramref name="check"/> gives no verdict.
	/// </para>
	/// <para>
	/// A <see cref="DesignCheckStatus.Pass"/> or <see cref="DesignCheckStatus.Fail"/>
	/// is a verdict, so the result is <c>null</c>. A
	/// <see cref="DesignCheckStatus.NotApplicable"/> row is read off its
	/// <see cref="NotRunKind"/>: a row waiting on page input names its gap through
	/// <see cref="DesignCheckResult.MissingInput"/>, the other kinds carry none.
	/// </para>
	/// </summary>
	public static Absence Of(DesignCheckResult check)
	{
		// A null result already means the row has a verdict, so a missing row throws instead of
		// being read as one.
		ArgumentNullException.ThrowIfNull(check, nameof(check));

		// There is no discard arm, so a status not listed here throws a SwitchExpressionException
		// at run time rather than passing as a verdict. Any new status needs its own arm. Pending
		// rows count as not run, so Strongest ranks them above every other absence. A Not
		// applicable row with no kind, or one waiting on page input that names no gap, throws
		// rather than guessing a reason. For example, a Pass row gives null, while a Not
		// applicable row of kind NotStated with gap SlabSpan gives a NotStated carrying
		// AwaitedInput.SlabSpan.
		return check.Status switch
		{
			DesignCheckStatus.Pass or DesignCheckStatus.Fail => null,
			DesignCheckStatus.NotRun => new Absence.NotRun(),
			DesignCheckStatus.NotCalculated or DesignCheckStatus.NotImplemented or DesignCheckStatus.Warning => new Absence.NotComputed(),
			DesignCheckStatus.NotRequired => new Absence.DoesNotApply(),
			DesignCheckStatus.NotApplicable => check.NotRun switch
			{
				NotRunKind.WaitingOnPageInput => check.MissingInput is { } gap
					? OfGap(gap)
					: throw new InvalidOperationException(
						$"'{check.DisplayName}' waits on page input and names no gap; " +
						$"{nameof(DesignCheckResult)} refuses that row."),
				NotRunKind.WaitingOnRowSetting => new Absence.NotComputed(),
				NotRunKind.NothingToCheck or NotRunKind.SwitchedOff => new Absence.DoesNotApply(),
				null => throw new InvalidOperationException(
					$"'{check.DisplayName}' is Not applicable with no kind; " +
					$"{nameof(DesignCheckResult)} refuses that row."),
			},
		};
	}

	/// <summary>
	/// The absence a missing input names. Four gaps are stated as awaited inputs;
	/// the rest do not apply.
	/// </summary>
	public static Absence OfGap(MissingInputGap gap) => gap switch
	{
		MissingInputGap.ReleaseTensileStrength
			=> new Absence.NotStated(new AwaitedInput.ReleaseTensileStrength()),
		MissingInputGap.BearingSupport
			=> new Absence.NotStated(new AwaitedInput.FinalBearings()),
		MissingInputGap.SlabSpan
			=> new Absence.NotStated(new AwaitedInput.SlabSpan()),
		MissingInputGap.FireExposure
			=> new Absence.NotStated(new AwaitedInput.FireExposure()),
		_
				=> new Absence.DoesNotApply(),
	};

	/// <summary>
	/// The absence of highest rank among <paramref name="absences"/>, or
	/// <c>null</c> when there are none.
	/// </summary>
	public static Absence Strongest(IEnumerable<Absence> absences)
		=> absences.MaxBy(Rank);

	/// <summary>
	/// How strongly an absence withholds a verdict: <see cref="DoesNotApply"/>
	/// lowest, then <see cref="NotStated"/>, <see cref="NotComputed"/>, and
	/// <see cref="NotRun"/> highest.
	/// </summary>
	private static int Rank(Absence absence) => absence switch
	{
		Absence.DoesNotApply _ => 0,
		Absence.NotStated _ => 1,
		Absence.NotComputed _ => 2,
		Absence.NotRun _ => 3,
	};
}
