using System;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Materials;

/// <summary>
/// Concrete at the age it has reached, after EC2 section 3.1.2 and Annex B.
/// </summary>
/// <remarks>
/// The development factor <c>β_cc(t)</c> of Eq. 3.2 stands behind the
/// properties built on it: the strength, the modulus of Eq. 3.5 and the
/// tensile strength of Eq. 3.4.
/// </remarks>
public sealed record ConcreteAtAge
{
    private static readonly SymbolDef FckAtAgeSymbol = "f_{\\mathrm{ck}}(t)";
    private static readonly SymbolDef StatedStrengthSymbol = "f_{\\mathrm{ck,stated}}";
    private static readonly SymbolDef EcmAtAgeSymbol = "E_{\\mathrm{cm}}(t)";
    private static readonly SymbolDef FctmAtAgeSymbol = "f_{\\mathrm{ctm}}(t)";
    private static readonly SymbolDef MaturedAgeSymbol = "t_{0,\\mathrm{T}}";

    private readonly Development _development;

    private readonly  double _ageAtTransfer_days;
    private readonly CalcExpr _betaCc;

    /// <summary>
    /// The youngest age the strength is read back as following from, in days.
    /// </summary>
    public const double YoungestAgeTheStrengthFollowsFrom_days = 3.0;

    private const double MatureAge_days = 28.0;

    private ConcreteAtAge(double age_days, StepExpr betaCc, Development development)
    {
        _ageAtTransfer_days = age_days;
        _betaCc             = new CalcExpr(betaCc);
        _development         = development;
    }

    /// <summary>
    /// The concrete age, in days.
    /// </summary>
    public double Age_days => _ageAtTransfer_days;

    /// <summary>
    /// Eq. 3.2's development factor <c>β_cc(t)</c>, which stands behind every
    /// concrete property developed with age.
    /// </summary>
    public CalcExpr BetaCc => _betaCc;
    
    /// <summary>
    /// This is the lowest characteristic strength Developed will report, in MPa.
    /// </summary>
    private const double StrengthFloor_MPa = 0.1;

    /// <summary>
    /// Whether the strength is read back from the age reached, which holds only
    /// past the youngest age the strength follows from.
    /// </summary>
    public static bool StrengthFollowsFromTheAge(double t_days) =>
        t_days > YoungestAgeTheStrengthFollowsFrom_days;

    /// <summary>
    /// This builds concrete whose strength develops from the age alone by Eq. 3.2, with s as the
    /// cement type coefficient.
    /// </summary>
    public static ConcreteAtAge ByAge(double s, double t_days)
    {
        RefuseAge(t_days);

        var betaCc = Equation32(s, t_days);

        return new ConcreteAtAge(t_days, betaCc, new Development.FromTheAge());
    }

    /// <summary>
    /// The concrete at an age on or after transfer, on the basis transfer was
    /// stated on.
    /// </summary>
    public static ConcreteAtAge After(
        TransferBasis transfer,
        ConcreteGrade grade,
        double s,
        double t_days,
        string? statedSource)
    {
        ArgumentNullException.ThrowIfNull(transfer);
        ArgumentNullException.ThrowIfNull(grade);
        RefuseAge(t_days);

        // An age equal to the transfer age is allowed, and only earlier ages are refused.
        if (t_days < transfer.AgeAtTransfer_days)
            throw new ArgumentOutOfRangeException(
                nameof(t_days), t_days,
                $"The concrete is released at {transfer.AgeAtTransfer_days} d; an age of {t_days} d is before transfer.");

        // Any basis other than a stated strength falls back to Eq. 3.2 on the age alone.
        return transfer.Match(
            _ => ByAge(s, t_days),
            stated => AfterStatedStrength(stated, grade, s, t_days, statedSource));
    }

    private static ConcreteAtAge AfterStatedStrength(
        TransferBasis.ByStrength stated,
        ConcreteGrade grade,
        double s,
        double t_days,
        string? source)
    {
        // This is an exact comparison, so only an age equal to the transfer age takes the stated
        // strength unchanged.
        var atTransfer = t_days == stated.AgeAtTransfer_days;
        // A stated strength equal to the grade's is not capped. MaturedAge draws the same line
        // from the other side.
        var capped = stated.CharacteristicStrength_MPa > grade.Fck_MPa;

        Expr fckAtAge = capped
            ? AtMostTheGrade(stated, grade, source)
            : StatedLeaf(FckAtAgeSymbol, stated, source);

        // The stated strength is turned into a development factor by β = (f + 8) / f_cm. For
        // example, 25 MPa against an f_cm of 38 MPa gives 33 / 38 ≈ 0.868.
        var beta = Expr.Step("β_cc", (fckAtAge + (Expr)8.0) / MaterialExprs.Fcm(grade).Expr,
            "Strength development from the stated strength at transfer",
            UnitConversion.Dimensionless)
            with
        { EurocodeRef = "EC2 3.1.2(5)" };

        // At the age of release nothing has developed since transfer, so the
        // strength is the one stated and the time basis is never consulted.
        if (atTransfer)
            return new ConcreteAtAge(t_days, beta, new Development.Stated(fckAtAge, grade, capped));

        // From 28 days on, the age basis always applies and the stated strength is not compared.
        // Fck then reads the grade's f_ck, and Fctm switches to the two-thirds exponent.
        if (t_days >= MatureAge_days)
            return ByAge(s, t_days);

        // The greater of the two developments governs.
        var fromAge = Equation32(s, t_days);

        // Both factors are evaluated to numbers so they can be compared, while each branch keeps
        // its own expression for the chain.
        var developmentFromStrength = beta.Evaluate();
        var developmentFromAge      = fromAge.Evaluate();

        // A tie goes to the age. The stated basis is kept only where it gives a strictly greater
        // development.
        return developmentFromStrength <= developmentFromAge
            ? new ConcreteAtAge(
                t_days,
                fromAge with
                {
                    Annotation = $"At least the {developmentFromStrength:0.000} the strength stated at transfer gives, so the age governs.",
                },
                new Development.FromTheAge())
            : new ConcreteAtAge(
                t_days,
                beta with
                {
                    Annotation = $"Above Eq. 3.2's {developmentFromAge:0.000} at {t_days:0.#} d, so the strength stated at transfer governs.",
                },
                new Development.Stated(fckAtAge, grade, capped));
    }

