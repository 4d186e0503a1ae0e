using System.Collections.Immutable;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// Scores a grade for the recent list by how often and how recently it has been used,
/// on top of a per-material prior: frequency saturates exponentially toward a cap,
/// recency is a positive bonus that decays with time.
/// </summary>
/// <remarks>
/// The bonus is positive by design, so use pushes a grade up the list; it never pushes one down.
/// </remarks>
public static class FrecencyScorer
{
    /// <summary>
    /// Half-life 7 days: ln 2 / 7 ≈ 0.099 per day, so the recency bonus is 5 at 0 days, 2.5 at 7
    /// and 1.25 at 14, and never quite reaches zero.
    /// </summary>
    private const double RecencyHalfLifeDays = 7.0;
    private const double MaxFrequencyScore = 10.0;
    private const double FrequencyScalingFactor = 2.0;
    /// <summary>
    /// With priors at most 4.0, one use just now adds about 3.9 + 5, which lifts even a 0.2-prior
    /// grade above every unused grade.
    /// </summary>
    private const double MaxRecencyBonus = 5.0;

    /// <summary>Composite frecency score from the grade's domain prior plus decayed usage.</summary>
    public static double CalculateScore(double domainPrior, int useCount, DateTimeOffset? lastUsed, DateTimeOffset now)
        => domainPrior + CalculateFrequencyScore(useCount) + CalculateRecencyScore(lastUsed, now);

    // Diminishing-returns frequency: first use gives ~3.9; successive uses give smaller additions.
    private static double CalculateFrequencyScore(int useCount)
        => useCount == 0 ? 0 : MaxFrequencyScore * (1.0 - Math.Exp(-useCount / FrequencyScalingFactor));

    // Exponential recency bonus: maximum when used now, halving every RecencyHalfLifeDays.
    private static double CalculateRecencyScore(DateTimeOffset? lastUsed, DateTimeOffset now)
    {
        // With no last-used time there is no recency bonus, only prior plus frequency.
        if (lastUsed is null)
        {
            return 0;
        }
        var days = (now - lastUsed.Value).TotalDays;
        // A last-used time later than now would give a negative age and a bonus above
        // MaxRecencyBonus; clamping caps it at 5.
        if (days < 0) days = 0;
        var halfLifeConstant = Math.Log(2) / RecencyHalfLifeDays;
        return MaxRecencyBonus * Math.Exp(-halfLifeConstant * days);
    }

    /// <summary>
    /// The <c>DomainPrior</c> of an arbitrary concrete strength in MPa. Exact EN 1992 fck
    /// values map directly to their prior; intermediate strengths interpolate linearly
    /// between the nearest values; strengths outside the range clamp to the nearest value.
    /// Priors peak at 30 MPa and fall off on either side, lowest for the very high grades,
    /// so that the recency bonus can override them.
    /// </summary>
    public static double ConcretePrior(double fck_MPa)
    {
        // This is an exact double match: 30 hits the table directly, while 30.0000001 goes through
        // interpolation.
        if (ConcretePriorsByFck.TryGetValue(fck_MPa, out var exactPrior))
        {
            return exactPrior;
        }

        var grades = ConcretePriorsByFck.Keys.OrderBy(k => k).ToList();

        // This is the largest key at or below fck. Below 12 there is none, so it falls back to 12,
        // which clamps.
        var lowerGrade = grades.Where(k => k <= fck_MPa).DefaultIfEmpty(grades[0]).Max();
        // This is the smallest key at or above fck. Above 90 it falls back to 90.
        var upperGrade = grades.Where(k => k >= fck_MPa).DefaultIfEmpty(grades[^1]).Min();

        // Exact matches returned earlier, so equal bounds mean the strength was clamped; returning
        // here also avoids dividing by zero.
        if (Math.Abs(lowerGrade - upperGrade) < 0.01)
        {
            return ConcretePriorsByFck[lowerGrade];
        }

        var lowerPrior = ConcretePriorsByFck[lowerGrade];
        var upperPrior = ConcretePriorsByFck[upperGrade];
        // For example, fck 32 lies between 30 (4.0) and 35 (3.0), so the fraction is 0.4 and the
        // prior is 3.6.
        var fraction = (fck_MPa - lowerGrade) / (upperGrade - lowerGrade);

        return lowerPrior + fraction * (upperPrior - lowerPrior);
    }

    /// <summary>
    /// The <c>DomainPrior</c> of a reinforcement yield strength in MPa.
    /// </summary>
    public static double ReinforcementPrior(double fyk_MPa, bool isProjectDefault)
    {
        // The project default takes the top prior whatever its strength.
        if (isProjectDefault)
        {
            return ReinforcementProjectDefaultPrior;
        }

        // Standard ranges
        if (fyk_MPa >= 400 && fyk_MPa <= 600)
        {
            // Both ends are inclusive, so 400 and 600 MPa count as typical.
            return ReinforcementTypicalDesignPrior;
        }

        return ReinforcementLowDemandPrior;
    }

    /// <summary>
    /// Known concrete characteristic strengths mapped to their <c>DomainPrior</c>.
    /// </summary>
    /// <remarks>
    /// Structure: fck → prior
    /// Sources: EN 1992 standard values
    /// Key insights:
    /// - Peak at 30 MPa
    /// - Decay through 35–50 MPa
    /// - High-strength tail 55–70 MPa
    /// - Very high strength 80–90 MPa (lowest priors)
    /// </remarks>
    private static readonly ImmutableDictionary<double, double> ConcretePriorsByFck =
        ImmutableDictionary.ToImmutableDictionary(
            new Dictionary<double, double>
            {
                [12] = 0.5,   // EN 1992 exact
                [16] = 1.0,   // EN 1992 exact
                [20] = 2.0,   // EN 1992 exact
                [25] = 3.0,   // EN 1992 exact
                [30] = 4.0,   // EN 1992 exact
                [35] = 3.0,   // EN 1992 exact
                [40] = 2.5,   // EN 1992 exact
                [45] = 2.0,   // EN 1992 exact
                [50] = 1.5,   // EN 1992 exact
                [55] = 1.0,   // EN 1992 exact
                [60] = 0.8,   // EN 1992 exact
                [70] = 0.5,   // EN 1992 exact
                [80] = 0.3,   // EN 1992 exact
                [90] = 0.2    // EN 1992 exact
            }
        );

    /// <summary>Reinforcement <c>DomainPrior</c> for the project default grade (4.0).</summary>
    private const double ReinforcementProjectDefaultPrior = 4.0;

    /// <summary>Reinforcement <c>DomainPrior</c> for typical structural designations 400–600 MPa (2.0).</summary>
    private const double ReinforcementTypicalDesignPrior = 2.0;

    /// <summary>Reinforcement <c>DomainPrior</c> for low-demand designations outside 400–600 MPa (1.0).</summary>
    private const double ReinforcementLowDemandPrior = 1.0;
}
