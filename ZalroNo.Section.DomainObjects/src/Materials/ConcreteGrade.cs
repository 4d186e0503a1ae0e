using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A concrete strength class under EN 1992-1-1, Table 3.1: the characteristic cylinder
/// compressive strength together with the table's derived properties, sourced - and labelled
/// - per <see cref="MaterialValueSource"/>.
/// </summary>
/// <remarks>
/// The class carries <see cref="Name" /> and the strength <see cref="Fck_MPa" />; every other
/// table property is either taken from Table 3.1 directly, computed from the standard's
/// expressions, or is a recorded overridden value. A strength with no row of its own in the
/// table is served by the expressions.
/// </remarks>
public sealed record ConcreteGrade
{
    /// <summary>
    /// The highest characteristic compressive strength under consideration, MPa.
    /// </summary>
    public const double MaxFck_MPa = 90.0;

    // Backs Fck_MPa with its range check: an init-only auto-property would leave record
    // equality comparing Fck_MPa through a second, unguarded field.
    private readonly double _fck_MPa;

    /// <summary>The strength class's name, e.g. C30/37.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// The characteristic cylinder compressive strength the class is named by, in megapascals,
    /// the unit Table 3.1 - and every other `*_MPa` quantity alongside - is expressed in.
    /// </summary>
    public required double Fck_MPa
    {
        get => _fck_MPa;
        init
        {
            // Written as a negated range test so that NaN, for which every comparison is false, is
            // rejected along with 0, negatives and anything above 90. For example, 90 passes but
            // 90.0001 throws.
            if (!(value > 0.0 && value <= MaxFck_MPa))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(Fck_MPa),
                    value,
                    $"The characteristic compressive strength must be above 0 and at most {MaxFck_MPa} MPa, " +
                    $"the highest strength class EN 1992-1-1 covers.");
            }
            // The field is set only after the check passes, so a rejected strength throws before
            // any grade exists.
            _fck_MPa = value;
        }
    }

    /// <summary>How the mean compressive strength fcm is to be sourced.</summary>
    public required MaterialOverride<double> FcmOverride { get; init; }

    /// <summary>How the mean tensile strength fctm is to be sourced.</summary>
    public required MaterialOverride<double> FctmOverride { get; init; }

    /// <summary>How the fifth-percentile tensile strength fctk,0.05 is to be sourced.</summary>
    public required MaterialOverride<double> Fctk005Override { get; init; }

    /// <summary>How the secant modulus of elasticity Ecm is to be sourced, GPa.</summary>
    public required MaterialOverride<double> EcmOverride { get; init; }

    /// <summary>How the ultimate strain epsilon_cu3 is to be sourced.</summary>
    public required MaterialOverride<double> EpsilonCu3Override { get; init; }

    /// <summary>
    /// A free-text caption for the grade - its source standard, say - leaving the design the
    /// capacity checks rely on untouched.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Builds a grade with all five sources code-derived. The fck range check still applies and
    /// throws for values outside (0, 90]. The name is not checked.
    /// </summary>
    public static ConcreteGrade CodeDerived(string name, double fck_MPa) =>
        new()
        {
            Name = name,
            Fck_MPa = fck_MPa,
            FcmOverride = MaterialOverride<double>.CodeDerived.Instance,
            FctmOverride = MaterialOverride<double>.CodeDerived.Instance,
            Fctk005Override = MaterialOverride<double>.CodeDerived.Instance,
            EcmOverride = MaterialOverride<double>.CodeDerived.Instance,
            EpsilonCu3Override = MaterialOverride<double>.CodeDerived.Instance,
        };

    /// <summary>Mean compressive cylinder strength, MPa - from Table 3.1 where the class is listed there, otherwise fck + 8.</summary>
    [JsonIgnore]
    public MaterialValue<double> Fcm_MPa => FcmOverride.Resolve(() =>
        FromTable(r => r.Fcm_MPa, unless: false) ?? FromExpression(Fck_MPa + 8.0));

    /// <summary>
    /// Mean tensile strength, MPa. A stated fctk,0.05 fixes it; otherwise it comes from the
    /// table, unless the class is above C50/60 and has a stated fcm, and else from the expression.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> Fctm_MPa => FctmOverride.Resolve(() =>
    {
        // A stated fctk,0.05 anchors the figure through fctk,0.05 = 0.7 fctm, and wins over
        // both the table and the expressions - see AnchoredOnStatedFctk005.
        return AnchoredOnStatedFctk005()
            ?? FromTable(r => r.Fctm_MPa, unless: Fck_MPa > 50.0 && FcmOverride.Stated is not null)
            ?? FromExpression(FctmExpression());
    });

    /// <summary>
    /// Fifth-percentile tensile strength, MPa - from the table where fctm is tabulated,
    /// otherwise 0.7 fctm.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> Fctk005_MPa => Fctk005Override.Resolve(() =>
    {
        // The table's fctk,0.05 is used only when fctm itself came from the table, so the pair
        // always matches that row. Otherwise fctk,0.05 follows whatever fctm resolved to: a stated
        // fctm of 3.0 gives 0.7 × 3.0 = 2.1. Reading Fctm_MPa here causes no loop, because Fctm
        // reads only Fctk005Override.Stated and never this property.
        return FromTable(r => r.Fctk005_MPa, unless: Fctm_MPa.Source is not MaterialValueSource.Tabulated)
            ?? FromExpression(0.7 * Fctm_MPa.Value);
    });

    /// <summary>
    /// Secant modulus of elasticity, GPa - from Table 3.1 where the class is listed there and
    /// it has no stated mean compressive strength; otherwise 22 (fcm/10)^0.3 from fcm.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> Ecm_GPa => EcmOverride.Resolve(() =>
        FromTable(r => r.Ecm_GPa, unless: FcmOverride.Stated is not null)
        ?? FromExpression(22.0 * Math.Pow(Fcm_MPa.Value / 10.0, 0.3)));              // fcm in MPa here.

    /// <summary>
    /// Ultimate strain epsilon_cu3, per mille; 3.5 up to C50/60 and from the expression above.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> EpsilonCu3_Permille => EpsilonCu3Override.Resolve(() =>
    {
        // Every tabulated class is taken from its row, so the expression only serves strengths
        // between rows. At 65 MPa it gives 2.6 + 35 × 0.25^4 ≈ 2.74. At 60 MPa it would give ≈
        // 2.88, close to the table's 2.9.
        return FromTable(r => r.EpsilonCu3_Permille, unless: false)
            ?? FromExpression(Fck_MPa <= 50.0
                ? 3.5
                : 2.6 + 35.0 * Math.Pow((MaxFck_MPa - Fck_MPa) / 100.0, 4.0));
    });

    /// <summary>
    /// Strain at the top of the parabolic branch epsilon_c2, per mille; 2 up to C50/60 and
    /// from the expression above.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> EpsilonC2_Permille
    {
        get
        {
            // There is no override for this strain, and a stated fcm does not affect it: the value
            // is always the table row or the expression. An off-table 65 MPa gives 2.0 + 0.085 ×
            // 15^0.53 ≈ 2.36.
            return FromTable(r => r.EpsilonC2_Permille, unless: false)
                ?? FromExpression(Fck_MPa <= 50.0 ? 2.0 : 2.0 + 0.085 * Math.Pow(Fck_MPa - 50.0, 0.53));
        }
    }

    /// <summary>
    /// Ultimate strain epsilon_cu2 of the parabola-rectangle curve, per mille; 3.5 up to
    /// C50/60 and from the expression above.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> EpsilonCu2_Permille
    {
        get
        {
            // This is the same expression as epsilon_cu3 and has no override. An off-table 65 MPa
            // gives 2.6 + 35 × 0.25^4 ≈ 2.74, which lies between the 60 and 70 rows.
            return FromTable(r => r.EpsilonCu2_Permille, unless: false)
                ?? FromExpression(Fck_MPa <= 50.0
                    ? 3.5
                    : 2.6 + 35.0 * Math.Pow((MaxFck_MPa - Fck_MPa) / 100.0, 4.0));
        }
    }

    /// <summary>
    /// The exponent n of the parabolic branch; 2 up to C50/60 and from the expression above.
    /// </summary>
    [JsonIgnore]
    public MaterialValue<double> NParabolic
    {
        get
        {
            // There is no override for n. An off-table 65 MPa gives 1.4 + 23.4 × 0.25^4 ≈ 1.49.
            // Both branches give 2.0 at exactly 50 MPa only from the first branch, since the
            // second is never reached there.
            return FromTable(r => r.NParabolic, unless: false)
                ?? FromExpression(Fck_MPa <= 50.0 ? 2.0 : 1.4 + 23.4 * Math.Pow((MaxFck_MPa - Fck_MPa) / 100, 4.0));
        }
    }

    /// <summary>
    /// fctk,0.05 = 0.7 fctm run backwards from a stated fctk,0.05 to the fctm it implies -
    /// `null` when none is stated.
    /// </summary>
    private MaterialValue<double>? AnchoredOnStatedFctk005() =>
        Fctk005Override.Stated is null ? null : FromExpression(Fctk005Override.Stated.Value / 0.7);

    /// <summary>
    /// 0.30 fck^(2/3) up to C50/60, 2.12 ln(1 + fcm/10) above.
    /// </summary>
    private double FctmExpression() =>
        Fck_MPa <= 50.0
            ? 0.30 * Math.Pow(Fck_MPa, 2.0 / 3.0)
            : 2.12 * Math.Log(1.0 + Fcm_MPa.Value / 10.0);

    /// <summary>
    /// <paramref name="column" />'s value in the class's own row of Table 3.1 - `null` for
    /// grades off the table's rows. <paramref name="unless" /> short-circuits to `null` where
    /// the caller has a reason the table is not to be tried.
    /// </summary>
    private MaterialValue<double>? FromTable(Func<Table31Row, double> column, bool unless)
    {
        // unless is tested first, so a caller's reason to skip the table prevents even the row
        // lookup. Matching allows a tolerance of 1e-6 MPa: 30.0000005 finds the C30/37 row, but
        // 32.5 finds none.
        if (!unless && Table31Row.For(Fck_MPa) is { } row)
        {
            // This is labelled Tabulated, which the fctk,0.05 resolution above tests to decide
            // whether it may use its own row.
            return new MaterialValue<double>(column(row), MaterialValueSource.Tabulated);
        }

        // Returning null lets the caller's ?? fall through to the expression.
        return null;
    }

    /// <summary>An expression-derived value - the fallback each property reaches when the
    /// class is off Table 3.1 or the caller passed `unless: true`.</summary>
    private static MaterialValue<double> FromExpression(double value) =>
        new(value, MaterialValueSource.Expression);

    /// <summary>
    /// One row of Table 3.1: the strength class's fck together with the table's derived columns.
    /// </summary>
    private sealed record Table31Row(
        double Fck_MPa,
        double Fcm_MPa,
        double Fctm_MPa,
        double Fctk005_MPa,
        double Ecm_GPa,
        double EpsilonC2_Permille,
        double EpsilonCu2_Permille,
        double NParabolic,
        double EpsilonCu3_Permille)
    {
        /// <summary>
        /// The largest gap between a requested fck and a Table 3.1 row's own fck for the row
        /// still to match.
        /// </summary>
        private const double StrengthMatchTolerance_MPa = 1e-06;

        /// <summary>
        /// This class's Table 3.1 row, `null` for strengths off the table's rows.
        /// </summary>
        public static Table31Row? For(double fck_MPa) =>
            Array.Find(Rows, row => Math.Abs(row.Fck_MPa - fck_MPa) <= StrengthMatchTolerance_MPa);

        // Transcribed from EN 1992-1-1, Table 3.1.
        private static readonly Table31Row[] Rows =
        [
            new(Fck_MPa: 12, Fcm_MPa: 20, Fctm_MPa: 1.6, Fctk005_MPa: 1.1, Ecm_GPa: 27, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 16, Fcm_MPa: 24, Fctm_MPa: 1.9, Fctk005_MPa: 1.3, Ecm_GPa: 29, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 20, Fcm_MPa: 28, Fctm_MPa: 2.2, Fctk005_MPa: 1.5, Ecm_GPa: 30, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 25, Fcm_MPa: 33, Fctm_MPa: 2.6, Fctk005_MPa: 1.8, Ecm_GPa: 31, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 30, Fcm_MPa: 38, Fctm_MPa: 2.9, Fctk005_MPa: 2.0, Ecm_GPa: 33, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 35, Fcm_MPa: 43, Fctm_MPa: 3.2, Fctk005_MPa: 2.2, Ecm_GPa: 34, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 40, Fcm_MPa: 48, Fctm_MPa: 3.5, Fctk005_MPa: 2.5, Ecm_GPa: 35, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 45, Fcm_MPa: 53, Fctm_MPa: 3.8, Fctk005_MPa: 2.7, Ecm_GPa: 36, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            new(Fck_MPa: 50, Fcm_MPa: 58, Fctm_MPa: 4.1, Fctk005_MPa: 2.9, Ecm_GPa: 37, EpsilonC2_Permille: 2.0, EpsilonCu2_Permille: 3.5, NParabolic: 2.0, EpsilonCu3_Permille: 3.5),
            // Above C50/60 the strains and n vary with the strength class.
            new(Fck_MPa: 55, Fcm_MPa: 63, Fctm_MPa: 4.2, Fctk005_MPa: 3.0, Ecm_GPa: 38, EpsilonC2_Permille: 2.2, EpsilonCu2_Permille: 3.1, NParabolic: 1.75, EpsilonCu3_Permille: 3.1),
            new(Fck_MPa: 60, Fcm_MPa: 68, Fctm_MPa: 4.4, Fctk005_MPa: 3.1, Ecm_GPa: 39, EpsilonC2_Permille: 2.3, EpsilonCu2_Permille: 2.9, NParabolic: 1.6, EpsilonCu3_Permille: 2.9),
            new(Fck_MPa: 70, Fcm_MPa: 78, Fctm_MPa: 4.6, Fctk005_MPa: 3.2, Ecm_GPa: 41, EpsilonC2_Permille: 2.4, EpsilonCu2_Permille: 2.7, NParabolic: 1.45, EpsilonCu3_Permille: 2.7),
            new(Fck_MPa: 80, Fcm_MPa: 88, Fctm_MPa: 4.8, Fctk005_MPa: 3.4, Ecm_GPa: 42, EpsilonC2_Permille: 2.5, EpsilonCu2_Permille: 2.6, NParabolic: 1.4, EpsilonCu3_Permille: 2.6),
            new(Fck_MPa: 90, Fcm_MPa: 98, Fctm_MPa: 5.0, Fctk005_MPa: 3.5, Ecm_GPa: 44, EpsilonC2_Permille: 2.6, EpsilonCu2_Permille: 2.6, NParabolic: 1.4, EpsilonCu3_Permille: 2.6),
        ];
    }
}
