using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static class EC2SlsEstimator
{
    public const double SteelStressMargin = 0.05;
    public const double ConcreteStressMargin = 0.05;
    public const double CrackWidthMargin = 0.05;
    /// <summary>
    /// A section counts as cracked only above the cracking stress plus 5%. With 2.9 MPa the
    /// threshold is 3.045 MPa, and a value exactly equal stays uncracked.
    /// </summary>
    public const double CrackingOnsetGuard = 0.05;

    public static bool Cracks(SlsEstimateInputs x, double crackingStress_MPa)
    {
        var uncracked = Uncracked(x);
        // Invalid inputs give no uncracked state and so report as not cracked.
        return uncracked is not null && Cracks(uncracked, crackingStress_MPa);
    }

    public static bool Cracks(SlsSectionState uncracked, double crackingStress_MPa) =>
        uncracked.MaxTensileFibre_MPa > crackingStress_MPa * (1d + CrackingOnsetGuard);

    /// <summary>
    /// Cracked can still return null for valid inputs, for example when every bar lies on the
    /// compression face.
    /// </summary>
    public static SlsSectionState? Estimate(SlsEstimateInputs x, double crackingStress_MPa) =>
        Cracks(x, crackingStress_MPa) ? Cracked(x) : Uncracked(x);

    public static SlsSectionState? Uncracked(SlsEstimateInputs x)
    {
        var resolved = Resolve(x);
        if (resolved is null) return null;

        double alphaE = x.Es_MPa / x.Ecm_MPa;
        double concreteArea = x.B_mm * x.H_mm;
        // Bars use (αE − 1) because the gross b·h already counts the concrete they displace.
        double areaW = concreteArea +
                       resolved.Bars.Sum(b => (alphaE - 1d) * b.Area_mm2);
        // First moment about the compression face (depth 0), so the centroid is a depth from that
        // face.
        double firstMoment = x.B_mm * x.H_mm * x.H_mm / 2d +
                             resolved.Bars.Sum(b => (alphaE - 1d) * b.Area_mm2 * b.Depth_mm);

        double centroid = firstMoment / areaW;
        // Gross and bar terms are shifted to the transformed centroid by the parallel-axis rule.
        double i = x.B_mm * Math.Pow(x.H_mm, 3) / 12d +
                   x.B_mm * x.H_mm * Math.Pow(x.H_mm / 2d - centroid, 2) +
                   resolved.Bars.Sum(b =>
                       (alphaE - 1d) * b.Area_mm2 * Math.Pow(b.Depth_mm - centroid, 2));

        // Positive below the centroid, on the tension side.
        double sigma(double depth_mm) => resolved.M_Nmm * (depth_mm - centroid) / i;
        // Steel stress is αE times the concrete stress at the same depth, from equal strain.
        var steel = resolved.Bars.Select(b => alphaE * sigma(b.Depth_mm)).ToList();

        // The tension face is at depth H and the compression face at depth 0. The compression
        // stress is negated so that it is positive.
        return Assemble(resolved, centroid, sigma(x.H_mm), -sigma(0d), steel, cracked: false);
    }

    public static SlsSectionState? Cracked(SlsEstimateInputs x)
    {
        var resolved = Resolve(x);
        if (resolved is null) return null;

        double alphaE = x.Es_MPa / x.Ecm_MPa;

        // First moment of the cracked transformed section about a trial neutral axis at this
        // depth. It covers concrete above, compression bars at (αE − 1) and tension bars at αE
        // with a negative sign. The neutral axis is the depth where it equals zero.
        double S(double depth_mm) =>
            x.B_mm * depth_mm * depth_mm / 2d +
            resolved.Bars.Sum(b => b.Depth_mm <= depth_mm
                ? (alphaE - 1d) * b.Area_mm2 * (depth_mm - b.Depth_mm)
                : -alphaE * b.Area_mm2 * (b.Depth_mm - depth_mm));

        // S(0) is never positive, because a bar on the compression face adds zero and every deeper
        // bar subtracts. So S(0) >= 0 only when every bar lies on the compression face: nothing is
        // in tension and no cracked neutral axis exists.
        if (S(0d) >= 0d) return null;

        double low = 0d, high = x.H_mm;
        // Bisection halves the bracket each pass. After 60 passes a 500 mm section is narrowed to
        // about 4e-16 mm, which is below double resolution.
        for (int i = 0; i < 60; i++)
        {
            double mid = (low + high) / 2d;
            // A negative S means tension still outweighs compression, so the axis lies deeper.
            if (S(mid) < 0d) low = mid; else high = mid;
        }

        double neutralAxis = (low + high) / 2d;
        double inertia = x.B_mm * Math.Pow(neutralAxis, 3) / 3d +
                         resolved.Bars.Sum(b =>
                             (b.Depth_mm <= neutralAxis ? alphaE - 1d : alphaE) *
                             b.Area_mm2 * Math.Pow(b.Depth_mm - neutralAxis, 2));

        if (inertia <= 0d) return null;

        // This is already the steel stress, αE times the concrete stress at that depth. The
        // concrete face stress is formed separately below as M·x/I.
        double sigma(double depth_mm) =>
            alphaE * resolved.M_Nmm * (depth_mm - neutralAxis) / inertia;

        var steel = resolved.Bars.Select(b => sigma(b.Depth_mm)).ToList();

        // Cracked carries no tension, so the tension face stress is zero and the
        // compression face is the peak concrete stress of the cracked section.
        return Assemble(resolved, neutralAxis, 0d, resolved.M_Nmm * neutralAxis / inertia,
            steel, cracked: true);
    }

    private readonly record struct DepthBar(double Depth_mm, double Area_mm2);

    private sealed record Resolved(double M_Nmm, IReadOnlyList<DepthBar> Bars, bool TensionAtBottom);

    /// <summary>
    /// Returns null for non-positive sizes or moduli, no bars, a non-positive bar area or a bar
    /// outside 0..H. Y is measured from the bottom face. Depths are converted to run from the
    /// compression face, which flips with the sign of the moment.
    /// </summary>
    private static Resolved? Resolve(SlsEstimateInputs x)
    {
        if (x.B_mm <= 0 || x.H_mm <= 0 || x.Es_MPa <= 0 || x.Ecm_MPa <= 0 || x.Bars.Count == 0)
            return null;
        if (x.Bars.Any(b => b.Area_mm2 <= 0 || b.Y_mm < 0 || b.Y_mm > x.H_mm)) return null;

        // A zero moment is treated as tension at the bottom.
        bool tensionAtBottom = x.M_Ed_Nmm >= 0d;
        var bars = x.Bars.Select(b => new DepthBar(
            tensionAtBottom ? x.H_mm - b.Y_mm : b.Y_mm, b.Area_mm2)).ToList();
        // Stresses are worked for the moment's magnitude, and the face that is in tension is kept
        // in TensionAtBottom.
        return new Resolved(Math.Abs(x.M_Ed_Nmm), bars, tensionAtBottom);
    }

    private static SlsSectionState Assemble(
        Resolved r, double neutralAxis_mm, double maxTensileFibre_MPa, double sigmaC_MPa,
        IReadOnlyList<double> steel_MPa, bool cracked)
    {
        // Steel stresses are index-aligned with r.Bars. Only bars in tension enter D.
        var pairs = r.Bars.Select((b, i) => (B: b, S: steel_MPa[i])).Where(t => t.S > 0d).ToList();
        double totalArea = pairs.Sum(t => t.B.Area_mm2);

        // D is the area-weighted depth of the tension bars. Bars of 314 mm² at 450 and 628 mm² at
        // 400 give about 416.7 mm. D is 0 when no bar is in tension.
        return new SlsSectionState
        {
            IsCracked = cracked,
            TensionAtBottom = r.TensionAtBottom,
            X_mm = neutralAxis_mm,
            D_mm = totalArea > 0d
                ? pairs.Sum(t => t.B.Depth_mm * t.B.Area_mm2) / totalArea
                : 0d,
            SigmaC_MPa = Math.Max(sigmaC_MPa, 0d),
            MaxTensileFibre_MPa = Math.Max(maxTensileFibre_MPa, 0d),
            MaxTensileSteel_MPa = steel_MPa.Count == 0 ? 0d : Math.Max(steel_MPa.Max(), 0d),
            MaxAbsSteel_MPa = steel_MPa.Count == 0 ? 0d : steel_MPa.Max(Math.Abs),
        };
    }
}

