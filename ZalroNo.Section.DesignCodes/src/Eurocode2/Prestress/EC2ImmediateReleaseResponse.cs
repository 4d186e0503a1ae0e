using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;
using UnitsNet.Units;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Eurocode 2 transfer-length arithmetic.
/// </summary>
public static class EC2TransmissionLength
{
    /// <summary>
    /// Release-type coefficient &#x3B1;&#x2081; for sudden release (Eq 8.16).
    /// </summary>
    public const double Alpha1SuddenRelease = 1.25;

    /// <summary>
    /// Release-type coefficient &#x3B1;&#x2081; for gradual release (Eq 8.16).
    /// </summary>
    public const double Alpha1GradualRelease = 1.0;

    /// <summary>
    /// Strand-type coefficient &#x3B1;&#x2082; for seven- and three-wire strands (Eq 8.16).
    /// </summary>
    public const double Alpha2Strand = 0.19;

    /// <summary>
    /// Tendon-type coefficient &#x3B7;p1 of Eq 8.15 for seven- and three-wire strands.
    /// </summary>
    public const double EtaP1Strand = 3.2;

    /// <summary>
    /// Design tensile strength at release, &#x192;ctd(t) = &#x3B1;ct &#xB7; &#x192;ctk,0.05(t) / &#x3B3;c.
    /// </summary>
    public static CalcValue<Pressure> DesignTensileStrengthAtRelease(
        Pressure f_ctm_t,
        double gamma_c,
        double alpha_ct)
    {
        // The expression is evaluated in MPa, so every stress in the chain is reported in
        // megapascals.
        Var f_ctm_t_value = Expr.Var(@"f_{\mathrm{ctm}}(t)", f_ctm_t, PressureUnit.MeganewtonPerSquareMeter) with
        {
            Label = "mean tensile strength at release",
        };

        // Table 3.1 takes the 5% fractile as 0.7·f_ctm. For example, f_ctm(t) = 2.9 MPa gives
        // f_ctk,0.05(t) = 2.03 MPa.
        StepExpr f_ctk_t_value = Expr.Step(
            @"f_{\mathrm{ctk,0.05}}(t)",
            new Const(0.7) * f_ctm_t_value,
            "Characteristic tensile strength at release",
            UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 Table 3.1",
        };

        SymbolDef symbol = @"f_{\mathrm{ctd}}(t)";

        Expr numerator = (Expr.Var("α_ct", alpha_ct) with { Label = "long-term tension factor" }) * f_ctk_t_value;

        // With α_ct = 1.0 and γ_c = 1.5, 2.03 MPa gives f_ctd(t) ≈ 1.35 MPa.
        Expr equation = numerator / (Expr.Var("γ_c", gamma_c) with { Label = "partial factor for concrete" });

        StepExpr f_ctd_t_value = Expr.Step(
            symbol,
            equation,
            "Design tensile strength at release",
            UnitConversion.Megapascals) with
        {
            EurocodeRef = ClauseCitation.Reference("3.1.6(2)P"),
        };

        return f_ctd_t_value.AsCalcValue<Pressure>();
    }

