using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// EC2 7.2(5): each characteristic case's most stressed strand against k_5·f_pk, the governing case reported
    /// with the tendon it lies on.
    /// </summary>
    private static DesignCheckResult EvaluateSlsTendonStress(CheckContext<SectionCheckInput, IDesignCase> ctx,
        SectionPrestress prestress, SectionCheckInput basis, IReadOnlyList<IDesignCase> slsLoadCases,
        IReadOnlyDictionary<Guid, StressAnalysisResult> stressCache, Pressure f_pk)
    {
        var limits = StressLimitCoefficients.For(basis.DesignCode.NationalAnnex);
        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRow(ctx, slsLoadCases, lc =>
        {
            if (!stressCache.TryGetValue(lc.Id, out var stress) || stress.StrandStresses.Count == 0)
                return null;
            // The strand is picked by magnitude, so a strand in compression can govern.
            var strand = stress.StrandStresses.GetAll().MaxBy(s => Math.Abs(s.Stress.Megapascals))!;
            return EC2StressLimitCalculator.CheckPrestressingStress(new StressReading.Stated(strand.Stress), f_pk, limits);
        }, "No SLS characteristic case states a tendon stress.",
            detailNote: null);
    }
}
