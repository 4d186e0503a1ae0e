/*
 * Builds symbolic calculation expressions for the concrete creep coefficient and shrinkage
 * strains, using the Annex B formulas, so that each result can be evaluated and shown with its
 * intermediate steps and formula references. Each public builder first checks its inputs through
 * the matching domain-breach method, which returns a breach object or null; the Guard helpers turn
 * a non-null breach into an ArgumentOutOfRangeException. Creep is built as the sum of a basic part
 * and a drying part. Total shrinkage reuses the internal basic and drying step builders and adds
 * their negative strains. The cement class picks its coefficients from a small table, and any
 * class not listed there throws.
 */
using System;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

public static class AnnexBCreepShrinkageExprs2023
{
    /// <summary>
    /// EN 1992-1-1 §3.1.4 creep φ(t, t₀).
    /// Uses f_cm (mean concrete strength) — NOT f_ck — in all strength-dependent sub-expressions.
    /// hn_mm = notional size h₀ = 2·Ac/u.
    /// </summary>
    public static CalcExpr CreepCoefficient(
        double hn_mm,
        Pressure f_cm,
        double RH,
        double t_days,
        double t0_days,
        CementClass cementClass,
        ExprNote t_note)
    {
        // Throws before any expression is built when t < t0, h_n ≤ 0, f_cm ≤ 0, t0 ≤ 0 or RH lies
        // outside 0..1; a NaN input fails the final range check and also throws.
        GuardCreepInputs(hn_mm, f_cm, RH, t_days, t0_days);
        var h0 = Expr.Var("h_n", hn_mm, "mm") with { Label = "notional size" };
        var fcm = Expr.Var("f_cm", f_cm.Megapascals, "MPa") with { Label = "mean concrete strength" };

        // RH arrives as a fraction but is carried in percent, so 0.65 becomes 65 %; the formulas
        // below divide by 100 to get back to the fraction.
        var rh = Expr.Var("RH", RH * 100.0, "%") with { Label = "relative humidity" };
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);
        var t0 = Expr.Var("t_0", t0_days, "days") with { Label = "age at loading" };

        // The adjusted age is t0·(9/(2+t0^1.2)+1)^α, with the exponent α taken from the cement
        // class, and it is floored at 0.5 days with no upper bound.
        var t0adj = Expr.Step("t_0,adj",
            Expr.Clamp(t0 * Expr.Pow(9.0 / (2.0 + Expr.Pow(t0, 1.2)) + 1.0, EC2CreepCalculator.alpha_cement(cementClass)), new Const(0.5), null),
            "Adjusted age at loading (B.17)",
            UnitConversion.Days, 1)
            with { EurocodeRef = "EC2 Formula (B.17)" };

        // Basic creep
        var bhcfcm = Step(@"\beta_{\mathrm{bc},f_{\mathrm{cm}}}",
            1.8 / Expr.Pow(fcm, 0.7),
            "Strength effect on basic creep (B.7)", "EC2 Formula (B.7)");

        // The adjusted loading age sets the rate, while the elapsed time uses the unadjusted t −
        // t0.
        var bhct0 = Step(@"\beta_{\mathrm{bc},t-t_0}",
            Expr.Ln(Expr.Pow(30.0 / t0adj + 0.035, 2.0) * (t - t0) + 1.0),
            "Time development of basic creep (B.8)", "EC2 Formula (B.8)");

        var phibc = Step(@"\varphi_{\mathrm{bc}}(t,t_0)",
            bhcfcm * bhct0,
            "Basic creep coefficient (B.6)", "EC2 Formula (B.6)");

        // Drying creep
        var dhcfcm = Step(@"\beta_{\mathrm{dc},f_{\mathrm{cm}}}",
            412.0 / Expr.Pow(fcm, 1.4),
            "Strength effect on drying creep (B.10)", "EC2 Formula (B.10)");

