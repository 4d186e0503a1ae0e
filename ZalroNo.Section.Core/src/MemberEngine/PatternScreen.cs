/*
 * Picks which member design cases go on to be solved. One screen passes every case through. The
 * other drops plain serviceability cases whose Mx lies inside the range already covered by their
 * family. Each screen also gives the ultimate reach that goes with it.
 */
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.MemberEngine;

internal abstract record PatternScreen
{
    /// <summary>
    /// The private constructor lets only the two nested records derive, so every screen is one of
    /// these two.
    /// </summary>
    private PatternScreen()
    {
    }

    public abstract ImmutableArray<MemberDesignCase> Of(ImmutableArray<MemberDesignCase> cases);

    public abstract SectionCheckInput.UltimateReach Reach { get; }

    public sealed record SolveEvery : PatternScreen
    {
        public override ImmutableArray<MemberDesignCase> Of(ImmutableArray<MemberDesignCase> cases) => cases;

        public override SectionCheckInput.UltimateReach Reach => new SectionCheckInput.UltimateReach.EveryCase();
    }

    public sealed record ThatCanGovern : PatternScreen
    {
        public override SectionCheckInput.UltimateReach Reach => new SectionCheckInput.UltimateReach.Bounded();

        public override ImmutableArray<MemberDesignCase> Of(ImmutableArray<MemberDesignCase> cases)
        {
            // For each combination family, this holds the least and greatest Mx seen so far among
            // the screened cases.
            var smallestLeverArm = new Dictionary<CombinationFamily, (double Least, double Greatest)>();
            var kept = ImmutableArray.CreateBuilder<MemberDesignCase>(cases.Length);

            foreach (var design in cases)
            {
                // A case is kept untouched if it has no family, has a loading split, is not SLS,
                // has no forces, or carries axial force or My; only pure-Mx SLS cases are
                // screened.
                if (design.Family is not { } family || design.LoadingSplit is not null
                    || design.LimitState.IsSls() is false || design.Forces is not { } force
                    || force.N_kN != 0 || force.My_kNm != 0)
                {
                    kept.Add(design);
                    continue;
                }

                var leverArm = force.Mx_kNm;
                if (smallestLeverArm.TryGetValue(family, out var widest) is false)
                {
                    smallestLeverArm[family] = (leverArm, leverArm);
                    kept.Add(design);
                }
                else if (!(leverArm >= widest.Least) || !(leverArm <= widest.Greatest))
                {
                    smallestLeverArm[family] = (Math.Min(leverArm, widest.Least), Math.Max(leverArm, widest.Greatest));
                    kept.Add(design);
                }
            }

            return kept.ToImmutable();
        }
    }
}
