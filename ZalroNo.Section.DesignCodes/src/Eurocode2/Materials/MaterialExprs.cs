using System;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Materials;

public static class MaterialExprs
{
    /// <summary>
    /// Backslashed strings are cast to SymbolDef as typeset symbols. Plain-text names elsewhere go
    /// through SymbolDef.Natural.
    /// </summary>
    public const string FcmSymbol = "f_{\\mathrm{cm}}";
    public const string FctmSymbol = "f_{\\mathrm{ctm}}";
    public const string FctkSymbol = "f_{\\mathrm{ctk,0.05}}";
    public const string EcmSymbol = "E_{\\mathrm{cm}}";
    public const string Ecu3Symbol = "\\varepsilon_{\\mathrm{cu3}}";

    public const string EcmFormula51Ref = "EC2 §5.1.4(2)";

    public const string PhiSymbol = "\\varphi(t,t_0)";
    public const string EpsCsSymbol = "\\varepsilon_{\\mathrm{cs}}";
    private const string EpsCdSymbol = "\\varepsilon_{\\mathrm{cd}}(t)"; // ε_cd(t)
    private const string EpsCaSymbol = "\\varepsilon_{\\mathrm{ca}}(t)"; // ε_ca(t)
    private const string EpsCaInfSymbol = "\\varepsilon_{\\mathrm{ca}}(\\infty)"; // ε_ca(∞)
    internal const string EpsCd0Symbol = "\\varepsilon_{\\mathrm{cd},0}"; // ε_cd,0
    public const string EffectiveModulusSymbol = "E_{\\mathrm{c,eff}}";
    public const string EffectiveModularRatioSymbol = "\\alpha_{\\mathrm{eff}}";

    /// <summary>Citation attached to grade values taken from the strength class table.</summary>
    public const string Table31Ref = "EC2 Table 3.1";

    /// <summary>Citation attached to grade values entered for one grade.</summary>
    private const string EnteredForThisGrade = "Entered for this grade";


    /// <summary>
    /// The design yield strength f_yd = f_yk / γ_s. The indexed overload names the characteristic
    /// and design symbols with the given index.
    /// </summary>
    public static CalcValue<Pressure> Fyd(Pressure f_yk, double gamma_s) => Fyd(f_yk, gamma_s, null);

    public static CalcValue<Pressure> Fyd(Pressure f_yk, double gamma_s, int? index) =>
        DesignYield(
            SymbolDef.Natural("f_yk").Indexed(index),
            SymbolDef.Natural("f_yd").Indexed(index),
            "characteristic yield strength",
            f_yk,
            gamma_s);

    /// <summary>
    /// The design yield strain ε_yd = f_yd / E_s (3.2.7), printed in per mille.
    /// </summary>
    public static CalcExpr Eyd(CalcValue<Pressure> f_yd, Pressure E_s)
    {
        // Example: f_yd = 434.8 MPa over E_s = 200 000 MPa gives 0.002174, printed as 2.17 ‰.
        const string symbol = "ε_yd";
        var division = f_yd.Expr /
                       (Expr.Var("E_s", E_s, PressureUnit.Megapascal) with { Label = "steel elastic modulus" });
        return new CalcExpr(
            Expr.Step(
                    symbol,
                    division,
                    "Design yield strain",
                    UnitConversion.Permille,
                    mandatoryDecimals: 2)
                with { EurocodeRef = ClauseCitation.Reference("3.2.7") },
            1);
    }

    /// <summary>
    /// The design link yield strength f_ywd = f_ywk / γ_s.
    /// </summary>
    public static CalcValue<Pressure> Fywd(Pressure f_ywk, double gamma_s)
    {
        return DesignYield(SymbolDef.Natural("f_ywk"), SymbolDef.Natural("f_ywd"),
            "characteristic link yield strength", f_ywk, gamma_s);
    }

    private static CalcValue<Pressure> DesignYield(SymbolDef characteristic, SymbolDef design,
        string label, Pressure f_k, double gamma_s)
    {
        // Builds named leaves from plain values, then reuses the Expr-based step. Fyd and Fywd
        // therefore print the same form and cite 3.2.7(2).
        return DesignYield(
                Expr.Var(characteristic, f_k, PressureUnit.Megapascal) with { Label = label },
                Expr.Var("γ_s", gamma_s, null) with { Label = "partial factor for reinforcement" },
                design)
            .AsCalcValue<Pressure>();
    }

    public static StepExpr DesignYield(Expr f_k, Expr gamma_s,
        [NaturalNotation] string symbol)
    {
        return DesignYield(f_k, gamma_s, SymbolDef.Natural(symbol));
    }

    private static StepExpr DesignYield(Expr f_k, Expr gamma_s, SymbolDef symbol)
    {
        return Expr.Step(symbol, f_k / gamma_s, "Design yield strength",
            UnitConversion.Megapascals) with { EurocodeRef = ClauseCitation.Reference("3.2.7(2)") };
    }

    /// <summary>f_scd = f_sck / γ_s — the design compressive strength of the reinforcement.</summary>
    public static CalcValue<Pressure> Fscd(CalcValue<Pressure> f_sck, double gamma_s)
    {
        // f_sck's own expression is reused, so its derivation prints in the chain.
        return Fscd(f_sck.Expr, Expr.Var("γ_s", gamma_s, null) with { Label = "partial factor for reinforcement" },
            "f_scd").AsCalcValue<Pressure>();
    }

    public static StepExpr Fscd(Expr f_sck, Expr gamma_s,
        [NaturalNotation] string symbol)
    {
        return Expr.Step(symbol, f_sck / gamma_s, "Design compressive strength",
            UnitConversion.Megapascals) with { EurocodeRef = ClauseCitation.Reference("3.2.7(2)") };
    }

    /// <summary>
    /// The strand design strength, the rounded quotient f_p0,1k / γ_s (3.3.6(6)).
    /// </summary>
    public static StepExpr StrandDesignStrength(Expr f_p01k, Expr gamma_s,
        [NaturalNotation] string symbol)
    {
        return Expr.Step(symbol, Expr.Round(f_p01k / gamma_s), "Strand design strength",
            UnitConversion.Megapascals) with
        {
            EurocodeRef = ClauseCitation.Reference("3.3.6(6)")
        };
    }

