using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    // The case's actions as ranked, or as the case states them where it was not ranked.
    private static UlsDesignActions ArmsOf(SectionCheckInput basis, IReadOnlyDictionary<IDesignCase, UlsDesignActions> governingArms, IDesignCase lc)
        => governingArms.TryGetValue(lc, out var arms)
            ? arms
            : UlsDesignActions.For(lc, basis.Section!, basis.Project.MemberType, basis.Project.MinimumEccentricity);

    // Every case's arms with their Eq. 6.31 gates.
    private static List<(IDesignCase Case, UlsDesignActions Arm, Eq631Gate Gate)> CaseGatesOf(
        SectionCheckInput basis, IReadOnlyList<IDesignCase> cases, ShearTorsionGates gates, CancellationToken ct)
    {
        var caseGates = new List<(IDesignCase, UlsDesignActions, Eq631Gate)>();
        foreach (var lc in cases)
        {
            ct.ThrowIfCancellationRequested();
            foreach (var arm in ArmsOf(basis, new Dictionary<IDesignCase, UlsDesignActions>(), lc).Arms)
                caseGates.AddRange(gates.CaseGates(arm).Select(gate => (lc, arm, gate)));
        }
        return caseGates;
    }

    /// <summary>The case, arm and gate with the largest Eq. 6.31 ratio; null where no case carries a gate.</summary>
    private static (IDesignCase Case, UlsDesignActions Arm, Eq631Gate Gate)? NeglectGoverningCase(
        SectionCheckInput basis, IReadOnlyList<IDesignCase> cases, ShearTorsionGates gates, CancellationToken ct)
    {
        var caseGates = CaseGatesOf(basis, cases, gates, ct);
        // OrderByDescending is stable, so equal ratios keep the case order.
        return caseGates.Count == 0 ? null : caseGates.OrderByDescending(g => g.Gate.Ratio).First();
    }

    /// <summary>Each case's largest Eq. 6.31 ratio.</summary>
    private static IEnumerable<(Guid Id, double Ratio)> NeglectRankings(
        SectionCheckInput basis, IReadOnlyList<IDesignCase> cases, ShearTorsionGates gates, CancellationToken ct)
        => CaseGatesOf(basis, cases, gates, ct)
            .GroupBy(g => g.Case.Id)
            .Select(g => (g.Key, g.Max(x => x.Gate.Ratio)));
}