/// <summary>
/// Stress limits in accordance with Section 7.2 of EN 1992-1-1.
/// </summary>
public static class EC2StressLimitCalculator
{
    private static readonly SymbolDef StrengthAtLoadingSymbol = @"f_{\mathrm{ck}}(t_0)";

    /// <summary>
    /// Checks the concrete compressive stress against the characteristic limit
    /// of <see cref="StressLimitCoefficients.K1Characteristic"/> · f<sub>ck</sub>.
    /// </summary>
    /// <param name="stress">The supplied concrete compressive stress.</param>
    /// <param name="f_ck">Characteristic cylinder compressive strength of the concrete.</param>
    /// <param name="limits">Governing limit coefficients.</param>
    public static SlsConcreteStressResult CheckConcreteStress(
        StressReading stress,
        Expr f_ck,
        StressLimitCoefficients limits)
    {
        var demandExpr = stress.Demand("σ_c", "concrete compressive stress");
        var demand = Pressure.FromMegapascals(demandExpr.Evaluate());

        // The numeric capacity and the symbolic allowable are built separately and must stay the
        // same product. Otherwise the note and the ratio disagree.
        var capacity = limits.K1Characteristic *
                       Pressure.FromMegapascals(f_ck.Evaluate());

        var k1 = Expr.Var("k_1", limits.K1Characteristic) with { Label = "characteristic stress limit factor" };
        var allowable = Expr.Step("σ_c,allow", k1 * f_ck, "Allowable concrete stress")
               with { EurocodeRef = "EC2 7.2(2)" };

        var ratio = RatioCheck.For(demandExpr, allowable);
        var (sigmaText, limitText) = ratio.NoteFigures(demand.Megapascals, capacity.Megapascals);

        string note =
            $"EC2 7.2(2): σc = {sigmaText} MPa {ratio.ComparisonSign} {limits.K1Characteristic}·fck = {limitText} MPa";

        return new SlsConcreteStressResult(demand, capacity, ratio, note, stress, f_ck);
    }