    /// <summary>
    /// The age at which the grade reaches a strength stated at transfer, by
    /// reading Eq. 3.2 back: <c>t = 28 / (1 − ln β_cc / s)²</c>.
    /// </summary>
    public static StepExpr MaturedAge(
        TransferBasis.ByStrength stated,
        ConcreteGrade grade,
        double s,
        string? statedSource)
    {
        ArgumentNullException.ThrowIfNull(stated);
        ArgumentNullException.ThrowIfNull(grade);

        Expr fckAtAge = stated.CharacteristicStrength_MPa <= grade.Fck_MPa
            ? StatedLeaf(FckAtAgeSymbol, stated, statedSource)
            : AtMostTheGrade(stated, grade, statedSource);

        var betaCc = Expr.Step("β_cc", (fckAtAge + (Expr)8.0) / MaterialExprs.Fcm(grade).Expr,
            "Strength development the stated strength at transfer gives",
            UnitConversion.Dimensionless)
            with
        { EurocodeRef = "EC2 3.1.2(5)" };

        // Worked example: with s = 0.25 and β_cc = 0.8, ln 0.8 / s = −0.893, so t = 28 / 1.893² ≈
        // 7.8 d. Eq. 3.2 at 7.8 d gives back 0.8, and β_cc = 1 gives 28 d.
        var maturedAge_days = new Const(MatureAge_days)
                            / Expr.Pow(
                                new Const(1.0) - Expr.Ln(betaCc) / (Expr.Var("s", s) with { Label = "cement type coefficient" }),
                                2.0);

        return Expr.Step(
            MaturedAgeSymbol,
            maturedAge_days,
            "Age at which the grade reaches the stated strength at transfer, Eq. (3.2) read back; "
              + "it stands in for the temperature-adjusted age of 10.3.1.2(2) and Annex B (B.10)",
            UnitConversion.Days,
            1)
            with
        { EurocodeRef = "EC2 10.3.1.2(2), Eq. B.10" };
    }

    /// <summary>
    /// Whether the strength at this age is the one stated at transfer, rather
    /// than one developed past it.
    /// </summary>
    public bool StrengthIsStated => _development is Development.Stated;

    /// <summary>
    /// Whether the strength stated at transfer exceeds the grade's, and was
    /// held to it rather than allowed past it.
    /// </summary>
    public bool StatedStrengthIsAboveTheGrade =>
        _development is Development.Stated { AboveTheGrade: true };

    public CalcExpr Fck(ConcreteGrade grade)
    {
        ArgumentNullException.ThrowIfNull(grade);

        Expr fck;
        switch (_development)
        {
            case Development.Stated stated:
                // The stated strength, carried forward unchanged.
                if (stated.Grade != grade)
                    throw new ArgumentException(
                        $"This concrete was aged for {stated.Grade.Name}, not {grade.Name}.",
                        nameof(grade));

                fck = stated.Strength;
                break;

            // This guarded case must stay ahead of the unguarded one below, which would otherwise
            // take every age. From 28 days the grade's f_ck is used as it stands, not β_cc·f_cm −
            // 8.
            case Development.FromTheAge when Age_days >= MatureAge_days:
                fck = Expr.Step(
                    FckAtAgeSymbol, FckLeaf(grade),
                    "Concrete strength from 28 days",
                    UnitConversion.Megapascals)
                    with
                { EurocodeRef = "EC2 3.1.2(5)" };
                break;

            case Development.FromTheAge:
                fck = Developed(grade);
                break;

            // This cannot be reached, because Development's private constructor admits only the
            // two nested cases.
            default:
                throw new SwitchExpressionException(_development);
        }

        return new CalcExpr(fck);
    }