    /// <summary>
    /// The design strain limit at the end of the inclined top branch, in per mille: the branch's
    /// factor times the supplied ultimate strain on the k-line, or the tabulated strain limit.
    /// </summary>
    public static StepExpr StrainLimitPermille(InclinedTopBranch branch,
        Func<InclinedTopBranch.OnTheKLine, Expr> ultimateStrainPermilleOnTheKLine,
        [NaturalNotation] string symbol)
    {
        // The k-line branch takes a strain that is already in per mille, so PermilleIdentity
        // applies no scaling. Tabulated ends hold a plain strain, scaled by 1000 here; 0.0225
        // prints as 22.5 ‰. Only the tabulated branch carries its own citation.
        return branch.Match(
            onTheKLine:
                line => Expr.Step(symbol, line.StrainLimitFactor * ultimateStrainPermilleOnTheKLine(line),
                        "Design strain limit", UnitConversion.PermilleIdentity,
                        mandatoryDecimals: 1)
                    with { EurocodeRef = "EC2 3.2.7(2)" },
            toATabulatedEnd:
                end => Expr.Step(symbol, new Const(end.StrainLimit * 1000), "Design strain limit",
                        UnitConversion.PermilleIdentity, mandatoryDecimals: 1)
                    with { EurocodeRef = end.Reference });
    }