    /// <summary>
    /// Verifies the concrete stress limit of <see cref="StressLimitCoefficients.K2QuasiPermanent"/> · f<sub>ck</sub>
    /// in accordance with EC2 7.2 (3).
    /// </summary>
    /// <param name="stress">The supplied concrete compressive stress.</param>
    /// <param name="f_ck">Characteristic cylinder compressive strength of the concrete.</param>
    /// <param name="limits">Governing limit coefficients.</param>
    public static SlsConcreteStressResult CheckConcreteStressQuasiPermanent(
        StressReading stress,
        Expr f_ck,
        StressLimitCoefficients limits)
    {
        var demandExpr = stress.Demand("σ_c", "concrete compressive stress");
        var demand = Pressure.FromMegapascals(demandExpr.Evaluate());

        var capacity = limits.K2QuasiPermanent *
                       Pressure.FromMegapascals(f_ck.Evaluate());

        var k2 = Expr.Var("k_2", limits.K2QuasiPermanent) with { Label = "quasi-permanent stress limit factor" };
        var allowable = Expr.Step("σ_c,allow", k2 * f_ck, "Allowable concrete stress (quasi-permanent)")
               with { EurocodeRef = "EC2 7.2(3)" };

        var ratio = RatioCheck.For(demandExpr, allowable);
        var (sigmaText, limitText) = ratio.NoteFigures(demand.Megapascals, capacity.Megapascals);

        string note =
            $"EC2 7.2(3): σc = {sigmaText} MPa {ratio.ComparisonSign} {limits.K2QuasiPermanent}·fck = {limitText} MPa";

        return new SlsConcreteStressResult(demand, capacity, ratio, note, stress, f_ck);
    }

    /// <summary>
    /// The factor by which a concrete's creep coefficient is multiplied where its
    /// creep displays non-linear behaviour, in accordance with EC2 3.1.4 (4).
    /// </summary>
    /// <param name="stressAtLoading">
    /// The principal compressive stress of the concrete at loading, σ<sub>c</sub>.
    /// </param>
    /// <param name="f_ck">
    /// Characteristic cylinder compressive strength at 28 days.
    /// </param>
    /// <param name="s">
    /// The cement coefficient s of EC2 3.1.2 (6).
    /// </param>
    /// <param name="t0_days">
    /// The age of the concrete at loading; from 28 days on, f<sub>ck</sub> is used as it stands.
    /// </param>
    /// <returns>
    /// The factor the linear creep coefficient is multiplied by, so the substituting
    /// expression is <c>nonLinearFactor · φ(∞, t₀)</c>.
    /// </returns>
    /// <remarks>
    /// The stress is divided by the concrete strength at the age of loading
    /// (3.1.4 (4)), f<sub>ck</sub>(t₀) = &#x3B2;<sub>cc</sub>(t₀) · (f<sub>ck</sub> + 8) − 8,
    /// from the mean-strength relationship of 3.1.2 (5).
    /// Where t₀ is at or beyond 28 days that strength is already f<sub>ck</sub> and
    /// the ratio is unchanged.
    /// </remarks>
    public static StepExpr NonLinearCreepFactorAtLoading(
        Expr stressAtLoading,
        Expr f_ck,
        double s,
        double t0_days)
    {
        // Example: with fck 30 and βcc(t₀) 0.9, fck(t₀) = 0.9·38 − 8 = 26.2 MPa.
        Expr strengthAtLoading = t0_days >= 28d
            ? f_ck
            : (Expr.Step(StrengthAtLoadingSymbol,
                    ConcreteAtAge.ByAge(s, t0_days).BetaCc.Expr * (f_ck + 8d) - 8d,
                    "Concrete strength at loading"))
                with { EurocodeRef = "EC2 3.1.2(5)" };

        // Example: σc 14 MPa over 26.2 MPa gives kσ ≈ 0.534.
        var kSigma = Expr.Step(new SymbolDef("k", @"\sigma"),
            stressAtLoading / strengthAtLoading,
            "Stress-strength ratio at loading", mandatoryDecimals: 3)
            with { EurocodeRef = "EC2 3.1.4(4)" };

        // The factor equals 1 at kσ = 0.45. For kσ 0.534 it is exp(1.5·0.084) ≈ 1.134.
        return Expr.Step(new SymbolDef(@"\gamma", "nl"),
                Expr.Exp(1.5d * (kSigma - 0.45d)),
                "Factor on the creep coefficient for non-linear creep", mandatoryDecimals: 3)
            with { EurocodeRef = "EC2 Eq. (3.7)", Annotation = "Not applied in this section: its creep coefficient is the linear one." };
    }

