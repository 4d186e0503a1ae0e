using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// What a finished design search claims about the member: one sentence, the run (method and seed) that
/// produced it, and the lines the search did not assess.
/// </summary>
/// <param name="Sentence">The claim, as one sentence.</param>
/// <param name="Run">The search run the claim rests on.</param>
/// <param name="BlindSpots">What the search did not assess.</param>
public sealed record DesignRunClaim(string Sentence, SearchRun Run, IReadOnlyList<string> BlindSpots)
{
    /// <summary>
    /// The claim of <paramref name="set"/> under <paramref name="ranking"/>, or <c>null</c> when the set
    /// was refused (no search ran) or nothing leads the ranking.
    /// </summary>
    public static DesignRunClaim? For(ProposalRanking ranking, DesignProposalSet set)
    {
        var run = set.Outcome switch
        {
            DesignRunOutcome.Found found => found.Run,
            DesignRunOutcome.Rescued rescued => rescued.Run,
            DesignRunOutcome.Infeasible infeasible => infeasible.Run,
            _ => null,
        };
        if (run is null) return null;

        var sentence = set.Outcome switch
        {
            DesignRunOutcome.Found when ranking.Ranked.Count > 0 =>
                DesignRunClaimCopy.Found(ranking.Ranked.Count, set.CandidatesVerified),
            DesignRunOutcome.Rescued => DesignRunClaimCopy.Rescued,
            DesignRunOutcome.Infeasible => DesignRunClaimCopy.Infeasible(set.CandidatesGenerated),
            _ => null,
        };
        if (sentence is null) return null;

        return new DesignRunClaim(sentence, run, BlindSpotsOf(set));
    }

    private static ImmutableArray<string> BlindSpotsOf(DesignProposalSet set) =>
    [
        EstimateCoverageCopy.MinimumCrackControlSteelIsNotScored,
        EstimateCoverageCopy.RestraintCrackingIsNotScored,
        EstimateCoverageCopy.FireResistanceIsNotScored,
    ];
}

/// <summary>The sentences of <see cref="DesignRunClaim"/>, each written once.</summary>
public static class DesignRunClaimCopy
{
    public static string Found(int ranked, int verified) =>
        ranked == 1
            ? $"One design passes every check the search verified ({verified} verified)."
            : $"{ranked} designs pass every check the search verified ({verified} verified).";

    public const string Rescued = "No searched design passed; one design verified after the search passes.";

    public static string Infeasible(int generated) =>
        $"None of the {generated} designs the search generated passes every check.";

    /// <summary>The method and seed a run used, as its provenance.</summary>
    public static string MethodAndSeed(string method, int seed) => $"{method}, seed {seed}";

    /// <summary>The claim closed by its provenance.</summary>
    public static string ClaimAndProvenance(string claim, string provenance) =>
        $"{claim.TrimEnd('.')} ({provenance}).";
}
