using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     Selects the design's governing check from its ranking rows - the one worst headline among receipts that carry a
///     real utilization. A demand-category receipt whose capacity could not be computed, or a geometry receipt, ranks 0
///     and vanishes here; they are still listed and still demote, but the selected member is the highest genuine
///     utilization. <see cref="IGoverningCandidate" /> gives the aggregate result and its grid rows the same comparison
///     and identity fields, so both use one ranking implementation.
/// </summary>
public static class GoverningCheckProjection
{
	public static T? Select<T>(IEnumerable<T> checks) where T : class, IGoverningCandidate
	{
		// Rows not judged on their utilization drop out here, before either ranking pass.
		var ranked = checks.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization)
						   .ToList();


		// A detailing ratio is a provided value over its minimum, not a load over a capacity: a member can pass
		// and still be the worst number in the group, so a failed row there outranks a passing one here.
		return WorstFirst(ranked.Where(c => c.Status == DesignCheckStatus.Fail))
				   .FirstOrDefault()
		   ?? WorstFirst(ranked.Where(IsCapacityRatio))
				   .FirstOrDefault();
	}

	/// <summary>
	/// The sort is utilization descending, then category order, then check type, so equal ratios
	/// still give one repeatable pick.
	/// </summary>
	private static IOrderedEnumerable<T> WorstFirst<T>(IEnumerable<T> checks) where T : IGoverningCandidate
	{
		return checks.OrderByDescending(c => c.Utilization)
					 .ThenBy(c => StrengthBeforeCompliance(c.Category))
					 .ThenBy(c => c.CheckType);
	}

	// What actually carries the load outranks what only governs how it is detailed - a rebar serviceability
	// check and a shear strength can share a ratio to three places, and the question a reviewer asks of a
	// governing check is whether the member fails, which detailing never answers.
	private static int StrengthBeforeCompliance(DesignCheckCategory category) => category switch
	{
		DesignCheckCategory.ULS => 0,
		DesignCheckCategory.Prestress => 1,
		DesignCheckCategory.CiriaC766 => 2,
		DesignCheckCategory.SLS => 3,
		DesignCheckCategory.Detailing => 4
	};

	/// <summary>The one detailing note the results card makes when a passing detailing share tops the ranking; null otherwise.</summary>
	public static string? DetailingCardNote<T>(IEnumerable<T> checks, T? governing)
		where T : class, IGoverningCandidate
	{
		// Only a measured headline has a ratio to compare against, so an unbounded governing row
		// never gets the note.
		if (governing?.Utilization is not RowUtilization.Measured headline)
			return null;

		// The note fires when a passing compliance row's shown ratio equals or exceeds the
		// headline. Rows whose figure is withheld are excluded, since the card could not point at
		// their number.
		var detailingEngages = checks.Any(c => c.Category is DesignCheckCategory.Detailing &&
											   c.Status is DesignCheckStatus.Pass &&
											   DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(c) &&
											   !DesignCheckNarrativeProjection.WithholdsFigureOnItsRow(c) &&
											   c.Utilization is RowUtilization.Measured m && m.Ratio >= headline.Ratio);

		return detailingEngages
			? "A detailing percentage compares a provided value with its code limit, not a load with a resistance, so a passing one never governs."
			: null;
	}

	/// <summary>
	///     The force-check receipt to read beside the governing one, or null when this is one design doing all its own
	///     reporting. A design that carries force checks answers two different questions - whether the section holds
	///     its load and whether the loads it was given are plausible - so the verdict card has to say both.
	/// </summary>
	public static T? ForceChecksBeside<T>(IEnumerable<T> checks, T governing)
		where T : class, IGoverningCandidate
	{
		// When a strength check already governs, it is the force verdict itself and there is
		// nothing to add beside it.
		if (governing.Category is not DesignCheckCategory.Detailing)
			return null;

		// This reruns the same ranking over flexural, axial and shear rows only. The result is
		// null when none of them qualifies.
		return Select(checks.Where(c => c.Category is DesignCheckCategory.ULS or DesignCheckCategory.CiriaC766 or DesignCheckCategory.Prestress));
	}

	/// <summary>The verdict's own words: why the force checks could not be, when they could not be.</summary>
	public static string ForceChecksVerdict<T>(IEnumerable<T> checks, T force)
		where T : class, IGoverningCandidate
	{
		var unevaluated = Unevaluated(checks, force);

		// Both null and an empty list lead to the plain verdict, with no "could not be checked"
		// wording.
		if (unevaluated is null or { Count: < 1 })
			return ResultsHeadlineCopy.ForceChecks(PickedVerdict(force));

		return ResultsHeadlineCopy.ForceChecksCouldNotBeChecked(unevaluated, PickedVerdict(force));
	}

	/// <summary>
	/// The switch covers only Measured and Unbounded; any other utilization kind throws.
	/// </summary>
	private static string PickedVerdict(IGoverningCandidate force) =>
		force.Utilization switch
		{
			RowUtilization.Measured measured => ResultsHeadlineCopy.Measured(force.DisplayName, force.Status, measured.Ratio),
			RowUtilization.Unbounded unbounded => StatusBarCopy.Fails(force.DisplayName, DesignCheckNarrativeProjection.UnboundedReason(unbounded, force))
		};

	private static IReadOnlyList<UnverifiedRow>? Unevaluated<T>(IEnumerable<T> checks, T force)
		where T : class, IGoverningCandidate
	{
		// Unverified rows are gathered only when the picked force check did not fail. A failure is
		// already the verdict, so it is not qualified by what went untested.
		if (force.Status is not DesignCheckStatus.Fail)
			return DesignRunVerificationProjection.Unverified(checks.Where(c => c.Category is DesignCheckCategory.ULS or DesignCheckCategory.CiriaC766 or DesignCheckCategory.Prestress)
																		   .Cast<IGoverningCandidate>());

		// The empty list sends ForceChecksVerdict down the plain path.
		return ImmutableList.Create<UnverifiedRow>();
	}

	/// <summary>The verdict's own headline: which check governs, and at what ratio.</summary>
	public static string Headline(IGoverningCandidate governing) =>
		governing.Utilization switch
		{
			RowUtilization.Measured measured => StatusBarCopy.Governing(governing.DisplayName, measured.Ratio),
			RowUtilization.Unbounded unbounded => StatusBarCopy.Fails(governing.DisplayName, DesignCheckNarrativeProjection.UnboundedReason(unbounded, governing))
		};

	/// <summary>
	///     Whether this receipt's utilization is a demand over a capacity - the only figure the verdict names. An area
	///     shortfall and a grading in its analysis's own units are ratios too, but reporting one of those as the
	///     headline would say a beam fails at "1.93" - the same number, and no false failure - while vouching for it with
	///     "the worst code ratio among its N engineering checks".
	/// </summary>
	public static bool IsCapacityRatio(IGoverningCandidate check) =>
		check.Category
			 is DesignCheckCategory.ULS
				or DesignCheckCategory.CiriaC766
				or DesignCheckCategory.Prestress &&
		   check.Utilization is RowUtilization.Measured && check.Standing switch
		   {
			   RowStanding.Judged => !DesignCheckNarrativeProjection.WithholdsFigureOnItsRow(check),
			   RowStanding.Information => false
		   };
}