    /// <summary>
    /// Checks the tensile stress of the passive reinforcement against the limit of
    /// <see cref="StressLimitCoefficients.K3Steel"/> · f<sub>yk</sub> (EC2 7.2 (5)).
    /// </summary>
    /// <param name="stress">The supplied steel tensile stress.</param>
    /// <param name="f_yk">Characteristic yield strength of the reinforcement.</param>
    /// <param name="limits">Governing limit coefficients.</param>
    public static SlsSteelStressResult CheckSteelStress(
        StressReading stress,
        Pressure f_yk,
        StressLimitCoefficients limits)
    {
        var demandExpr = stress.Demand("σ_s", "steel tensile stress");
        var demand = Pressure.FromMegapascals(demandExpr.Evaluate());

        // K3Steel is read through Value here and through Leaf() below, and both must describe the
        // same factor.
        var capacity = limits.K3Steel.Value * f_yk;

        var fyk = Expr.Var("f_yk", f_yk, PressureUnit.Megapascal) with { Label = "characteristic yield strength" };
        var k3 = limits.K3Steel.Leaf();
        var allowable = Expr.Step("σ_s,allow", k3 * fyk, "Allowable steel stress")
               with { EurocodeRef = "EC2 7.2(5)" };

        var ratio = RatioCheck.For(demandExpr, allowable);
        var (sigmaText, limitText) = ratio.NoteFigures(demand.Megapascals, capacity.Megapascals);

        string note =
            $"EC2 7.2(5): σs = {sigmaText} MPa {ratio.ComparisonSign} {limits.K3Steel.Value}·fyk = {limitText} MPa";

        return new SlsSteelStressResult(demand, capacity, ratio, note, stress);
    }

    /// <summary>
    /// Checks the tensile stress of the prestressing steel against the limit of
    /// <see cref="StressLimitCoefficients.K5Prestressing"/> · f<sub>pk</sub>.
    /// </summary>
    /// <param name="stress">The supplied prestressing steel stress.</param>
    /// <param name="f_pk">Tensile strength of the prestressing steel.</param>
    /// <param name="limits">Governing limit coefficients.</param>
    public static SlsSteelStressResult CheckPrestressingStress(
        StressReading stress,
        Pressure f_pk,
        StressLimitCoefficients limits)
    {
        var demandExpr = stress.Demand("σ_p", "tendon stress");
        var demand = Pressure.FromMegapascals(demandExpr.Evaluate());

        var capacity = limits.K5Prestressing * f_pk;

        var fpk = Expr.Var("f_pk", f_pk, PressureUnit.Megapascal) with { Label = "tendon tensile strength" };
        var k5 = Expr.Var("k_5", limits.K5Prestressing) with { Label = "tendon stress limit factor" };
        var allowable = Expr.Step("σ_p,allow", k5 * fpk, "Allowable prestressing steel stress")
               with { EurocodeRef = "EC2 7.2(5)" };

        var ratio = RatioCheck.For(demandExpr, allowable);
        var (sigmaText, limitText) = ratio.NoteFigures(demand.Megapascals, capacity.Megapascals);

        string note =
            $"EC2 7.2(5): σp = {sigmaText} MPa {ratio.ComparisonSign} {limits.K5Prestressing}·fpk = {limitText} MPa";

        return new SlsSteelStressResult(demand, capacity, ratio, note, stress);
    }
}
