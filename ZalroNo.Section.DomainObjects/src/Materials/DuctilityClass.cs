using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
///     The steel ductility classes (EN 1992-1-1 §5.3.2.1), and the <b>unclassified</b> case where the supplied
///     values stand without a class.
/// </summary>
/// <remarks>
///     <para><b>Table C.1 minimum values:</b></para>
///     <list type="table">
///         <item>
///             <term>Class A</term>
///             <description>ε<sub>uk</sub> ≥ 2,5%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,05</description>
///         </item>
///         <item>
///             <term>Class B</term>
///             <description>ε<sub>uk</sub> ≥ 5,0%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,08</description>
///         </item>
///         <item>
///             <term>Class C</term>
///             <description>ε<sub>uk</sub> ≥ 7,5%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,15</description>
///         </item>
///     </list>
///     <para>
///         Where none of the classes applies, the supplied ε<sub>uk</sub> and k are used <b>as supplied</b> and no
///         ductility class is assigned.
///     </para>
/// </remarks>
[JsonDerivedType(typeof(A), nameof(A))]
[JsonDerivedType(typeof(B), nameof(B))]
[JsonDerivedType(typeof(C), nameof(C))]
[JsonDerivedType(typeof(Unclassified), "unclassified")]
public abstract record DuctilityClass
{
    /// <summary>
    ///     The lower bound of the f<sub>yk</sub> range, in MPa, inside which Table C.1 applies.
    /// </summary>
    public const double TableC1MinFyk_MPa = 400.0;

    /// <summary>
    ///     The upper bound of the f<sub>yk</sub> range, in MPa, inside which Table C.1 applies.
    /// </summary>
    public const double TableC1MaxFyk_MPa = 600.0;

    /// <summary>
    /// The private constructor means only the nested records can derive, so A, B, C and
    /// Unclassified are the whole set and Match covers every case.
    /// </summary>
    private DuctilityClass()
    {
    }

    /// <summary>
    ///     Returns the value given for this class.
    /// </summary>
    public abstract T Match<T>(T ifA, T ifB, T ifC, T ifUnclassified);

    /// <summary>Percentage elongation at maximum force, ε<sub>uk</sub>, [%].</summary>
    [JsonIgnore]
    public abstract MaterialValue<double> EpsilonUk_Percent { get; }

    /// <summary>
    ///     (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub>, dimensionless.
    /// </summary>
    [JsonIgnore]
    public abstract MaterialValue<double> HardeningRatio { get; }

    /// <summary>
    /// Fixed class thresholds are tagged as code minimums, unlike Unclassified values, whose source
    /// depends on whether a reference is given.
    /// </summary>
    private static MaterialValue<double> Minimum(double value) =>
        new(value, MaterialValueSource.CodeMinimum);

    /// <summary>
    ///     Whether the Table C.1 window applies to the supplied strength — i.e. whether the classes A/B/C may rest on
    ///     Table C.1.
    /// </summary>
    public static bool TableC1Covers(double fyk_MPa) =>
        fyk_MPa >= TableC1MinFyk_MPa && fyk_MPa <= TableC1MaxFyk_MPa;

    /// <summary>
    ///     The strongest classified class a certified (ε<sub>uk</sub>, k) pair reaches — or <c>null</c> where none of
    ///     A/B/C is reached (the weakest, A, requires ε<sub>uk</sub> ≥ 2,5% and a ratio of at least 1,05).
    /// </summary>
    public static DuctilityClass? HighestClassMet(double epsilonUk_Percent, double hardeningRatio)
    {
        // Both the elongation and the ratio must reach the class minimums; meeting only one does
        // not count.
        bool Reaches(DuctilityClass ductilityClass) =>
            epsilonUk_Percent >= ductilityClass.EpsilonUk_Percent.Value &&
            hardeningRatio >= ductilityClass.HardeningRatio.Value;

        // Checked strongest first; each class's thresholds are at least those of the next one
        // down, so the first match is the highest. E.g. 6.0% with 1.10 fails C on both values and
        // reaches B; 8.0% with 1.06 reaches only A, because the ratio decides.
        if (Reaches(new C())) return new C();
        if (Reaches(new B())) return new B();
        if (Reaches(new A())) return new A();
        // Below A on either value, e.g. 2.0% with 1.20, no class is returned.
        return null;
    }

    /// <summary>
    ///     EN 1992-1-1:2004+A1:2014 Table C.1, Class A.
    /// </summary>
    /// <remarks>
    ///     ε<sub>uk</sub> ≥ 2,5%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,05.
    /// </remarks>
    public sealed record A : DuctilityClass
    {
        /// <summary>
        /// Shared static instances, so every A reports the same threshold objects.
        /// </summary>
        private static readonly MaterialValue<double> EpsilonUk = Minimum(2.5);
        private static readonly MaterialValue<double> K = Minimum(1.05);