    /// <summary>
    /// The strength stated at transfer as a leaf, with the units it came in so
    /// the Math Document shows MPa rather than the pascals it is held in.
    /// </summary>
    private static Var StatedLeaf(
        SymbolDef symbol, TransferBasis.ByStrength stated, string? source) =>
        Expr.Var(symbol, Pressure.FromMegapascals(stated.CharacteristicStrength_MPa), PressureUnit.Megapascal)
            with
        {
            Label      = "stated strength at transfer",
            Annotation = source,
        };

    /// <summary>
    /// The stated strength capped at the grade it is read back from, as the
    /// clamp shown in the chain.
    /// </summary>
    /// <remarks>
    /// Used only where the stated figure is above the grade.
    /// </remarks>
    private static StepExpr AtMostTheGrade(
        TransferBasis.ByStrength stated, ConcreteGrade grade, string? source) =>
        Expr.Step(
            FckAtAgeSymbol,
            Expr.Clamp(StatedLeaf(StatedStrengthSymbol, stated, source), null, FckLeaf(grade)),
            "Strength stated at transfer, capped at the grade",
            UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 3.1.2(5)" };

    public CalcValue<Pressure> Ecm(double ecm28_MPa)
    {
        var symbol = EcmAtAgeSymbol;

        // E_cm(t) = β_cc^0.3 · E_cm, with E_cm taken in MPa. For example, β_cc = 0.8 gives 0.935,
        // so 33 000 MPa becomes about 30 860 MPa.
        var ecm = Expr.Pow(_betaCc.Expr, 0.3) * (Expr.Var("E_cm", ecm28_MPa, "MPa") with { Label = "concrete elastic modulus" });

        return (Expr.Step(symbol, ecm, "Mean elastic modulus at the concrete age", UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 Eq. 3.5" })
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// Mean tensile strength at the concrete age, EC2 Eq. 3.4.
    /// </summary>
    /// <remarks>
    /// The development factor is raised to one before 28 days and to two thirds
    /// from 28 days on.
    /// </remarks>
    public CalcValue<Pressure> Fctm(double fctm28_MPa)
    {
        var symbol = FctmAtAgeSymbol;

        // Before 28 days the exponent is one, whichever basis produced β_cc.
        var exponent = Age_days >= MatureAge_days ? 2.0 / 3.0 : 1.0;
        var fctm = Expr.Pow(_betaCc.Expr, exponent) * MaterialExprs.FctmLeaf(fctm28_MPa);

        return (Expr.Step(symbol, fctm, "Mean tensile strength at the concrete age", UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 Eq. 3.4" })
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// Eq. 3.2's development factor at an age.
    /// </summary>
    private static StepExpr Equation32(double s, double t_days) =>
        Expr.Step(
            "β_cc",
            Expr.Exp(
                (Expr.Var("s", s) with { Label = "cement type coefficient" }) *
                (new Const(1.0) - Expr.Sqrt(new Const(MatureAge_days) / (Expr.Var("t", t_days, "d") with { Label = "concrete age" })))),
            "Strength development with age",
            UnitConversion.Dimensionless)
            with
        { EurocodeRef = "EC2 Eq. 3.2" };

    /// <summary>
    /// The characteristic strength developed at this age, held above a small
    /// floor.
    /// </summary>
    private StepExpr Developed(ConcreteGrade grade)
    {
        var raw = BetaCc.Expr * MaterialExprs.Fcm(grade).Expr - (Expr)8d;
        // The clamp appears in the chain only when β_cc·f_cm − 8 falls below 0.1 MPa. For example,
        // β_cc = 0.2 with f_cm = 38 gives −0.4 MPa, which is held at 0.1.
        var evaluated = raw.Evaluate() < StrengthFloor_MPa
            ? Expr.Clamp(raw, new Const(StrengthFloor_MPa), null)
            : raw;

        return Expr.Step(
            FckAtAgeSymbol,
            evaluated,
            "Concrete strength at the concrete age",
            UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 3.1.2(5)" };
    }
    
    private static Var FckLeaf(ConcreteGrade grade) =>
        Expr.Var("f_ck", grade.Fck_MPa, "MPa")
            with
        {
            Label = "characteristic concrete strength",
        };

    private static void RefuseAge(double t_days)
    {
        // t ≤ 0 is false for NaN, so the finiteness test is what rejects NaN as well as infinity.
        if (t_days <= 0 || !double.IsFinite(t_days))
            throw new ArgumentOutOfRangeException(
                nameof(t_days), t_days, "A concrete age is above zero days.");
    }

    private abstract record Development
    {
        /// <summary>
        /// The private constructor keeps the cases to FromTheAge and Stated, which is what lets the
        /// switch in Fck cover every case.
        /// </summary>
        private Development()
        {
        }

        /// <summary>
        /// The strength develops with the age, by Eq. 3.2.
        /// </summary>
        public sealed record FromTheAge : Development;

        /// <summary>
        /// The strength stated at transfer, taken as given, with the grade it was
        /// read against and whether it was capped at that grade.
        /// </summary>
        public sealed record Stated(Expr Strength, ConcreteGrade Grade, bool AboveTheGrade) : Development;
    }
}