    /// <summary>
    /// Transmission-length lower and upper bounds of a strand, each carrying its Eq 8.16 working.
    /// <paramref name="release"/> selects the release type; when both are checked, the lower bound
    /// takes gradual release and the upper bound sudden release.
    /// </summary>
    /// <param name="bond">
    /// Bond condition of the strand, which sets the bond-condition coefficient of Eq 8.15.
    /// </param>
    /// <param name="layer">Optional subscript suffix on the reported symbols.</param>
    public static TransmissionLengths For(
        Length nominalStrandDiameter,
        CalcValue<Pressure> sigma_pm0,
        CalcValue<Pressure> f_ctd_t,
        StrandRelease release,
        StrandBondCondition bond,
        string? layer)
    {
        // A null layer leaves the symbol unsuffixed. Otherwise the layer becomes a subscript
        // suffix, which keeps several layers' steps apart in the report.
        SymbolDef LPt([NaturalNotation] string symbol) => layer is null
            ? SymbolDef.Natural(symbol)
            : SymbolDef.Natural(symbol).WithSubscriptSuffix(layer);
        // φ enters in metres, and l_pt is converted back to millimetres when its step is reported.
        Var phi = Expr.Var("ϕ", nominalStrandDiameter, LengthUnit.Meter) with
        {
            Label = "nominal strand diameter",
        };
        // Both bounds divide by this same step. For example, 3.2 · 1.0 · 1.35 = 4.32 MPa, or 3.02
        // MPa with poor bond (η_1 = 0.7).
        StepExpr f_bpt_value = Expr.Step(
            LPt(@"f_bpt"),
            Expr.Var("η_p1", EtaP1Strand) with { Label = "tendon type coefficient" }
            * Expr.Var("η_1", bond.Eta1) with { Label = "bond condition coefficient" }
            * f_ctd_t.Expr,
            "Bond stress at release",
            UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 Eq. 8.15",
            Annotation = bond.Citation,
            Explanation = bond.Explanation,
        };

        // Basic transmission length l_pt of Eq 8.16 under the given release-type coefficient α1.
        StepExpr Boundary(double alpha_1, ExprNote note) => (Expr.Step(
            LPt(@"l_pt"),
            Expr.Var("α_1", alpha_1) with { Label = "release type coefficient" }
            * Expr.Var("α_2", Alpha2Strand) with { Label = "strand type coefficient" }
            * phi * sigma_pm0.Expr / f_bpt_value,
            "Basic transmission length",
            UnitConversion.Metres_to_mm) with
        {
            EurocodeRef = "EC2 Eq. 8.16",
            Explanation = "3- and 7-wire strand: $\\alpha_2 = 0.19$.",
        }).Noted(note);

        // Basic transmission length with the release-type premise noted behind its glyph.
        StepExpr Premised(double alpha_1, string premise) =>
            Boundary(alpha_1, new ExprNote.BehindGlyph(premise + " 3- and 7-wire strand: $\\alpha_2 = 0.19$."));

        // A single release type gives both bounds the same basic transmission length.
        static (StepExpr, StepExpr) Same(StepExpr l_pt) => (l_pt, l_pt);

        SymbolDef l_pt1 = LPt("l_pt1");
        SymbolDef l_pt2 = LPt("l_pt2");

        // Under Both, the smaller α1 goes to the lower bound and the larger to the upper, so the
        // bounds bracket either release. The switch has no default arm, so a value outside the
        // three cases throws SwitchExpressionException.
        var (l_pt1Basic, l_pt2Basic) = release switch
        {
            StrandRelease.NotStated => (
                Boundary(Alpha1GradualRelease, new ExprNote.Surface("Both checked: $l_{\\mathrm{pt1}}$ takes gradual release, $\\alpha_1 = 1.0$.")),
                Boundary(Alpha1SuddenRelease, new ExprNote.Surface("Both checked: $l_{\\mathrm{pt2}}$ takes sudden release, $\\alpha_1 = 1.25$."))),
            StrandRelease.Gradual => Same(Premised(Alpha1GradualRelease, "Gradual release: $\\alpha_1 = 1.0$.")),
            StrandRelease.Sudden => Same(Premised(Alpha1SuddenRelease, "Sudden release: $\\alpha_1 = 1.25$.")),
        };

        // With gradual release, φ = 12.5 mm, σ_pm0 = 1000 MPa and f_bpt = 4.32 MPa, l_pt = 0.19 ·
        // 12.5 · 1000 / 4.32 ≈ 549.8 mm, so l_pt1 ≈ 439.8 mm.
        StepExpr l_pt1Value = Expr.Step(l_pt1, new Const(0.8) * l_pt1Basic, "Lower design transmission length", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 Eq. 8.17",
        };

        // Sudden release gives l_pt ≈ 687.2 mm in the same example, so l_pt2 ≈ 824.7 mm.
        StepExpr l_pt2Value = Expr.Step(l_pt2, new Const(1.2) * l_pt2Basic, "Upper design transmission length", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 Eq. 8.18",
        };

        // The order is lower, then upper, matching the record's positional parameters.
        return new TransmissionLengths(l_pt1Value.AsCalcValue<Length>(), l_pt2Value.AsCalcValue<Length>());
    }

}

public sealed record TransmissionLengths(CalcValue<Length> Lower, CalcValue<Length> Upper);
