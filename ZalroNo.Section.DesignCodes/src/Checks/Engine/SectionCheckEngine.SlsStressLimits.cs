using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// One case's concrete compression against its EC2 7.2 limit: k_1·f_ck under a characteristic case, k_2·f_ck
    /// under a quasi-permanent one (read with <paramref name="stiffness"/>). Null where the case has no recorded
    /// stress or no concrete in compression.
    /// </summary>
    private static SlsConcreteStressResult? WithinStressLimits(Guid caseId, StressLimitCoefficients limits,
        IReadOnlyDictionary<Guid, StressAnalysisResult> stressCache, SectionCheckInput basis, ConcreteStiffness? stiffness = null)
    {
        if (!stressCache.TryGetValue(caseId, out var stress) || SlsStressReadings.ConcreteCompression(stress) is null)
            return null;
        var actions = StressActionsOf(basis, basis.LoadCases.First(lc => lc.Id == caseId));
        var fck = TwentyEightDayStrength(basis.ConcreteGrade);
        return stiffness is null
            ? EC2StressLimitCalculator.CheckConcreteStress(
                SlsStressWalk.CharacteristicConcreteCompression(stress, actions, basis.AxisLetters, StressUnitsOf(basis)), fck, limits)
            : EC2StressLimitCalculator.CheckConcreteStressQuasiPermanent(
                SlsStressWalk.QuasiPermanentConcreteCompression(stress, actions, basis.AxisLetters, StressUnitsOf(basis), stiffness), fck, limits);
    }

    /// <summary>
    /// One characteristic case's most tensile bar against its EC2 7.2(5) limit k_3·f_yk. Null where the case has no
    /// recorded stress or no bar in tension.
    /// </summary>
    private static SlsSteelStressResult? WithinSteelStressLimits(Guid caseId, SectionCheckInput basis, SlsHistory history)
    {
        if (!history.Stress.TryGetValue(caseId, out var stress)
            || SlsStressWalk.BarStress(stress, StressActionsOf(basis, basis.LoadCases.First(lc => lc.Id == caseId)),
                basis.AxisLetters, StressUnitsOf(basis)) is not { } reading)
            return null;
        return EC2StressLimitCalculator.CheckSteelStress(reading, basis.Project.ReinforcementFyk,
            StressLimitCoefficients.For(basis.DesignCode.NationalAnnex));
    }

    /// <summary>The row with a note added to its detail.</summary>
    private static DesignCheckResult BesideNote(DesignCheckResult row, string note) => row with
    {
        Disclosure = DesignCheckDisclosure.For(row.Disclosure?.Caveat, CombineNotes(row.Disclosure?.DetailNote, note)),
    };
}
