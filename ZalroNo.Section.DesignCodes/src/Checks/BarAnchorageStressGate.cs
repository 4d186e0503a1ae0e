/*
 * Reports the governing load case when any case pushes an anchorage-capped bar past utilization
 * 1.0. Each case is scored by its worst-utilized such bar, and cases missing from the stress map
 * score null.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;

namespace ZalroNo.Section.DesignCodes.Checks;

internal static class BarAnchorageStressGate
{
	public static (TCase LoadCase, double Value, BarAnchorageStressResult Result)? Exceeded<TInput, TCase>(CheckContext<TInput, TCase> ctx, IReadOnlyList<TCase> cases, IReadOnlyDictionary<Guid, StressAnalysisResult> stresses, CancellationToken ct) where TInput : ICheckInput<TCase> where TCase : class, IDesignCase
	{
		// Ranking runs only if some case exceeds 1.0, so a ratio of exactly 1.0 passes and the
		// method returns null.
		if (!cases.Any(delegate(TCase c)
		{
			BarAnchorageStressResult barAnchorageStressResult = loadCaseResult(c);
			return barAnchorageStressResult != null && barAnchorageStressResult.UtilizationRatio > 1.0;
		}))
		{
			return null;
		}
		return CheckRunner<TInput, TCase>.Rank(ctx, cases, (TCase loadCase) => loadCaseResult(loadCase), GoverningPick.FirstEvaluated, ct);
		BarAnchorageStressResult loadCaseResult(TCase loadCase)
		{
			return stresses.TryGetValue(loadCase.Id, out StressAnalysisResult stressAnalysis) ? Worst(stressAnalysis) : null;
		}
	}

	private static BarAnchorageStressResult Worst(StressAnalysisResult result)
	{
		// Bars with no source geometry or another profile are skipped, and with none left MaxBy
		// returns null.
		return (from s in result.LumpedReinforcementStresses.GetAll()
			where s.SourceGeometry?.Material.StressStrainProfile is AnchorageCappedBarProfile
			select BarAnchorageStressResult.For(((AnchorageCappedBarProfile)s.SourceGeometry.Material.StressStrainProfile).Anchorage, s.Stress)).MaxBy((BarAnchorageStressResult r) => r.UtilizationRatio);
	}
}