    public static CalcValue<Pressure> Fcm(Pressure fck)
    {
        // The constant carries its MPa unit. Example: f_ck = 30 MPa gives f_cm = 38 MPa.
        var expr = (Expr.Var("f_ck", fck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" })
                   + new Const(8, "MPa");
        return new CalcValue<Pressure>(new NamedExpr((SymbolDef)FcmSymbol, expr, "MPa"), PressureUnit.Megapascal);
    }

    /// <summary>
    /// Mean tensile strength from the characteristic strength, with f_cm = f_ck + 8 MPa (EC2 Table 3.1).
    /// </summary>
    public static CalcValue<Pressure> Fctm(Pressure fck)
    {
        return Fctm(fck, fck.Megapascals + 8);
    }

    private static CalcValue<Pressure> Fctm(Pressure fck, double fcm_MPa)
    {
        // The 50 MPa split follows Table 3.1. For f_ck = 30 MPa, 0.30·30^(2/3) = 2.90 MPa. For
        // f_ck = 60 MPa with f_cm = 68 MPa, 2.12·ln(7.8) = 4.35 MPa.
        Expr expr = fck.Megapascals <= 50
            ? new Const(0.30) * Expr.Pow(
                Expr.Var("f_ck", fck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" },
                2.0 / 3.0)
            : new Const(2.12) * Expr.Ln(new Const(1) +
                                        (Expr.Var("f_cm", fcm_MPa, "MPa") with { Label = "mean concrete strength" })
                                        / new Const(10));
        return new CalcValue<Pressure>(new NamedExpr((SymbolDef)FctmSymbol, expr, "MPa"), PressureUnit.Megapascal);
    }

    public static CalcValue<Pressure> Fctk(Pressure fck)
    {
        // Only the number of f_ctm is carried into the leaf, not its expression. Example: f_ck =
        // 30 MPa gives 0.7·2.90 = 2.03 MPa.
        return Fctk(Fctm(fck).Value.Megapascals);
    }

    /// <summary>The characteristic tensile strength f_ctk,0.05 = 0.7 · f_ctm.</summary>
    private static CalcValue<Pressure> Fctk(double fctm_MPa)
    {
        Expr expr = new Const(0.7) * FctmLeaf(fctm_MPa);
        return new CalcValue<Pressure>(new NamedExpr((SymbolDef)FctkSymbol, expr, "MPa"), PressureUnit.Megapascal);
    }

    /// <summary>
    /// The mean tensile strength as a leaf of a chain that consumes it by name.
    /// </summary>
    public static Var FctmLeaf(double fctm_MPa) =>
        Expr.Var("f_ctm", fctm_MPa, "MPa") with { Label = "mean tensile strength" };

    /// <summary>
    /// The mean tensile strength leaf of the section's, the slab's or the topping's concrete.
    /// </summary>
    public static Var FctmLeaf(double fctm_MPa, OwningConcrete concrete) =>
        concrete switch
        {
            OwningConcrete.TheSection => FctmLeaf(fctm_MPa),
            OwningConcrete.Slab => Expr.Var(
                "f_ctm,s",
                fctm_MPa,
                "MPa") with { Label = "slab's mean tensile strength" },
            OwningConcrete.Topping => Expr.Var(
                "f_ctm,t",
                fctm_MPa,
                "MPa") with { Label = "topping's mean tensile strength" }
        };

    /// <summary>
    /// The mean elastic modulus leaf of the section's, the slab's or the topping's concrete.
    /// </summary>
    public static Var EcmLeaf(double ecm_MPa, OwningConcrete concrete) =>
        concrete switch
        {
            OwningConcrete.TheSection => Expr.Var(
                "E_cm",
                ecm_MPa,
                "MPa") with { Label = "concrete elastic modulus" },
            OwningConcrete.Slab => Expr.Var(
                "E_cm,s",
                ecm_MPa,
                "MPa") with { Label = "slab's elastic modulus" },
            OwningConcrete.Topping => Expr.Var(
                "E_cm,t",
                ecm_MPa,
                "MPa") with { Label = "topping's elastic modulus" }
        };

    /// <summary>
    /// The design concrete strength as a leaf of a chain that consumes it by name.
    /// </summary>
    public static Var FcdLeaf(Pressure f_cd) =>
        Expr.Var("f_cd", f_cd, PressureUnit.Megapascal) with { Label = "design concrete strength" };

    /// <summary>
    /// The design yield strength as a leaf of a chain that consumes it by name.
    /// </summary>
    public static Var FydLeaf(Pressure f_yd) =>
        Expr.Var("f_yd", f_yd, PressureUnit.Megapascal) with { Label = "design yield strength" };

    /// <summary>
    /// The design link yield strength as a leaf of a chain that consumes it by name.
    /// </summary>
    public static Var FywdLeaf(double f_ywd_MPa) =>
        Expr.Var("f_ywd", f_ywd_MPa, "MPa") with { Label = "design link yield strength" };

    public static CalcValue<Pressure> Ecm(Pressure fck)
    {
        // Example: f_ck = 30 MPa gives f_cm = 38 and 22·3.8^0.3 = 32.8 GPa.
        return EcmFromFcm(fck.Megapascals + 8);
    }

    /// <summary>
    /// E_cm = 22 · (f_cm / 10)^0.3 in GPa (EC2 Table 3.1).
    /// </summary>
    private static CalcValue<Pressure> EcmFromFcm(double fcm_MPa)
    {
        var expr = new Const(22) *
                   Expr.Pow(
                       (Expr.Var("f_cm", fcm_MPa, "MPa") with { Label = "mean concrete strength" }) /
                       new Const(10),
                       0.3);
        // The formula yields GPa directly, so the value is tagged Gigapascal rather than
        // converted.
        return new CalcValue<Pressure>(new NamedExpr((SymbolDef)EcmSymbol, expr, "GPa", 1), PressureUnit.Gigapascal);
    }

    /// <summary>
    /// Formula (5.1): E_cm = k_E · f_cm^(1/3), printed in GPa.
    /// </summary>
    /// <param name="fcm">Mean concrete cylinder strength — must be positive.</param>
    /// <param name="kE">Aggregate type factor — must be positive.</param>
    public static CalcValue<Pressure> EcmFormula51(Pressure fcm, double kE)
    {
        // The negated comparison also rejects NaN, which a plain "<= 0" test would let through.
        if (!(fcm.Megapascals > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(fcm), fcm, "f_cm must be positive.");
        }

        if (!(kE > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(kE), kE, "k_E must be positive.");
        }

        var expr = (Expr.Var("k_E", kE, null) with
                   {
                       Label = "aggregate modulus factor",
                       Annotation = "Quartzite aggregates"
                   }) *
                   Expr.Pow(
                       Expr.Var("f_cm", fcm, PressureUnit.Megapascal) with { Label = "mean concrete strength" },
                       1.0 / 3.0);
        // k_E·f_cm^(1/3) evaluates in MPa and is printed in GPa. Example: k_E = 9500 with f_cm =
        // 38 MPa gives 9500·3.36 ≈ 31 900 MPa, printed as 31.9 GPa.
        return (Expr.Step(
                    (SymbolDef)EcmSymbol,
                    expr,
                    "Secant modulus (5.1)",
                    UnitConversion.Megapascals_to_GPa,
                    mandatoryDecimals: 1)
                with { EurocodeRef = ClauseCitation.Reference("5.1.4(2)") })
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// ε_cu3 = 3.5‰ for f_ck ≤ 50 MPa, else 2.6‰ + 35‰·[(90 − f_ck)/100]^4, in per mille.
    /// </summary>
    public static CalcExpr Ecu3(Pressure fck)
    {
        // Example: f_ck = 60 MPa gives 2.6 + 35·0.3^4 = 2.6 + 0.28 = 2.88 ‰.
        Expr expr = fck.Megapascals <= 50.0
            ? new Const(3.5)
            : new Const(2.6) + new Const(35.0) * Expr.Pow((new Const(90) - (Expr.Var("f_ck", fck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" })) / new Const(100), 4);
        return new CalcExpr(new NamedExpr((SymbolDef)Ecu3Symbol, expr, "‰", 1), 1);
    }

    /// <summary>
    /// The cylinder-to-member strength factor η_cc = min(1, (f_ck,ref / f_ck)^(1/3)).
    /// </summary>
    public static CalcExpr EtaCc(Pressure f_ck, Pressure f_ck_ref)
    {
        // Both strengths must be positive before they are divided and cube-rooted.
        if (f_ck.Megapascals <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(f_ck), f_ck, "f_ck must be positive.");
        }

        if (f_ck_ref.Megapascals <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(f_ck_ref), f_ck_ref, "f_ck,ref must be positive.");
        }

        var f_ck_ref_leaf = Expr.Var("f_ck,ref", f_ck_ref, PressureUnit.Megapascal) with { Label = "reference concrete strength" };
        var expr = Expr.Pow(f_ck_ref_leaf /
                            (Expr.Var("f_ck", f_ck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" }),
                1.0 / 3.0);
        // When f_ck is below f_ck,ref the ratio exceeds 1, so the clamp caps η_cc at 1. Example:
        // f_ck,ref = 40 MPa and f_ck = 80 MPa give 0.5^(1/3) = 0.794.
        var clamped = Expr.Clamp(expr, upper: new Const(1));
        return new CalcExpr(Expr.Step("η_cc", clamped, "Cylinder-to-member strength factor (5.4)",
            UnitConversion.Dimensionless, mandatoryDecimals: 4) with
        {
            EurocodeRef = ClauseCitation.Reference("5.1.6(1)")
        }, 1);
    }

    /// <summary>
    /// The design compressive strength under the calling version's reduction rule, with the
    /// national annex supplying the factors.
    /// </summary>
    public static DesignCompressiveStrength Fcd(IEurocode2Version version, Pressure f_ck,
        IEurocode2NationalAnnex na, double gamma_c)
    {
        return Fcd(version.FcdReduction, f_ck, na, gamma_c);
    }

    /// <summary>
    /// The design compressive strength at a given age: the version's reduction rule with f_ck
    /// read as f_ck(t).
    /// </summary>
    public static DesignCompressiveStrength FcdAtAge(IEurocode2Version version, Pressure f_ck_t,
        IEurocode2NationalAnnex na, double gamma_c)
    {
        // The same rule is reused with its f_ck symbol swapped for f_ck(t), so the printed chain
        // names the age-dependent strength.
        return Fcd(version.FcdReduction.WithFckReplacedByFckT(), f_ck_t, na, gamma_c);
    }

    /// <summary>
    /// The reduction term of the design compressive strength: the national annex's α_cc, or
    /// η_cc · k_tc.
    /// </summary>
    private static DesignCompressiveStrength Fcd(FcdReductionRule rule, Pressure f_ck,
        IEurocode2NationalAnnex na, double gamma_c)
    {
        (Expr Numerator, string Reference) reading = rule switch
        {
            FcdReductionRule.AnnexAlphaCc => ZalroNo.Section.DomainObjects.Materials.Ec2_2004StressBlock.FcdReduction(na.AlphaCC),
            FcdReductionRule.EtaCcKtc ktc => (EtaCc(f_ck, ktc.FckRef).Expr *
                      (Expr.Var("k_tc", ktc.Ktc, null) with { Label = "sustained load factor" }),
                      ClauseCitation.Reference("5.1.6(1)"))
        };
        return DesignCompressiveStrength.Of(reading.Numerator, reading.Reference, f_ck, gamma_c);
    }

    /// <summary>
    /// The design tensile strength f_ctd = α_ct·f_ctk,0.05/γ_c (3.1.6(2)P).
    /// </summary>
    public static CalcValue<Pressure> Fctd(Pressure f_ctk_0_05, double gamma_c, double alpha_ct)
    {
        return Fctd(Expr.Var("f_ctk,0.05", f_ctk_0_05, PressureUnit.Megapascal) with
                {
                    Label = "characteristic tensile strength"
                }, gamma_c, alpha_ct,
            "Design tensile strength",
            ClauseCitation.Reference("3.1.6(2)P")).AsCalcValue<Pressure>();
    }

    /// <summary>
    /// The step f_ctd = α_ct·f_ctk,0.05/γ_c under the caller's title and clause.
    /// </summary>
    public static StepExpr Fctd(Expr f_ctk_0_05, double gamma_c, double alpha_ct, string description, string clause)
    {
        const string symbol = "f_ctd";
        var product = (Expr.Var("α_ct", alpha_ct, null) with { Label = "long-term tension factor" }) * f_ctk_0_05;
        // Dividing the product by γ_c prints α_ct·f_ctk,0.05/γ_c. Example: 1.0·2.03/1.5 = 1.35
        // MPa.
        var expr = product / (Expr.Var("γ_c", gamma_c, null) with { Label = "partial factor for concrete" });
        return Expr.Step(symbol, expr, description, UnitConversion.Megapascals) with { EurocodeRef = clause };
    }

    /// <summary>
    /// Creep coefficient φ(t,t₀) = φ₀·β_c(t,t₀) per Annex B: the humidity, strength and
    /// loading-age factors (B.3–B.5) with the cement-adjusted loading age (B.9), and the
    /// development factor (B.7) with β_H (B.8).
    /// </summary>
    public static CalcExpr CreepCoefficient(double h0_mm, Pressure f_cm,
        double RH, double t_days, double t0_days, CementClass cementClass, ExprNote t_note)
    {
        double fcm_MPa = f_cm.Megapascals;
        var h0 = Expr.Var("h_0", h0_mm, "mm") with { Label = "notional size" };
        var fcm = Expr.Var("f_cm", fcm_MPa, "MPa") with { Label = "mean concrete strength" };
        // RH arrives as a fraction and is printed in percent. For example, 0.5 becomes 50 %. Every
        // humidity formula downstream therefore divides by 100 or scales by 0.012.
        var rh = Expr.Var("RH", RH * 100, "%") with { Label = "relative humidity" };
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);
        var t0 = Expr.Var("t_0", t0_days, "days") with { Label = "age at loading" };
        var t0Adjusted = AdjustedLoadingAge(SymbolDef.Natural("t_0,adj"), t0, cementClass);
        var phi0 = NotionalCreepCoefficient(SymbolDef.Natural("φ_0"),
            CreepHumidityFactor(SymbolDef.Natural("φ_RH"), h0, fcm, rh, fcm_MPa),
            CreepStrengthFactor(fcm), LoadingAgeFactor((SymbolDef)"\\beta(t_0)", t0Adjusted));
        var betaH = CreepHumiditySizeFactor(SymbolDef.Natural("β_H"), h0, fcm, rh, fcm_MPa);
        // The load duration uses the raw t₀ leaf, not the cement-adjusted age. The adjusted age
        // feeds only β(t₀) through φ₀.
        var betaC = CreepDevelopmentFactor((SymbolDef)"\\beta_{\\mathrm{c}}(t,t_0)", t - t0, betaH);
        return new CalcExpr(
                new NamedExpr((SymbolDef)PhiSymbol, phi0 * betaC, null, 2),
                1);
    }

    /// <summary>
    /// Cement-adjusted loading age (B.9): t₀ · [9/(2+t₀^1.2) + 1]^α with α per cement class,
    /// not less than 0.5 days.
    /// </summary>
    /// <returns>Printed t_adj symbol.</returns>
    internal static StepExpr AdjustedLoadingAge(SymbolDef symbol, Expr t0Raw, CementClass cementClass)
    {
        // α is taken from EC2CreepCalculator per cement class rather than from a local table. When
        // α is 0 the bracket's power is 1 and t₀ passes through unchanged.
        double alpha = EC2CreepCalculator.alpha_cement(cementClass);
        // The clamp keeps the adjusted age at 0.5 days or more, as B.9 requires.
        Expr t0 = Expr.Clamp(
            t0Raw *
            Expr.Pow(9.0 / (2.0 + Expr.Pow(t0Raw, 1.2)) + 1.0, alpha),
            lower: new Const(0.5));
        return Expr.Step(symbol, t0, "Cement-adjusted loading age (B.9)",
            UnitConversion.Days, mandatoryDecimals: 1) with
        {
            EurocodeRef = "EC2 Eq. B.9"
        };
    }

    /// <summary>φ_RH humidity factor: (B.3a) up to f_cm = 35 MPa, (B.3b) above.</summary>
    /// <returns>Printed φ_RH symbol.</returns>
    internal static StepExpr CreepHumidityFactor(SymbolDef symbol, Expr h0, Expr fcm, Expr rh,
        double fcm_MPa)
    {
        var divisor = 0.10 * Expr.Pow(h0, 1.0 / 3.0);
        // The branch is chosen on the plain fcm_MPa number, while the formula uses the fcm leaf.
        // Callers must pass the same value for both, or the printed equation will not match the
        // chosen case.
        if (fcm_MPa <= 35.0)
        {
            return Expr.Step(symbol, 1 + (1 - rh / 100) / divisor,
                    "Humidity factor (B.3a)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
                with
                {
                    EurocodeRef = "EC2 Eq. B.3a"
                };
        }

        // Example with h₀ = 200 mm, RH = 50 % and f_cm = 38 MPa. The divisor is 0.1·200^(1/3) =
        // 0.585, so 0.5/0.585 = 0.855. Then α₁ = (35/38)^0.7 = 0.944 and α₂ = (35/38)^0.2 = 0.984,
        // giving φ_RH = (1 + 0.855·0.944)·0.984 = 1.78.
        Expr factor = (1 + (1 - rh / 100) / divisor * Expr.Pow(35.0 / fcm, 0.7)) *
                      Expr.Pow(35.0 / fcm, 0.2);
        return Expr.Step(symbol, factor,
                "Humidity factor (B.3b)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.3b"
            };
    }

    /// <summary>β(f_cm) strength factor (B.4): 16.8/sqrt(f_cm).</summary>
    /// <returns>Printed β_fcm symbol.</returns>
    internal static StepExpr CreepStrengthFactor(Expr fcm)
    {
        return Expr.Step((SymbolDef)"\\beta(f_{\\mathrm{cm}})", 16.8 / Expr.Sqrt(fcm),
                "Strength factor (B.4)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.4"
            };
    }

    /// <summary>Loading-age factor β(t₀) (B.5): 1/(0.1 + t₀^0.20).</summary>
    /// <returns>Printed β_t0 symbol.</returns>
    internal static StepExpr LoadingAgeFactor(SymbolDef symbol, Expr t0Adjusted)
    {
        return Expr.Step(
                symbol,
                1.0 / (new Const(0.10) + Expr.Pow(t0Adjusted, 0.20)),
                "Loading age factor (B.5)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.5"
            };
    }

    /// <summary>Notional creep coefficient φ₀ = φ_RH·β(f_cm)·β(t₀) (B.2).</summary>
    /// <returns>Printed φ₀ symbol.</returns>
    internal static StepExpr NotionalCreepCoefficient(SymbolDef symbol, Expr phiRH, Expr betaFcm,
        Expr betaT0)
    {
        return Expr.Step(symbol, phiRH * betaFcm * betaT0, "Notional creep coefficient (B.2)",
                UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.2"
            };
    }

    /// <summary>Humidity-and-size factor β_H: (B.8a) up to f_cm = 35 MPa, (B.8b) above.</summary>
    /// <returns>Printed β_H symbol.</returns>
    internal static StepExpr CreepHumiditySizeFactor(SymbolDef symbol, Expr h0, Expr fcm, Expr rh,
        double fcm_MPa)
    {
        // RH here is in percent, so 0.012·RH stays below 1 for realistic humidities. At RH = 50 %
        // the term 0.6^18 ≈ 1e-4 is negligible. For h₀ = 200 mm this gives 300 + 250 = 550, under
        // the 1500 cap.
        Expr growth = 1.5 * (1 + Expr.Pow(0.012 * rh, 18)) * h0;
        // This uses the same 35 MPa split as φ_RH. Above it, both the 250 term and the 1500 cap
        // are scaled by (35/f_cm)^0.5.
        return fcm_MPa <= 35.0
            ? Expr.Step(symbol, Expr.Clamp(growth + new Const(250), upper: new Const(1500)),
                    "Humidity and size factor (B.8a)", UnitConversion.Dimensionless,
                    mandatoryDecimals: 1)
                with
                {
                    EurocodeRef = "EC2 Eq. B.8a"
                }
            : Expr.Step(symbol, Expr.Clamp(growth + new Const(250) * Expr.Pow(35.0 / fcm, 0.5),
                        upper: new Const(1500) * Expr.Pow(35.0 / fcm, 0.5)),
                    "Humidity and size factor (B.8b)", UnitConversion.Dimensionless,
                    mandatoryDecimals: 1)
                with
                {
                    EurocodeRef = "EC2 Eq. B.8b"
                };
    }

    /// <summary>Development factor (B.7): ((t−t₀)/(β_H+(t−t₀)))^0.3.</summary>
    /// <returns>Printed β_c symbol.</returns>
    internal static StepExpr CreepDevelopmentFactor(SymbolDef symbol, Expr loadDuration, Expr betaH)
    {
        return Expr.Step(
                symbol,
                Expr.Pow(loadDuration / (betaH + loadDuration), 0.30),
                "Creep development factor (B.7)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.7"
            };
    }

    /// <summary>
    /// Autogenous shrinkage strain ε_ca(t) = β_as(t)·ε_ca(∞) (3.11), negative as a shortening,
    /// in per mille.
    /// </summary>
    public static CalcExpr AutogenousShrinkage(Pressure f_ck, double t_days, ExprNote t_note)
    {
        var eps_ca_inf = FinalAutogenousShrinkage(f_ck);
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);
        // The negation makes shortening negative. Example: f_ck = 30 MPa and t = 28 days give β_as
        // = 1 − e^(−1.058) = 0.653. With ε_ca(∞) = 50e-6 this gives ε_ca = −32.6e-6, printed as
        // −0.033 ‰.
        Expr eps_ca = -AutogenousTimeFactor((SymbolDef)"\\beta_{\\mathrm{as}}(t)", t) * eps_ca_inf;
        return new CalcExpr(
                Expr.Step((SymbolDef)EpsCaSymbol, eps_ca, "Autogenous shrinkage (3.11)",
                    UnitConversion.Permille, 1, 3) with
                {
                    EurocodeRef = "EC2 Eq. 3.11"
                },
                1);
    }

    /// <summary>Development factor (3.13): 1 − e^(−0.2·sqrt(t)).</summary>
    /// <returns>Printed β_as symbol.</returns>
    internal static StepExpr AutogenousTimeFactor(SymbolDef symbol, Expr t)
    {
        return Expr.Step(symbol, 1 - Expr.Exp(-0.2 * Expr.Sqrt(t)),
                "Development factor (3.13)", UnitConversion.Dimensionless, 1, 5)
            with
            {
                EurocodeRef = "EC2 Eq. 3.13"
            };
    }

    /// <summary>Final autogenous shrinkage (3.12): ε_ca(∞) = 2.5·(f_ck − 10)·10⁻⁶.</summary>
    /// <returns>Printed ε_ca(∞) symbol.</returns>
    internal static StepExpr FinalAutogenousShrinkage(Pressure f_ck)
    {
        var f_ck_leaf = Expr.Var("f_ck", f_ck.Megapascals, "MPa") with { Label = "characteristic concrete strength" };
        // Example: f_ck = 30 MPa gives 2.5·20·1e-6 = 50e-6. The value stays a plain strain with no
        // unit conversion; only the ε_ca(t) step converts to per mille.
        var eps_ca_inf = (2.5 * (f_ck_leaf - 10)) * new Const(1e-6);
        return new StepExpr((SymbolDef)EpsCaInfSymbol, eps_ca_inf, "Final autogenous shrinkage (3.12)", null) with
        {
            EurocodeRef = "EC2 Eq. 3.12",
            Display = RatioDisplay.None
        };
    }

    /// <summary>
    /// Drying shrinkage strain ε_cd(t) = β_ds(t,t_s)·k_h·ε_cd,0 (3.9), negative as a shortening,
    /// in per mille.
    /// </summary>
    public static CalcExpr DryingShrinkage(double h0_mm, Pressure f_cm,
        double RH, double t_days, double ts_days, CementClass cementClass, ExprNote t_note)
    {
        (Expr h0, StepExpr kh, StepExpr eps_cd0) =
            DryingShrinkageBasis(h0_mm, f_cm, RH, cementClass);
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);
        var ts = Expr.Var("t_s", ts_days, "days") with { Label = "age at start of drying" };
        // The negation makes shortening negative. Example: β_ds = 0.19, k_h = 0.85 and ε_cd,0 =
        // 482e-6 give ε_cd ≈ −77e-6, printed as −0.077 ‰.
        Expr eps_cd = -DryingTimeFactor((SymbolDef)"\\beta_{\\mathrm{ds}}(t,t_{\\mathrm{s}})", t, ts, h0) * kh * eps_cd0;
        return new CalcExpr(
                Expr.Step((SymbolDef)EpsCdSymbol, eps_cd, "Drying shrinkage (3.9)",
                    UnitConversion.Permille, 1, 3) with
                {
                    EurocodeRef = "EC2 Eq. 3.9"
                },
                1);
    }

    /// <summary>Drying time factor (3.10).</summary>
    /// <returns>Printed β_ds symbol.</returns>
    internal static StepExpr DryingTimeFactor(SymbolDef symbol, Expr t, Expr ts, Expr h0)
    {
        // Ages before drying starts give τ = 0 rather than a negative time, so β_ds is 0 instead
        // of changing sign.
        var tau = Expr.Max(t - ts, new Const(0));
        // h₀·h₀·h₀ under the square root is h₀^1.5. Example: h₀ = 200 mm gives 0.04·2828 = 113.1,
        // and t − t_s = 26 days gives 26/139.1 = 0.19.
        return Expr.Step(
                symbol,
                tau / (tau + 0.04 * Expr.Sqrt(h0 * h0 * h0)),
                "Time factor (3.10)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. 3.10"
            };
    }

    /// <summary>The notional size leaf, k_h and the nominal drying shrinkage ε_cd,0 of the drying
    /// shrinkage.</summary>
    /// <returns>Basis values consumed by the drying shrinkage.</returns>
    internal static (Var h0, StepExpr kh, StepExpr eps_cd0) DryingShrinkageBasis(double h0_mm, Pressure f_cm,
        double RH, CementClass cementClass)
    {
        var h0 = Expr.Var("h_0", h0_mm, "mm") with { Label = "notional size" };
        var fcm = Expr.Var("f_cm", f_cm.Megapascals, "MPa") with { Label = "mean concrete strength" };
        // RH is scaled from a fraction to percent here, matching the creep path. B.12 then divides
        // it back by 100.
        var rh = Expr.Var("RH", RH * 100, "%") with { Label = "relative humidity" };
        return (h0, SizeCoefficient(h0, h0_mm),
            NominalDryingShrinkage((SymbolDef)EpsCd0Symbol, SymbolDef.Natural("β_RH"), fcm, rh, cementClass));
    }

    /// <summary>ε_cd,0 (B.11) with the cement-class coefficients α_ds1/α_ds2 and the humidity
    /// factor β_RH (B.12).</summary>
    /// <returns>Printed ε_cd,0 symbol.</returns>
    internal static StepExpr NominalDryingShrinkage(SymbolDef symbol, SymbolDef betaRhSymbol,
        Expr fcm, Expr rh, CementClass cementClass)
    {
        (double alpha1, double alpha2) = cementClass switch
        {
            CementClass.Slow => (3.0, 0.13),
            CementClass.Normal => (4.0, 0.12),
            CementClass.Rapid => (6.0, 0.11)
        };
        // The cement class selects (α_ds1, α_ds2) in the switch above. It has no default arm, so
        // an unlisted CementClass throws a SwitchExpressionException.
        var alpha1Leaf = Expr.Var("α_ds1", alpha1, null) with { Label = "cement type coefficient" };
        var alpha2Leaf = Expr.Var("α_ds2", alpha2, null) with { Label = "cement type coefficient" };
        var betaRH = Expr.Step(
                betaRhSymbol,
                1.55 * (1 - Expr.Pow(rh / 100, 3)),
                "Humidity factor (B.12)", UnitConversion.Dimensionless, mandatoryDecimals: 2)
            with
            {
                EurocodeRef = "EC2 Eq. B.12"
            };
        // The 0.85 and 1e-6 sit outside the cement-class term, as in B.11. Example for Normal
        // cement with f_cm = 38 MPa and RH = 50 %: β_RH = 1.55·0.875 = 1.356, and 660·e^(−0.456) =
        // 418. That gives 0.85·418·1e-6·1.356 ≈ 482e-6.
        Expr eps_cd0 = 0.85 * ((220 + 110 * alpha1Leaf) * Expr.Exp(-alpha2Leaf * fcm / 10.0)) *
                       1e-6 * betaRH;
        return new StepExpr(symbol, eps_cd0,
                "Nominal drying shrinkage (B.11)", null) with
        {
            EurocodeRef = "EC2 Eq. B.11",
            Display = RatioDisplay.None
        };
    }

    /// <summary>k_h (Table 3.3), 2 decimals: 1.0 up to 100 mm, linear between the tabulated
    /// notional sizes, 0.70 above 500 mm.</summary>
    /// <returns>Printed k_h symbol.</returns>
    internal static StepExpr SizeCoefficient(Expr h0, double h0_mm)
    {
        // The band is chosen on the plain h0_mm number, while the interpolation uses the h0 leaf,
        // so both must carry the same value. Tabulated points are 1.0, 0.85, 0.75 and 0.70 at 100,
        // 200, 300 and 500 mm. The last band spans 200 mm, hence the divisor. Example: 250 mm
        // gives 0.85 − 0.10·0.5 = 0.80.
        Expr kh = h0_mm switch
        {
            <= 100.0 => new Const(1.0),
            <= 200.0 => new Const(1.0) - 0.15 * (h0 - 100) / 100,
            <= 300.0 => new Const(0.85) - 0.10 * (h0 - 200) / 100,
            <= 500.0 => new Const(0.75) - 0.05 * (h0 - 300) / 200,
            _ => new Const(0.7)
        };
        return Expr.Step("k_h", kh, "Size coefficient (Table 3.3)", UnitConversion.Dimensionless,
            mandatoryDecimals: 2) with
        {
            EurocodeRef = "EC2 Table 3.3"
        };
    }

    /// <summary>
    /// Total shrinkage strain ε_cs = ε_cd + ε_ca, in per mille.
    /// </summary>
    public static CalcExpr ShrinkageStrain(double h0_mm, Pressure f_ck, Pressure f_cm,
        double RH, double t_days, double ts_days, CementClass cementClass, ExprNote t_note)
    {
        CalcExpr eps_cd = DryingShrinkage(h0_mm, f_cm, RH, t_days, ts_days, cementClass, t_note);
        CalcExpr eps_ca = AutogenousShrinkage(f_ck, t_days, t_note);
        // Both parts are already negative, so the sum stays a shortening. f_ck and f_cm are taken
        // separately and are not checked against each other.
        return new CalcExpr(
            new NamedExpr((SymbolDef)EpsCsSymbol, eps_cd.Expr + eps_ca.Expr, "‰", 1, 3), 1);
    }

    internal static CalcValue<Pressure> EffectiveModulus(
        Func<Expr, Expr> numerator, CalcValue<Pressure> ecm, CalcExpr phi,
        string description, string clause)
    {
        return EffectiveModulusStep(numerator, ecm.Expr, phi, description, clause,
                UnitConversion.Gigapascals)
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// The effective modulus E_c,eff = numerator(E_cm) / (1 + φ) as a step under the caller's
    /// title and clause.
    /// </summary>
    /// <returns>The effective modulus step.</returns>
    internal static StepExpr EffectiveModulusStep(
        Func<Expr, Expr> numerator, Expr ecm, CalcExpr phi,
        string description, string clause, UnitConversion unit)
    {
        // The check reads φ's evaluated number before the step is built. NaN, infinities and
        // negative values are rejected; φ = 0 leaves the numerator unchanged.
        if (!double.IsFinite(phi.Value) || phi.Value < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(phi), phi.Value,
                "A creep coefficient is finite and not negative.");
        }

        // Example: E_cm = 32.8 GPa with φ = 2.0 and an identity numerator gives E_c,eff = 32.8/3 =
        // 10.9 GPa.
        return Expr.Step((SymbolDef)EffectiveModulusSymbol, numerator(ecm) / (1 + phi.Expr), description, unit,
                   mandatoryDecimals: 2)
               with
               {
                   EurocodeRef = clause
               };
    }

    /// <summary>
    /// Effective modular ratio α_eff = E_s / E_c,eff.
    /// </summary>
    /// <param name="steel">Reinforcement grade.</param>
    /// <param name="E_c_eff">Effective concrete modulus.</param>
    /// <returns>The effective modular ratio.</returns>
    public static CalcExpr EffectiveModularRatio(ReinforcementGrade steel, CalcValue<Pressure> E_c_eff)
    {
        var symbol = (SymbolDef)EffectiveModularRatioSymbol;
        // The E_s leaf is in GPa. Example: 200 GPa over 10.9 GPa gives α_eff ≈ 18.3.
        var expr = (Expr.Var("E_s", steel.Es_GPa.Value, "GPa") with { Label = "steel elastic modulus" }) / E_c_eff.Expr;
        return new CalcExpr(new NamedExpr(symbol, expr, null, 1), 1);
    }

    /// <summary>
    /// A given value as a formula leaf, with an optional unit, decimals and citation.
    /// </summary>
    public static CalcExpr Given(SymbolDef symbol, double value, string? unit = null,
        int? mandatoryDecimals = null, string? ec2Ref = null)
    {
        return new CalcExpr(GivenLeaf(symbol, value, unit, mandatoryDecimals, ec2Ref), 1);
    }

    /// <summary>
    /// The pressure-valued twin of <see cref="Given(SymbolDef, double, string?, int?, string?)"/>,
    /// in MPa or GPa.
    /// </summary>
    public static CalcValue<Pressure> Given(SymbolDef symbol, double value, PressureUnit unit,
        int? mandatoryDecimals = null, string? ec2Ref = null)
    {
        return GivenLeaf(symbol, value, PressureUnitLabel(unit), mandatoryDecimals, ec2Ref)
            .AsCalcValue<Pressure>(unit);
    }

    private static NamedExpr GivenLeaf(SymbolDef symbol, double value, string? unit,
        int? mandatoryDecimals, string? ec2Ref)
    {
        return new NamedExpr(symbol, new Const(value), unit, mandatoryDecimals)
        {
            Annotation = ec2Ref
        };
    }

    /// <summary>The grade's stated f_cm at 1 decimal, else f_ck + 8 MPa.</summary>
    public static CalcValue<Pressure> Fcm(ConcreteGrade grade)
    {
        if (Stated(grade.Fcm_MPa, (SymbolDef)FcmSymbol, PressureUnit.Megapascal, 1) is { } statedFcm)
        {
            return statedFcm;
        }

        return Fcm(grade.Fck_MPa.Megapascals());
    }

    /// <summary>
    /// The grade's stated f_ctm at 2 decimals, else f_ctk,0.05 / 0.7 from a stated f_ctk,0.05,
    /// else derived from f_ck and the grade's f_cm.
    /// </summary>
    public static CalcValue<Pressure> Fctm(ConcreteGrade grade)
    {
        if (Stated(grade.Fctm_MPa, (SymbolDef)FctmSymbol, PressureUnit.Megapascal, 2) is { } statedFctm)
        {
            return statedFctm;
        }

        if (AnchoredFctm(grade) is { } anchoredFctm)
        {
            return anchoredFctm;
        }

        // The grade's own f_cm is passed, which may be a stated value rather than f_ck + 8. The
        // logarithmic branch above 50 MPa then follows the grade.
        return Fctm(grade.Fck_MPa.Megapascals(), grade.Fcm_MPa.Value);
    }

    /// <summary>f_ctm = f_ctk,0.05/0.7 when the grade states its f_ctk,0.05.</summary>
    /// <returns>The f_ctm = f_ctk,0.05/0.7 value or null.</returns>
    private static CalcValue<Pressure>? AnchoredFctm(ConcreteGrade grade)
    {
        // Only a stated f_ctk,0.05 override anchors f_ctm. Without one, f_ctm is derived from f_ck
        // even if the grade carries an f_ctk,0.05 value.
        if (grade.Fctk005Override.Stated is null
            || StatedLeaf(grade.Fctk005_MPa, (SymbolDef)FctkSymbol, PressureUnitLabel(PressureUnit.Megapascal), 2)
            is not { } statedFctk)
        {
            return null;
        }

        // Inverts f_ctk,0.05 = 0.7·f_ctm. Example: 2.0 MPa gives 2.86 MPa.
        return new CalcValue<Pressure>(new NamedExpr(
            (SymbolDef)FctmSymbol, statedFctk / new Const(0.7),
            "MPa"), PressureUnit.Megapascal);
    }

    /// <summary>The grade's stated f_ctk,0.05, else 0.7 · the grade's f_ctm.</summary>
    public static CalcValue<Pressure> Fctk(ConcreteGrade grade)
    {
        if (Stated(grade.Fctk005_MPa, (SymbolDef)FctkSymbol, PressureUnit.Megapascal, 2) is { } statedFctk)
        {
            return statedFctk;
        }

        // The grade's f_ctm enters as a plain number leaf, so its own derivation is not repeated
        // in this chain.
        return Fctk(grade.Fctm_MPa.Value);
    }

    /// <summary>The grade's stated E_cm in GPa at 1 decimal, else derived from the grade's f_cm.</summary>
    public static CalcValue<Pressure> Ecm(ConcreteGrade grade)
    {
        if (Stated(grade.Ecm_GPa, (SymbolDef)EcmSymbol, PressureUnit.Gigapascal, 1) is { } statedEcm)
        {
            return statedEcm;
        }

        return EcmFromFcm(grade.Fcm_MPa.Value);
    }

    /// <summary>The grade's stated ε_cu3, else derived from f_ck.</summary>
    public static CalcExpr Ecu3(ConcreteGrade grade)
    {
        if (StatedLeaf(grade.EpsilonCu3_Permille, (SymbolDef)Ecu3Symbol, "‰", 1) is not { } statedEcu3)
        {
            return Ecu3(grade.Fck_MPa.Megapascals());
        }

        return new CalcExpr(statedEcu3, 1);
    }

    /// <summary>A stated grade value as a pressure, or null when the value is not stated.</summary>
    private static CalcValue<Pressure>? Stated(MaterialValue<double> quantity, SymbolDef symbol,
        PressureUnit unit, int mandatoryDecimals)
    {
        return StatedLeaf(quantity, symbol, PressureUnitLabel(unit), mandatoryDecimals)?
            .AsCalcValue<Pressure>(unit);
    }

    /// <summary>
    /// The source decides the citation: stated values cite Table 3.1, entered ones a fixed text,
    /// and NotStated yields null. The switch has no default arm, so an unlisted source throws a
    /// SwitchExpressionException.
    /// </summary>
    private static NamedExpr? StatedLeaf(MaterialValue<double> quantity, SymbolDef symbol,
        string unit, int mandatoryDecimals) =>
        quantity.Source switch
        {
            MaterialValueSource.Tabulated =>
                GivenLeaf(symbol, quantity.Value, unit, mandatoryDecimals,
                    Table31Ref),
            MaterialValueSource.Published =>
                GivenLeaf(symbol, quantity.Value, unit, mandatoryDecimals,
                    Table31Ref),
            MaterialValueSource.PublishedMinimum =>
                GivenLeaf(symbol, quantity.Value, unit, mandatoryDecimals,
                    quantity.CitedIn(Table31Ref)),
            MaterialValueSource.CodeMinimum =>
                GivenLeaf(symbol, quantity.Value, unit, mandatoryDecimals,
                    quantity.CitedIn(Table31Ref)),
            MaterialValueSource.UserSupplied =>
                GivenLeaf(symbol, quantity.Value, unit, mandatoryDecimals,
                    EnteredForThisGrade),
            MaterialValueSource.Expression => null
        };

    /// <summary>
    /// Only MPa and GPa have labels. Given and Stated both route through here, so any other
    /// pressure unit throws.
    /// </summary>
    private static string PressureUnitLabel(PressureUnit unit) => unit switch
    {
        PressureUnit.Gigapascal => "GPa",
        PressureUnit.Megapascal => "MPa",
        _ => throw new ArgumentOutOfRangeException(nameof(unit),
            unit, "MaterialExprs.Given only supports the concrete-strength batch's MPa/GPa units.")
    };
}