        /// <inheritdoc/>
        public override T Match<T>(T ifA, T ifB, T ifC, T ifUnclassified) => ifA;

        /// <inheritdoc/>
        public override MaterialValue<double> EpsilonUk_Percent => EpsilonUk;

        /// <inheritdoc/>
        public override MaterialValue<double> HardeningRatio => K;
    }

    /// <summary>
    ///     EN 1992-1-1:2004+A1:2014 Table C.1, Class B.
    /// </summary>
    /// <remarks>
    ///     ε<sub>uk</sub> ≥ 5,0%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,08.
    /// </remarks>
    public sealed record B : DuctilityClass
    {
        private static readonly MaterialValue<double> EpsilonUk = Minimum(5.0);
        private static readonly MaterialValue<double> K = Minimum(1.08);

        /// <inheritdoc/>
        public override T Match<T>(T ifA, T ifB, T ifC, T ifUnclassified) => ifB;

        /// <inheritdoc/>
        public override MaterialValue<double> EpsilonUk_Percent => EpsilonUk;

        /// <inheritdoc/>
        public override MaterialValue<double> HardeningRatio => K;
    }

    /// <summary>
    ///     EN 1992-1-1:2004+A1:2014 Table C.1, Class C.
    /// </summary>
    /// <remarks>
    ///     ε<sub>uk</sub> ≥ 7,5%, (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub> ≥ 1,15.
    /// </remarks>
    public sealed record C : DuctilityClass
    {
        private static readonly MaterialValue<double> EpsilonUk = Minimum(7.5);
        private static readonly MaterialValue<double> K = Minimum(1.15);

        /// <inheritdoc/>
        public override T Match<T>(T ifA, T ifB, T ifC, T ifUnclassified) => ifC;

        /// <inheritdoc/>
        public override MaterialValue<double> EpsilonUk_Percent => EpsilonUk;

        /// <inheritdoc/>
        public override MaterialValue<double> HardeningRatio => K;
    }

    /// <summary>
    ///     No ductility classification applies — the ε<sub>uk</sub>/k pair as supplied stands.
    /// </summary>
    public sealed record Unclassified : DuctilityClass
    {
        /// <inheritdoc/>
        public override T Match<T>(T ifA, T ifB, T ifC, T ifUnclassified) => ifUnclassified;

        /// <summary>
        ///     The supplier's standard — what the as-supplied ε<sub>uk</sub>/k are declared under (e.g.
        ///     <c>"EN 10080-1:2005 §10.5(1)"</c>).
        /// </summary>
        public string? SourceReference { get; init; }

        /// <summary>
        ///     Characteristic percentage elongation at maximum force (ε<sub>uk</sub>), [%], <b>as supplied</b>.
        /// </summary>
        public required double SuppliedEpsilonUk_Percent
        {
            get;
            init
            {
                // Written as a negated comparison so that NaN, for which every comparison is
                // false, is rejected along with zero and negatives.
                if (!(value > 0.0))
                    throw new ArgumentOutOfRangeException(nameof(SuppliedEpsilonUk_Percent), value, "The strain at maximum force must be greater than zero.");

                field = value;
            }
        }

        /// <summary>
        ///     The ratio (f<sub>t</sub>/f<sub>y</sub>)<sub>k</sub>, dimensionless, <b>as supplied</b>.
        /// </summary>
        public required double SuppliedHardeningRatio
        {
            get;
            init
            {
                // Same NaN-rejecting form; a ratio of exactly 1.0 is accepted.
                if (!(value >= 1.0))
                    throw new ArgumentOutOfRangeException(nameof(SuppliedHardeningRatio), value, "The hardening ratio k = (f_t/f_y)_k must be at least 1.");

                field = value;
            }
        }

        /// <inheritdoc/>
        [JsonIgnore]
        public override MaterialValue<double> EpsilonUk_Percent =>
            new(SuppliedEpsilonUk_Percent, StatedSource, SourceReference);

        /// <inheritdoc/>
        [JsonIgnore]
        public override MaterialValue<double> HardeningRatio =>
            new(SuppliedHardeningRatio, StatedSource, SourceReference);

        /// <summary>
        ///     A stated ductility is a <b>published minimum</b> only where the supplier also says where it comes from;
        ///     otherwise it is reported as <see cref="MaterialValueSource.UserSupplied"/>.
        /// </summary>
        private MaterialValueSource StatedSource =>
            SourceReference is null ? MaterialValueSource.UserSupplied : MaterialValueSource.PublishedMinimum;
    }
}
