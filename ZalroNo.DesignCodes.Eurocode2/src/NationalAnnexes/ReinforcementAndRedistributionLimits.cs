/*
 * Models national-annex choices as closed sets of cases: a maximum reinforcement that is an area
 * fraction or unlimited, a minimum shear reinforcement coefficient that is the recommended value
 * or a positive national one, and the moment redistribution limits. Match takes one function per
 * case, so callers must handle each.
 */
using System;
using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public abstract record MaximumReinforcement
{
    /// <summary>
    /// The constructor is private, so only the nested records can derive, which keeps the fallback
    /// arm of Match unreachable.
    /// </summary>
    private MaximumReinforcement() { }

    public T Match<T>(Func<AreaFraction, T> areaFraction, Func<T> unlimited) => this switch
    {
        AreaFraction f => areaFraction(f),
        Unlimited => unlimited(),
        _ => throw new UnreachableException()
    };

    public sealed record AreaFraction(double AreaFactor) : MaximumReinforcement
    {
        public double AreaFactor { get; init; } = AreaFactor;
    }
    public sealed record Unlimited : MaximumReinforcement;
}

public abstract record MinimumShearReinforcementCoefficient
{
    public abstract double Value { get; }

    private MinimumShearReinforcementCoefficient() { }

    public T Match<T>(Func<Recommended, T> recommended, Func<National, T> national) => this switch
    {
        Recommended r => recommended(r),
        National n => national(n),
        _ => throw new UnreachableException()
    };

    public sealed record Recommended : MinimumShearReinforcementCoefficient
    {
        public override double Value => 0.08;
    }
    public sealed record National : MinimumShearReinforcementCoefficient
    {
        public National(double value)
        {
            // Written as !(value > 0) so that NaN is rejected along with zero and negatives,
            // because every comparison with NaN is false.
            if (!(value > 0)) throw new ArgumentOutOfRangeException(nameof(value), value,
                "ρ_w,min = coefficient·√f_ck/f_yk is a positive ratio, so the coefficient is positive.");
            Value = value;
        }

        public override double Value { get; }
    }
}

public sealed record MomentRedistributionLimits(
    double K1,
    double K3,
    double K5ForClassBAndC,
	double K6ForClassA)
{
    /// <summary>
    /// For example, ε_cu2 = 0.0035 gives 0.0014/0.0035 = 0.4, then 1.25·(0.6 + 0.4) = 1.25.
    /// </summary>
    public double K2(double epsilonCu2) => StrainTerm(epsilonCu2);
    public double K4(double epsilonCu2) => StrainTerm(epsilonCu2);

    // 1.25·(0.6 + 0.0014/ε_cu2), the same strain term in both equations.
    private static double StrainTerm(double epsilonCu2) => 1.25 * (0.6 + 0.0014 / epsilonCu2);

    /// <summary>
    /// One shared instance. K2 and K4 are not stored because they depend on ε_cu2.
    /// </summary>
    public static MomentRedistributionLimits Recommended { get; } = new(0.44, 0.54, 0.7, 0.8);
}
