using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Where the hardening branch of a rebar profile stops rising: at ε_ud.
/// The rule for drawing the branch — a straight k line from (ε_y, 1.0·f_yd) up
/// to (ε_uk, k·f_yd) — is fixed. How far that line runs is not, and it is this
/// type's business alone.
///
/// Two ways ε_ud is given exist and nothing in a design is allowed to be unable
/// to tell them apart, because a bar whose ε_ud is mapped as though it were a
/// factor on ε_uk describes a branch that never reaches its own tensile
/// strength. So the way is a type, not a convention: a factor on the bar's own
/// ε_uk (a value out of an equation in a clause), and a number that is itself
/// the stop (a value out of a table, that a printed special case enters
/// regardless of which equation stands in that column).
///
/// Building this as code by hand is not permitted; go via
/// <see cref="Of(ReinforcementGrade, InclinedBranchStrainLimit)"/>.
/// </summary>
public abstract record InclinedTopBranch
{
    /// <summary>
    /// Only the two nested records can derive from this type, so Match needs no default arm.
    /// </summary>
    private InclinedTopBranch() { }

    /// <summary>
    /// Runs the function for whichever of the two ways this branch ends.
    /// </summary>
    public T Match<T>(Func<OnTheKLine, T> onTheKLine, Func<ToATabulatedEnd, T> toATabulatedEnd) => this switch
    {
        OnTheKLine kLine => onTheKLine(kLine),
        ToATabulatedEnd tabulated => toATabulatedEnd(tabulated),
    };

    /// <summary>
    /// How much of a reinforcement grade's ultimate strain the hardening branch
    /// covers. <paramref name="grade"/> is passed here and not elsewhere:
    /// <see cref="ReinforcementGrade.EpsilonUk_Percent"/> is the only place the
    /// bar's own ε_uk lives, and the factor on it is meaningless without that
    /// number.
    /// <para>
    /// A <see cref="InclinedBranchStrainLimit.PerDuctilityClass"/> reads the
    /// grade's <see cref="Ductility"/> — the question its three columns ask. A
    /// <see cref="InclinedBranchStrainLimit.FractionOfUltimateStrain"/> does not
    /// ask it and does not need an answer.
    /// </para>
    /// </summary>
    public static InclinedTopBranch Of(ReinforcementGrade grade, InclinedBranchStrainLimit strainLimit)
    {
        // The grade holds ε_uk as a percentage, so it is turned into a strain here: 7.5 % gives
        // 0.075.
        double epsilonUk = grade.EpsilonUk_Percent.Value / 100.0;
        // A fraction scales this grade's own ε_uk. A table picks one column entry by the grade's
        // ductility class and carries it as given.
        return strainLimit.Match<InclinedTopBranch>(
            fractionOfUltimateStrain: fraction => new OnTheKLine(grade.HardeningRatio.Value, epsilonUk, fraction.Factor),
            perDuctilityClass: table => grade.Ductility.Match<InclinedTopBranch>(
                FromTableEntry(table.ClassA, table),
                FromTableEntry(table.ClassB, table),
                FromTableEntry(table.ClassC, table),
                null));
    }

    /// <summary>ε_ud, in strain.</summary>
    public abstract double StrainLimit { get; }

    /// <summary>
    /// σ/f_yd at <paramref name="strain"/>, measured from the end of the line
    /// at which the ideal-plastic branch switches off.
    /// </summary>
    public abstract double StressRatioAt(double strain, double yieldStrain);

    /// <summary>
    /// The table's Reference is carried into the branch so that a tabulated ε_ud keeps its
    /// citation. A blank reference is rejected there.
    /// </summary>
    internal static InclinedTopBranch FromTableEntry(InclinedBranchEnd end, InclinedBranchStrainLimit.PerDuctilityClass table) =>
        new ToATabulatedEnd(end.StrainLimit, end.StressRatio, table.Reference);

