/*
 * Gathers one loss report per tendon and finds the report whose final stress σ_pm,∞ matches a
 * given strand stress within a relative tolerance.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public sealed record FinalPrestressLosses(ImmutableArray<PrestressLossReport> Chains)
{
    /// <summary>
    /// Relative tolerance: at 1000 MPa, any σ_pm,∞ within 1000 Pa (0.001 MPa) counts as equal.
    /// </summary>
    private const double SameStressRel = 1e-6;

    public static FinalPrestressLosses Of(IEnumerable<TendonLossReport> tendons) =>
        new(tendons.Select(tendon => tendon.Losses).ToArray().ToImmutableArray());

    /// <summary>
    /// The first match in tendon order wins, and null is returned when none matches. Each chain
    /// needs SigmaPmInfinity set, and a zero strandStress matches only an exact zero.
    /// </summary>
    public PrestressLossReport? ChainEndingAt(Pressure strandStress) => Chains.FirstOrDefault(chain =>
        Math.Abs(chain.SigmaPmInfinity!.Value.Pascals - strandStress.Pascals) <=
        SameStressRel * Math.Abs(strandStress.Pascals));
}