        // h_n is in mm, so for h_n = 200 the divisor is (0.2)^(1/3) ≈ 0.585; with RH = 65 % this
        // gives 0.35/0.585 ≈ 0.598.
        var dhcrh = Step(@"\beta_{\mathrm{dc,RH}}",
            (1.0 - rh / 100.0) / Expr.Pow(0.1 * h0 / 100.0, 1.0 / 3.0),
            "Humidity and size effect on drying creep (B.11)", "EC2 Formula (B.11)");

        var dhct0 = Step(@"\beta_{\mathrm{dc},t_0}",
            1.0 / (0.1 + Expr.Pow(t0adj, 0.2)),
            "Loading age effect on drying creep (B.12)", "EC2 Formula (B.12)");

        var alpha = Step(@"\alpha_{f_{\mathrm{cm}}}",
            Expr.Pow(35.0 / fcm, 0.5),
            "Strength coefficient (B.16)", "EC2 Formula (B.16)");

        // The result is capped at 1500·α with no lower bound. For example, f_cm = 35 MPa gives α =
        // 1, and h_n = 200 then gives 300 + 250 = 550, which is below the cap of 1500.
        var bhRH = Expr.Step("β_h",
            Expr.Clamp(1.5 * h0 + 250.0 * alpha, null, 1500.0 * alpha),
            "Humidity and size coefficient (B.15)",
            UnitConversion.Dimensionless, 1)
            with { EurocodeRef = "EC2 Formula (B.15)" };

        var gestifft0 = Step(@"\gamma(t_{\mathrm{0,adj}})",
            1.0 / (2.3 + 3.5 / Expr.Sqrt(t0adj)),
            "Exponent of drying creep development (B.14)", "EC2 Formula (B.14)");

        // The same t − t0 expression appears in both the numerator and the denominator of B.13.
        var tminstifft0 = t - t0;

        var dhct = Step(@"\beta_{\mathrm{dc},t-t_0}",
            Expr.Pow(tminstifft0 / (bhRH + tminstifft0), gestifft0),
            "Time development of drying creep (B.13)", "EC2 Formula (B.13)");

        var phidc = Step(@"\varphi_{\mathrm{dc}}(t,t_0)",
            dhcfcm * dhcrh * dhct0 * dhct,
            "Drying creep coefficient (B.9)", "EC2 Formula (B.9)");

