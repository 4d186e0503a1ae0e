using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Eurocode 2 strand anchorage design (EC2 8.10.2.3) — the length over which a pretensioned strand
/// develops its stress and stops slipping. Bond of a 7-wire circumferential strand is upgraded by
/// the <c>η<sub>p2</sub></c> tendon coefficient, giving design bond strength <c>η·f<sub>ctd</sub></c>.
/// Each symbol is a subscripted <see cref="SymbolDef"/>; the strand layer name, when given, is
/// appended to the symbol's subscript.
/// </summary>
public static class EC2StrandAnchorage
{
    /// <summary>
    /// A null layer gives the bare symbol; otherwise the layer name is appended to the subscript,
    /// so several strand layers in one calculation print distinct symbols.
    /// </summary>
    private static SymbolDef Sym([NaturalNotation] string symbol, string? layer) =>
        layer is null ? SymbolDef.Natural(symbol) : SymbolDef.Natural(symbol).WithSubscriptSuffix(layer);
    /// <summary>η<sub>p2</sub> — tendon-type coefficient for a 7-wire circumferential strand.</summary>
    public const double EtaP2Strand = 1.2;
    /// <summary>Cap on f<sub>ctk,0.05</sub> where the tensile-strength metric does not already apply the 2.0·f<sub>cm</sub>/ν tension-class limit (C60/75 and above).</summary>
    public const double FctkCeiling_MPa = 3.1;

    /// <summary>
    /// Design tensile strength of the concrete (EC2 8.10.2.3(3); 3.1.6(2)P):
    /// <c>f<sub>ctd</sub> = α<sub>ct</sub> · min(f<sub>ctk,0.05</sub>, 3.1 MPa) / γ<sub>C</sub></c>.
    /// The <c>f<sub>ctk,0.05</sub></c> metric already applies the Table 3.1 tension-class limit,
    /// so the cap is redundant for NSC concrete but protects high-strength mixes from code that
    /// allows a 5% f<sub>ctk</sub> above 3.1 MPa.
    /// </summary>
    public static CalcValue<Pressure> DesignTensileStrength(Pressure f_ctk_0_05, double gamma_c, double alpha_ct)
    {
        // The input is entered in megapascals, the same unit as the 3.1 cap it is compared with in
        // the working.
        Var fctk = Expr.Var("f_ctk,0.05", f_ctk_0_05, UnitsNet.Units.PressureUnit.Megapascal) with
        {
            Label = "characteristic tensile strength"
        };
        Var cap = Expr.Var("f_{ctk,0.05,C60/75}", FctkCeiling_MPa, "MPa") with { Label = "C60/75 tensile strength cap" };

        // The minimum is built into the expression, not pre-evaluated, so the working shows which
        // term governs. For example, f_ctk,0.05 = 3.5 MPa is reduced to 3.1 MPa before the
        // division by γ_C.
        return MaterialExprs.Fctd(Expr.Min(fctk, cap), gamma_c, alpha_ct, "Design tensile strength for anchorage",
                ClauseCitation.Reference("8.10.2.3(3)"))
            .AsCalcValue<Pressure>();
    }

