using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>One serviceability stress-check input — a <see cref="LoadCombinationState"/> reduced to its id, its limit
/// state and its design actions.</summary>
public readonly record struct SlsStressCase(Guid Id, LimitState LimitState, DesignActions Actions)
{
	public static SlsStressCase For(LoadCombinationState lc, MemberType memberType) =>
		new SlsStressCase(lc.Id, lc.LimitState, DesignActions.For(lc.CachedForces, memberType));
}

public static class SlsStressCalculator
{
	/// <summary>Stresses for each SLS case. A <see cref="PrestressedSection"/> goes through the prestressed path, any
	/// other section through the reinforced path; cases with identical forces share one solve.</summary>
	public static SlsStressResults Calculate(
		ConcreteSection section,
		IReadOnlyList<SlsStressCase> loadCases,
		CancellationToken ct = default)
	{
		if (section is null) return SlsStressResults.Empty;

		// Non-SLS cases are dropped, and a list with none left gives Empty.
		var sls = loadCases.Where(c => c.LimitState.IsSls()).ToList();
		if (sls.Count is 0) return SlsStressResults.Empty;

		// Keyed by case id, so a repeated id keeps only the last outcome.
		var outcomes = ImmutableDictionary.CreateBuilder<Guid, SlsCaseOutcome>();
		// Keyed on the forces, not the case: combinations that share forces share the solved answer.
		var byForces = new Dictionary<ExactActions, SlsCaseOutcome>();
		foreach (var c in sls)
		{
			// Cancellation is checked between cases. Throwing discards every outcome solved so
			// far.
			ct.ThrowIfCancellationRequested();
			var N = c.Actions.N;
			var Mx = c.Actions.Mx;
			var My = c.Actions.My;
			// The match is exact on N, Mx and My. Forces that differ by any amount are solved
			// separately, and each reuse gets its own copy of the shared outcome.
			outcomes[c.Id] = byForces.TryGetValue(ExactActions.Of(N, Mx, My), out var solved)
				? OwnOutcomeOf(solved)
				: byForces[ExactActions.Of(N, Mx, My)] =
					section is PrestressedSection prestressed
						? CalculatePrestressed(prestressed, N, Mx, My)
						: CalculateReinforced(section, N, Mx, My);
		}
		return new SlsStressResults(outcomes.ToImmutable());
	}

	/// <summary>A combination's own copy of another combination's solved outcome.</summary>
	private static SlsCaseOutcome OwnOutcomeOf(SlsCaseOutcome solved) => solved with { };

	private static SlsCaseOutcome CalculateReinforced(ConcreteSection section, Force N, Torque Mx, Torque My)
	{
		try
		{
			return new SlsCaseOutcome.Evaluated(section.CalculateStresses(N, Mx, My));
		}
		catch (AnalysisError)
		{
			// The uncracked stress is reported in place of the cracked result that failed.
			try
			{
				return new SlsCaseOutcome.Withheld.WithheldNonConvergence(section.CalculateUncrackedStress(N, Mx, My));
			}
			catch (AnalysisError)
			{
				// Both analyses failed, so this outcome carries no stress at all.
				return new SlsCaseOutcome.Withheld.WithheldUncrackedNonConvergence();
			}
		}
	}

	/// <summary>When the cracked analysis of a prestressed section fails, the outcome is withheld and the uncracked
	/// stress is reported beside it where that can still be computed.</summary>
	private static SlsCaseOutcome CalculatePrestressed(PrestressedSection section, Force N, Torque Mx, Torque My)
	{
		try
		{
			return new SlsCaseOutcome.Evaluated(section.CalculateStresses(N, Mx, My));
		}
		catch (AnalysisError)
		{
			return WithheldOnTheUncrackedField(section, N, Mx, My);
		}
	}

	private static SlsCaseOutcome.Withheld WithheldOnTheUncrackedField(PrestressedSection section, Force N, Torque Mx, Torque My)
	{
		try
		{
			return new SlsCaseOutcome.Withheld.WithheldNonConvergence(section.CalculateUncrackedStress(N, Mx, My));
		}
		catch (AnalysisError)
		{
			// Both analyses failed, so this outcome carries no stress at all.
			return new SlsCaseOutcome.Withheld.WithheldUncrackedNonConvergence();
		}
	}
}