        // The total is the sum of basic and drying creep, named but given no formula reference,
        // and it is kept as the returned calculation.
        var phictott0 = new NamedExpr(@"\varphi(t,t_0)", phibc + phidc, null, 2);
        return new CalcExpr(phictott0, 1);
    }

    // --- Annex B shrinkage (2023) ---
    /// <summary>EN 1992-1-1 §3.1.4 basic shrinkage εcbs(t) (Eq. B.24).</summary>
    public static CalcExpr BasicShrinkage(Pressure f_cm, double t_days,
        CementClass cementClass, ExprNote t_note)
        => new(BasicShrinkageStep(f_cm, t_days, cementClass, t_note), 1);

    /// <summary>EN 1992-1-1 §3.1.4 drying shrinkage εcds(t - ts) (Eq. B.25).</summary>
    public static CalcExpr DryingShrinkage(double hn_mm, Pressure f_cm, double RH,
        double t_days, double ts_days, CementClass cementClass, ExprNote t_note)
        => new(DryingShrinkageStep(hn_mm, f_cm, RH, t_days, ts_days, cementClass, t_note), 1);

    /// <summary>EN 1992-1-1 §3.1.4 total shrinkage strain εcs with each component shown and in permille.</summary>
    public static CalcExpr ShrinkageStrain(double hn_mm, Pressure f_cm, double RH,
        double t_days, double ts_days, CementClass cementClass, ExprNote t_note)
    {
        // Both parts get the same t and note, and each runs its own input guard, so either part
        // can throw.
        var basic = BasicShrinkageStep(f_cm, t_days, cementClass, t_note);
        var drying = DryingShrinkageStep(hn_mm, f_cm, RH, t_days, ts_days, cementClass, t_note);
        // Both parts are negative strains, so εcs is negative for shrinkage and is displayed in
        // permille.
        var εcs = new NamedExpr(@"\varepsilon_{\mathrm{cs}}", basic + drying, "‰", 1, 3);
        return new CalcExpr(εcs, 1);
    }

    internal static StepExpr BasicShrinkageStep(Pressure f_cm, double t_days,
        CementClass cementClass, ExprNote t_note)
    {
        GuardBasicShrinkageInputs(f_cm, t_days);
        var fcm = Expr.Var("f_cm", f_cm.Megapascals, "MPa") with { Label = "mean concrete strength" };
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);

        // εcbs,fcm = α_bs·(fcm/(60+fcm))^2.5·1e-6 (B.26), shown as ×10⁻⁶
        var εcbs_fcm = new StepExpr(@"\varepsilon_{\mathrm{cbs},f_{\mathrm{cm}}}",
            NotionalBasicShrinkage(fcm, cementClass), "Notional basic shrinkage (B.26)")
            with { EurocodeRef = "EC2 Formula (B.26)", Display = RatioDisplay.PerMille };
        // At t = 28 days, √28 ≈ 5.29, so exp(−1.058) ≈ 0.347 and β ≈ 0.653; β tends to 1 as t
        // grows.
        var βbst = Step(@"\beta_{\mathrm{bs},t}",
            1.0 - Expr.Exp(-0.2 * Expr.Sqrt(t)),
            "Time development of basic shrinkage (B.27)", "EC2 Formula (B.27)");

        // The notional value is positive, so negating it makes shrinkage a negative (contractive)
        // strain.
        return Expr.Step(@"\varepsilon_{\mathrm{cbs}}(t)", -εcbs_fcm * βbst,
            "Basic shrinkage (B.24)",
            UnitConversion.Permille, 1, 3)
            with { EurocodeRef = "EC2 Formula (B.24)" };
    }

    internal static StepExpr DryingShrinkageStep(double hn_mm, Pressure f_cm, double RH,
        double t_days, double ts_days, CementClass cementClass, ExprNote t_note)
    {
        GuardDryingShrinkageInputs(hn_mm, f_cm, RH, t_days, ts_days);
        var h0 = Expr.Var("h_n", hn_mm, "mm") with { Label = "notional size" };
        var fcm = Expr.Var("f_cm", f_cm.Megapascals, "MPa") with { Label = "mean concrete strength" };
        var t = (Expr.Var("t", t_days, "days") with { Label = "concrete age" }).Noted(t_note);
        var ts = Expr.Var("t_s", ts_days, "days") with { Label = "age at start of drying" };

        var εcd0 = new StepExpr(@"\varepsilon_{\mathrm{cds},f_{\mathrm{cm}}}",
            NotionalDryingShrinkage(fcm, cementClass), "Notional drying shrinkage (B.28)")
            with { EurocodeRef = "EC2 Formula (B.28)", Display = RatioDisplay.PerMille };

        // This call checks RH again, against 0.20..1, and throws outside that range.
        var βRH = DryingHumidityFactor(fcm, RH);

        // With h_n = 200 mm, 0.035·h_n² = 1400 days; after 100 days of drying, √(100/1500) ≈
        // 0.258.
        var βDSt = Step(@"\beta_{\mathrm{ds},t-t_s}",
            Expr.Pow((t - ts) / (0.035 * h0 * h0 + (t - ts)), 0.5),
            "Time development of drying shrinkage (B.33)", "EC2 Formula (B.33)");

        return Expr.Step(@"\varepsilon_{\mathrm{cds}}(t-t_s)", -εcd0 * βRH * βDSt,
            "Drying shrinkage (B.25)",
            UnitConversion.Permille, 1, 3)
            with { EurocodeRef = "EC2 Formula (B.25)" };
    }

    internal static Expr NotionalBasicShrinkage(Var fcm, CementClass cementClass)
    {
        // The basic coefficient is 800, 700 or 600 for the slow, normal and rapid classes.
        var α = Expr.Var("α_bs", TableB3(cementClass).basic, null) with { Label = "cement type coefficient" };
        return α * Expr.Pow(fcm / (60.0 + fcm), 2.5) * 1e-6;
    }

    internal static Expr NotionalDryingShrinkage(Var fcm, CementClass cementClass)
    {
        var α = Expr.Var("α_ds", TableB3(cementClass).drying, null) with { Label = "cement type coefficient" };
        // Example: the normal class (α = 4) with f_cm = 38 MPa gives 660·exp(−0.456) ≈ 418×10⁻⁶.
        return (220.0 + 110.0 * α) * Expr.Exp(-0.012 * fcm) * 1e-6;
    }

    internal static StepExpr DryingHumidityFactor(Var fcm, double RH)
    {
        ThrowIfOutside(RH, 0.20, 1.0);
        var rh = Expr.Var("RH", RH * 100.0, "%") with { Label = "relative humidity" };
        // RH_eq is capped at 99 %, so f_cm ≤ 35 MPa gives exactly 99; f_cm = 50 MPa gives about
        // 99·0.965 ≈ 95.5 %.
        var RHeq = Expr.Step("RH_eq",
            Expr.Clamp(99.0 * Expr.Pow(35.0 / fcm, 0.1), null, new Const(99.0)),
            "Equilibrium humidity (B.32)", UnitConversion.Percent, 1)
            with { EurocodeRef = "EC2 Formula (B.32)" };

        Expr inner;
        string clause;
        // The branch is picked from numbers when the expression is built, so the step records only
        // the formula that applies. RH ≤ RH_eq uses the cube, RH between RH_eq and 100 % uses the
        // square, and RH exactly 1 subtracts 0.25 as well.
        if (RH * 100.0 <= RHeq.Evaluate())
        {
            inner = 1.55 * (1.0 - Expr.Pow(rh / RHeq, 3.0));
            clause = "EC2 Formula (B.29)";
        }
        else if (RH < 1.0)
        {
            inner = 1.55 * (1.0 - Expr.Pow(rh / RHeq, 2.0));
            clause = "EC2 Formula (B.30)";
        }
        else
        {
            inner = 1.55 * (1.0 - Expr.Pow(rh / RHeq, 2.0)) - 0.25;
            clause = "EC2 Formula (B.31)";
        }

        return Expr.Step("β_RH", inner, "Humidity factor", UnitConversion.Dimensionless, 2)
            with { EurocodeRef = clause };
    }

    /// <summary>
    /// The Annex B prose validity conditions for creep φ(t, t₀) (§3.1.4 (2), (5)).
    /// `null` when the inputs are formula-valid.
    /// </summary>
    public static CreepShrinkageDomainBreach? CreepDomainBreach(double hn_mm, Pressure f_cm, double RH,
        double t_days, double t0_days)
    {
        // The specific breaches are returned first, so t < t0 is reported as AgeBeforeLoading even
        // when other inputs are also out of range.
        if (t_days < t0_days) return new CreepShrinkageDomainBreach.AgeBeforeLoading();
        if (hn_mm <= 0) return new CreepShrinkageDomainBreach.NotionalSizeNotPositive();
        // Comparisons with NaN are false, so any NaN input lands on OutsideFormulaRange.
        return f_cm.Megapascals > 0 && t0_days > 0 && t_days >= t0_days && RH >= 0 && RH <= 1
            ? null : new CreepShrinkageDomainBreach.OutsideFormulaRange();
    }

    /// <summary>Prose validity for basic shrinkage εcbs(t): f_cm > 0 and t ≥ 0 (§3.1.4 (2)).</summary>
    public static CreepShrinkageDomainBreach? BasicShrinkageDomainBreach(Pressure f_cm, double t_days)
        => f_cm.Megapascals > 0 && t_days >= 0 ? null : new CreepShrinkageDomainBreach.OutsideFormulaRange();

    /// <summary>
    /// Prose validity for drying shrinkage εcds(t − ts): h₀ > 0, f_cm > 0, 0.20 ≤ RH ≤ 1, t ≥ ts (§3.1.4 (3)).
    /// </summary>
    public static CreepShrinkageDomainBreach? DryingShrinkageDomainBreach(double hn_mm, Pressure f_cm,
        double RH, double t_days, double ts_days)
    {
        // As with creep, the drying-age and notional-size cases are reported before the general
        // range test; RH must be at least 0.20 here.
        if (t_days < ts_days) return new CreepShrinkageDomainBreach.AgeBeforeDrying();
        if (hn_mm <= 0) return new CreepShrinkageDomainBreach.NotionalSizeNotPositive();
        return f_cm.Megapascals > 0 && ts_days >= 0 && t_days >= ts_days && RH >= 0.20 && RH <= 1
            ? null : new CreepShrinkageDomainBreach.OutsideFormulaRange();
    }

    /// <summary>Total shrinkage with its own domain (drying plus basic); drying's diagnostics take precedence.</summary>
    public static CreepShrinkageDomainBreach? ShrinkageDomainBreach(double hn_mm, Pressure f_cm, double RH,
        double t_days, double ts_days)
        => DryingShrinkageDomainBreach(hn_mm, f_cm, RH, t_days, ts_days) ?? BasicShrinkageDomainBreach(f_cm, t_days);

    /// <summary>
    /// The creep builder calls this first, so invalid inputs never reach the expression code.
    /// </summary>
    private static void GuardCreepInputs(double h0_mm, Pressure fcm, double RH, double t_days, double t0_days)
        => ThrowIfBreached(CreepDomainBreach(h0_mm, fcm, RH, t_days, t0_days));

    private static void GuardBasicShrinkageInputs(Pressure fcm, double t_days)
        => ThrowIfBreached(BasicShrinkageDomainBreach(fcm, t_days));

    private static void GuardDryingShrinkageInputs(double h0_mm, Pressure fcm, double RH, double t_days, double ts_days)
        => ThrowIfBreached(DryingShrinkageDomainBreach(h0_mm, fcm, RH, t_days, ts_days));

    /// <summary>
    /// The message embeds the breach's string form; no parameter name is given.
    /// </summary>
    private static void ThrowIfBreached(CreepShrinkageDomainBreach? breach)
    {
        if (breach is not null)
            throw new ArgumentOutOfRangeException(null, $"Outside the Annex B domain: {breach}.");
    }

    /// <summary>
    /// Returns the basic coefficient first and the drying coefficient second. An undefined enum
    /// value throws SwitchExpressionException instead of falling back to a default.
    /// </summary>
    private static (double basic, double drying) TableB3(CementClass cementClass) => cementClass switch
    {
        CementClass.Slow => (800, 3),
        CementClass.Normal => (700, 4),
        CementClass.Rapid => (600, 6),
        _ => throw new SwitchExpressionException(cementClass),
    };

    private static void ThrowIfOutside(double RH, double min, double max)
    {
        // Both tests are written negated so that a NaN humidity fails them and throws instead of
        // slipping through.
        if (!(RH >= min) || !(RH <= max))
            throw new ArgumentOutOfRangeException(nameof(RH), RH, $"Relative humidity is a fraction from {min} to {max}.");
    }

    // An intermediate with its EC2 formula recorded (matching BasicShrinkageStep's style).
    private static StepExpr Step(SymbolDef latexSymbol, Expr inner, string description, string clause)
        => Expr.Step(latexSymbol, inner, description, UnitConversion.Dimensionless, 2) with { EurocodeRef = clause };
}