    /// <summary>
    /// Design bond strength of a pretensioned strand (EC2 8.10.2.3(2)): <c>f<sub>bpd</sub> = η<sub>p2</sub> · η<sub>1</sub> · f<sub>ctd</sub></c>.
    /// </summary>
    public static StepExpr BondStrength(CalcValue<Pressure> f_ctd, StrandBondCondition bond, string? layer)
    {
        SymbolDef fbpd = Sym("f_bpd", layer);
        // Example: η_p2 = 1.2, η_1 = 1.0 and f_ctd = 1.33 MPa give f_bpd = 1.2 × 1.0 × 1.33 ≈ 1.6
        // MPa.
        Expr inst = (Expr.Var("η_p2", EtaP2Strand) with { Label = "tendon type coefficient" })
                    * (Expr.Var("η_1", bond.Eta1) with { Label = "bond condition coefficient" })
                    * f_ctd.Expr;
        // The result is reported in MPa. It is a StepExpr so callers can pass the same named step
        // to StressGainAt and AnchorageLength and it appears once in the working.
        return (Expr.Step(fbpd, inst, "Design bond strength for anchorage", UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 Eq. 8.20", Explanation = @"$\eta_{\mathrm{p2}} = 1.2$ for 7-wire strand; $\eta_1$ as for $l_{\mathrm{pt}}$." });
    }

    /// <summary>
    /// The prestress the anchorage has developed by <paramref name="l_x"/> from the end of the bond
    /// length (EC2 Eq. 8.21): <c>Δσ<sub>pd</sub>(l<sub>x</sub>) = (l<sub>x</sub> − l<sub>pt2</sub>) · f<sub>bpd</sub> / (α<sub>2</sub> · ϕ)</c>,
    /// which reaches the full prestress at the anchorage length.
    /// </summary>
    public static CalcValue<Pressure> StressGainAt(Expr l_x, CalcValue<Length> l_pt2, Length nominalStrandDiameter,
        CalcValue<Pressure> f_ctd, StrandBondCondition bond, string? layer)
        => StressGainAt(l_x, l_pt2, nominalStrandDiameter, BondStrength(f_ctd, bond, layer), layer);

    /// <summary>Overload taking the already-named design-bond-strength element, so a computation reuses it.</summary>
    public static CalcValue<Pressure> StressGainAt(Expr l_x, CalcValue<Length> l_pt2, Length nominalStrandDiameter,
        StepExpr f_bpd, string? layer)
        => (Expr.Step(Sym("Δσ_pd", layer),
                    Expr.Max(l_x - l_pt2.Expr, new Const(0.0))
                    * f_bpd
                    / (Alpha2() * Phi(nominalStrandDiameter)),
                    "Stress the anchorage develops over the prestress",
                    UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 Eq. 8.21", Explanation = @"Inside $l_{\mathrm{pt2}}$ the strand holds its bonded share of $\sigma_{\mathrm{pm}\infty}$." })
        .AsCalcValue<Pressure>();

    /// <summary>
    /// Anchorage length to develop the strand's full prestress: <c>l<sub>bpd</sub> = l<sub>pt2</sub> + α<sub>2</sub>·(σ<sub>pd</sub> − σ<sub>pm∞</sub>)/(f<sub>bpd</sub>/ϕ)</c> (EC2 8.10.2.3).
    /// </summary>
    public static StepExpr AnchorageLength(CalcValue<Length> l_pt2, Length nominalStrandDiameter,
        CalcValue<Pressure> sigma_pmInf, StepExpr f_bpd, CalcValue<Pressure> sigma_pd, string? layer)
    {
        SymbolDef lbpd = Sym("l_bpd", layer);
        // Example: l_pt2 = 600 mm, ϕ = 12.5 mm (α_2·ϕ = 2.375 mm), σ_pd − σ_pm∞ = 400 MPa and
        // f_bpd = 1.6 MPa give l_bpd = 600 + 2.375 × 400 / 1.6 ≈ 1194 mm.
        Expr inst = l_pt2.Expr + Alpha2() * Phi(nominalStrandDiameter) * (sigma_pd.Expr - sigma_pmInf.Expr) / f_bpd;
        // Rendered in millimetres because α_2·ϕ carries the length unit.
        return (Expr.Step(lbpd, inst, "Anchorage length", UnitConversion.Millimeters) with { EurocodeRef = "EC2 Eq. 8.21" });
    }

    /// <summary>
    /// The strand stress developed at its design strain limit, from the strand law's inclined branch (EC2 3.3.6(7)):
    /// <c>ε<sub>pd</sub> = f<sub>pd</sub>/E<sub>p</sub></c>, then
    /// <c>σ<sub>ud</sub> = f<sub>pd</sub> + (f<sub>pk</sub>/γ<sub>s</sub> − f<sub>pd</sub>)·(ε<sub>ud</sub>−ε<sub>pd</sub>)/(ε<sub>uk</sub>−ε<sub>pd</sub>)</c>.
    /// </summary>
    public static CalcValue<Pressure> DevelopedStress(StrandDesignCurve law)
    {
        var p = law.Parameters;
        Var gammaS = Expr.Var("γ_s", p.GammaS) with { Label = "partial factor for prestressing steel" };
        // f_pd is the 0.1 % proof stress divided by γ_s. For example, 1600 / 1.15 ≈ 1391 MPa.
        StepExpr fpd = MaterialExprs.StrandDesignStrength(Expr.Var("f_p0,1k", p.F_p01k, UnitsNet.Units.PressureUnit.Megapascal) with { Label = "tendon 0.1\u202F% proof stress" },
            gammaS, "f_pd");
        string epsPdSymbol = "ε_pd";
        // Example: 1391 MPa / 195 GPa ≈ 0.00713, shown as 7.13 ‰ through the permille display with
        // two decimals.
        Expr epsPd = fpd / (Expr.Var("E_p", law.ElasticModulus, UnitsNet.Units.PressureUnit.Gigapascal) with { Label = "tendon elastic modulus" });
        StepExpr epsilonPd = Expr.Step(epsPdSymbol, epsPd, "Strain at the strand design strength", UnitConversion.PermilleIdentity,
                mandatoryDecimals: 2)
            with
            { EurocodeRef = "EC2 3.3.6(7)" };
        Var epsilonUd = Expr.Strain("ε_ud", p.EpsilonUd) with { Label = "design strain limit" };
        Var epsilonUk = Expr.Strain("ε_uk", p.EpsilonUk) with { Label = "characteristic strain at maximum load" };
        Var fpk = Expr.Var("f_pk", p.F_pk, UnitsNet.Units.PressureUnit.Megapascal) with { Label = "tendon tensile strength" };
        // This is linear interpolation along the inclined branch. At ε_ud = ε_pd it returns f_pd,
        // and at ε_ud = ε_uk it returns f_pk/γ_s.
        StepExpr sigmaUd = Expr.Step("σ_ud", fpd + ((fpk / gammaS) - fpd) * (epsilonUd - epsilonPd) / (epsilonUk - epsilonPd),
                "Strand stress at the strain limit", UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 3.3.6(7)" };
        return sigmaUd.AsCalcValue<Pressure>();
    }

    /// <summary>The prestress the anchorage allows at the section: <c>σ<sub>cap</sub> = share · σ<sub>pm∞</sub> + developed gain</c> (EC2 Eq. 8.21).</summary>
    public static StepExpr CapAt(Expr share, CalcValue<Pressure> sigma_pmInf, CalcValue<Pressure> gain,
        string? layer)
        => Expr.Step(layer is null ? "σ_cap" : "σ_cap," + layer, share * sigma_pmInf.Expr + gain.Expr, "Strand stress the anchorage allows",
            UnitConversion.Megapascals) with
        { EurocodeRef = "EC2 Eq. 8.21" };

    /// <summary><c>α<sub>2</sub> = 0.19</c> for a strand, applied to the <c>ϕ</c> term in EC2 Eq. 8.21.</summary>
    private static Var Alpha2() => (Expr.Var("α_2", 0.19) with { Label = "strand type coefficient" });

    /// <summary>
    /// The diameter is shown in millimetres, so terms built from α_2·ϕ come out as lengths in mm.
    /// </summary>
    private static Var Phi(Length nominalStrandDiameter) =>
        (Expr.Var("ϕ", nominalStrandDiameter, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "nominal strand diameter" });
}