    /// <summary>
    /// The branch ends wherever the k line ends: a factor on the bar's ε_uk.
    /// Every ε_ud written as an equation of the bar's own ultimate strain is in
    /// this arm.
    /// </summary>
    public sealed record OnTheKLine : InclinedTopBranch
    {
        public OnTheKLine(double hardeningRatio, double ultimateStrain, double strainLimitFactor)
        {
            // These checks are written as negations so that NaN fails them too.
            if (!(hardeningRatio >= 1)) throw new ArgumentOutOfRangeException(
                nameof(hardeningRatio), hardeningRatio,
                "The hardening ratio k = (f_t/f_y)_k must be at least 1: a bar whose tensile strength is below its yield strength has no hardening branch.");
            if (!(ultimateStrain > 0)) throw new ArgumentOutOfRangeException(
                nameof(ultimateStrain), ultimateStrain, "ε_uk must be positive.");
            // A factor of exactly 1 puts ε_ud at ε_uk.
            if (!(strainLimitFactor > 0 && strainLimitFactor <= 1)) throw new ArgumentOutOfRangeException(
                nameof(strainLimitFactor), strainLimitFactor, "ε_ud lies on the k line, between zero and ε_uk, so its factor on ε_uk lies in (0, 1].");
            HardeningRatio = hardeningRatio;
            UltimateStrain = ultimateStrain;
            StrainLimitFactor = strainLimitFactor;
            // For example, ε_uk 0.05 with a factor of 0.9 gives ε_ud 0.045.
            StrainLimit = strainLimitFactor * ultimateStrain;
        }

        public double HardeningRatio { get; }

        public double UltimateStrain { get; }

        public double StrainLimitFactor { get; }

        public override double StrainLimit { get; }

        /// <summary>
        /// The slope runs to (UltimateStrain, k), not to StrainLimit, so with a factor below 1 the
        /// ratio at ε_ud stays under k. yieldStrain must lie below UltimateStrain. For k 1.08, ε_y
        /// 0.0025, ε_uk 0.05 and strain 0.045, the ratio is 1 + 0.08·0.0425/0.0475 ≈ 1.0716.
        /// </summary>
        public override double StressRatioAt(double strain, double yieldStrain) =>
            1.0 + (HardeningRatio - 1.0) * (strain - yieldStrain) / (UltimateStrain - yieldStrain);
    }

    /// <summary>
    /// The branch ends at a number the clause itself prints — a column of
    /// Table 3.9N, whose entry fixes both ε_ud and the stress ratio there. That
    /// ratio is (f_t/f_y)_k raised by ²/₃ once for Class A and again for
    /// Class B, so it is recorded rather than re-derived.
    /// </summary>
    public sealed record ToATabulatedEnd : InclinedTopBranch
    {
        public ToATabulatedEnd(double strainLimit, double stressRatio, string reference)
        {
            if (!(strainLimit > 0)) throw new ArgumentOutOfRangeException(
                nameof(strainLimit), strainLimit, "ε_ud must be positive.");
            if (!(stressRatio >= 1)) throw new ArgumentOutOfRangeException(
                nameof(stressRatio), stressRatio, "The stress at ε_ud lies on a rising branch, so it is at least f_yd.");
            if (string.IsNullOrWhiteSpace(reference)) throw new ArgumentException(
                "A tabulated ε_ud cites the table that prints it.", nameof(reference));
            StrainLimit = strainLimit;
            StressRatio = stressRatio;
            Reference = reference;
        }

        public override double StrainLimit { get; }

        public double StressRatio { get; }

        public string Reference { get; }

        /// <summary>
        /// This line ends at (StrainLimit, StressRatio), so the ratio at ε_ud is exactly
        /// StressRatio. For a ratio of 1.05, ε_ud 0.02, ε_y 0.0025 and strain 0.01, the result is 1
        /// + 0.05·0.0075/0.0175 ≈ 1.0214.
        /// </summary>
        public override double StressRatioAt(double strain, double yieldStrain) =>
            1.0 + (StressRatio - 1.0) * (strain - yieldStrain) / (StrainLimit - yieldStrain);
    }
}
