using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// The longitudinal shear between the web and the flanges of a T- or box-section, EC2
// §6.2.4.
//
// The shear flow across the flange zone gives the stress
//     v_Ed = ΔF_d / (h_f·Δx)                             (EC2 Eq. 6.20).
//
// Two cases. The flange takes no transverse reinforcement when
//     v_Ed ≤ k · f_ctd                                   (EC2 §6.2.4(6)).
//
// Beyond that, the transverse reinforcement carries the shear:
//     v_Rd,s = A_sf·f_yd·cot θ_f / (s_f·h_f)             (EC2 Eq. 6.21).
//
// The same shear is limited to the flange struts failing in compression:
//     v_Ed ≤ ν·f_cd / (cot θ_f + tan θ_f)                (EC2 Eq. 6.22).
//
// Where the bars also carry transverse bending, the shear counts only the area §6.2.4(5)
// leaves it.
public static class EC2WebFlangeShearCalculator
{
    private static readonly SymbolDef KFctdSymbol = new("k \\cdot f_{\\mathrm{ctd}}");

    /// <summary>
    /// This overload builds fresh terms on every call, so nothing is shared between stations.
    /// Callers that check many stations should build one WebFlangeShearTerms and use the internal
    /// overload.
    /// </summary>
    public static WebFlangeShearResult? Check(Expr longitudinalShearFlow, Length h_f, double cotThetaF, CotThetaFRange cotThetaFRange,
        double k, CalcValue<Pressure> f_ctd, double nu, Pressure f_cd, FlangeTransverseSteel? steel) =>
        Check(new WebFlangeShearTerms(k, f_ctd, nu, f_cd), longitudinalShearFlow, h_f, cotThetaF, cotThetaFRange, steel);

    // Checks one station against terms built once for the section. Without provided bars
    // and beyond the exemption there is no result.
    internal static WebFlangeShearResult? Check(WebFlangeShearTerms terms, Expr longitudinalShearFlow, Length h_f, double cotThetaF,
        CotThetaFRange cotThetaFRange, FlangeTransverseSteel? steel)
    {
        // Stations of equal thickness share one h_f leaf.
        var h_f_e = terms.Thickness(h_f);
        var v_Ed = (Expr.Step("v_Ed", longitudinalShearFlow / h_f_e, "Longitudinal shear stress between flange and web",
                UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 Eq. 6.20" }).AsCalcValue<Pressure>();
        var exemptionLimit = terms.ExemptionLimit;
        // A stress exactly at the limit counts as exempt.
        bool exempt = v_Ed.Megapascals <= exemptionLimit.Megapascals;

        if (steel is not { } provided)
        {
            // Without bars beyond the exemption there is nothing to check against, so callers must
            // handle null.
            if (!exempt)
                return null;
            // With no bars, the resistance is the exemption limit itself and there is no truss.
            return new ExemptWebFlangeShearResult(v_Ed, h_f, exemptionLimit, exemptionLimit,
                RatioCheck.For(v_Ed.Expr, exemptionLimit.Expr), null);
        }

        // The resistance always uses the clamped cotangent. The unclamped input is kept only to
        // flag an out-of-range angle below.
        double clamped = cotThetaFRange.Clamp(cotThetaF);
        var (cot, crushingLimit) = terms.Strut(clamped);
        var A_sf = Expr.Var("A_sf", provided.A_sf, AreaUnit.SquareMillimeter) with { Label = "transverse bar area" };
        var s_f = Expr.Var("s_f", provided.s_f, LengthUnit.Millimeter) with { Label = "transverse bar spacing" };
        var bending = provided.TransverseBending;
        // With bending, the counted area is per metre, so mm²/m · MPa / mm comes out a thousandth
        // of an MPa, hence the kPa-to-MPa conversion. This branch is never cached because the
        // bending demand can differ at each station.
        var steelLimit = bending is not null
            ? (Expr.Step("v_Rd,s", LeftForTheShear(A_sf, s_f, bending) * provided.f_yd.Expr * cot / h_f_e,
                    "Transverse reinforcement limit", UnitConversion.Kilopascals_to_MPa)
                with
            { EurocodeRef = "EC2 Eq. 6.21" }).AsCalcValue<Pressure>()
            : terms.PlainSteel(h_f, clamped, provided, () =>
                (Expr.Step("v_Rd,s", A_sf * provided.f_yd.Expr * cot / (s_f * h_f_e),
                        "Transverse reinforcement limit", UnitConversion.Megapascals)
                    with
                { EurocodeRef = "EC2 Eq. 6.21" }).AsCalcValue<Pressure>());
        bool outOfRange = !cotThetaFRange.Contains(cotThetaF);
        var governing = Expr.Min(steelLimit.Expr, crushingLimit.Expr);

        if (exempt)
        {
            // When exempt, bars can only raise the resistance: the greater of k·f_ctd and the
            // truss limit governs.
            var exemptResistance = (Expr.Step("v_Rd", Expr.Max(exemptionLimit.Expr, governing),
                    "Governing longitudinal shear resistance", UnitConversion.Megapascals)
                with
            {
                EurocodeRef = ClauseCitation.Reference("6.2.4(6)"),
                Annotation = "$v_{Ed}$ ≤ $k \\cdot f_{ctd}$, no transverse reinforcement needed"
            }).AsCalcValue<Pressure>();
            return new ExemptWebFlangeShearResult(v_Ed, h_f, exemptionLimit, exemptResistance,
                RatioCheck.For(v_Ed.Expr, exemptResistance.Expr),
                new FlangeBarsTruss(clamped, outOfRange, steelLimit, crushingLimit));
        }

        var resistance = (Expr.Step("v_Rd", governing, "Governing longitudinal shear resistance", UnitConversion.Megapascals)
            with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.4"),
            Annotation = "$v_{Ed} > k \\cdot f_{ctd}$, so the flange bars carry the shear"
        }).AsCalcValue<Pressure>();
        return new ReinforcedWebFlangeShearResult(v_Ed, h_f, exemptionLimit, clamped, outOfRange, steelLimit, crushingLimit,
            resistance, RatioCheck.For(v_Ed.Expr, resistance.Expr));
    }

    // The bar area per unit length the shear may count where the bars also carry the
    // transverse bending: min(a_prov, 2·(a_prov − A_s,req)), never below zero.
    private static StepExpr LeftForTheShear(Expr A_sf, Expr s_f, Expr bending)
    {
        var placed = Expr.Step("a_prov", A_sf / s_f, "Flange bar area placed",
            UnitConversion.SquareMillimetersPerMillimetre_to_SquareMillimetersPerMetre);
        // Example with a_prov = 500 mm²/m: A_s,req = 200 gives min(500, 600) = 500, A_s,req = 300
        // gives 400, and A_s,req ≥ 500 gives 0. Placed and bending must be in the same unit per
        // length.
        return Expr.Step("a_sf", Expr.Max(0d, Expr.Min(placed, 2d * (placed - bending))), "Flange bar area the shear may count",
                UnitConversion.SquareMillimetersPerMetre)
            with
        {
            EurocodeRef = ClauseCitation.Reference("6.2.4(5)"),
            Explanation = "The flange bars also tie the ledge. They hold the greater of the shear area and half of it plus the tie area, so the shear counts $\\min(a_{prov},\\ 2(a_{prov} - A_{s,req}))$."
        };
    }

    // The terms a flange zone's shear check assembles once per section instead of once
    // per station: the exemption limit depends only on the concrete and exemption factor,
    // the thickness leaf only on the flange thickness, and the strut terms only on the
    // clamped cotangent. Check closes them over a station's longitudinal shear flow and
    // provided steel.
    internal sealed class WebFlangeShearTerms
    {
        // Memoized on each param: a section's stations name a handful of distinct
        // thicknesses and angles, so each term evaluates once per param.
        private readonly Dictionary<Length, Var> _thickness = new();
        /// <summary>
        /// Keyed on the exact clamped double, so angles that differ by rounding are built
        /// separately.
        /// </summary>
        private readonly Dictionary<double, (Var Cot, CalcValue<Pressure> Limit)> _struts = new();
        /// <summary>
        /// The key leaves out the steel, and a hit is checked against it. A different steel at the
        /// same key replaces the entry, so only the last steel is kept.
        /// </summary>
        private readonly Dictionary<(Length H_f, double Clamped), (FlangeTransverseSteel Steel, CalcValue<Pressure> Limit)> _plainSteel = new();

        public WebFlangeShearTerms(double k, CalcValue<Pressure> f_ctd, double nu, Pressure f_cd)
        {
            this.k = k;
            this.f_ctd = f_ctd;
            this.nu = nu;
            this.f_cd = f_cd;
        }

        // The exemption of §6.2.4(6), v_Ed ≤ k·f_ctd: the factor a single Var times the
        // design tensile strength.
        private readonly double k;
        private readonly CalcValue<Pressure> f_ctd;
        private readonly double nu;
        private readonly Pressure f_cd;
        private CalcValue<Pressure>? _exemptionLimit;

        /// <summary>
        /// This is built lazily and at most once per terms instance, because it depends on neither
        /// thickness nor angle.
        /// </summary>
        public CalcValue<Pressure> ExemptionLimit => _exemptionLimit ??= BuildExemptionLimit();

        private CalcValue<Pressure> BuildExemptionLimit()
        {
            var kx = Expr.Var("k", k) with { Label = "flange exemption factor" };
            Expr raw = kx * f_ctd.Expr;
            var formula = Expr.Step(KFctdSymbol, raw, "Flange exemption limit", UnitConversion.Megapascals)
                with
            { EurocodeRef = ClauseCitation.Reference("6.2.4(6)") };
            return formula.AsCalcValue<Pressure>();
        }

        // The flange thickness the shear flow is spread over; a single Var per thickness.
        public Var Thickness(Length h_f) =>
            _thickness.TryGetValue(h_f, out var v) ? v : _thickness[h_f] = Expr.Var("h_f", h_f, LengthUnit.Millimeter) with { Label = "flange thickness" };

        // The flange strut at the clamped angle, Eq. 6.22: the cot term every transverse
        // reinforcement limit reads, with the strut-crushing limit. Memoized on the
        // clamped angle.
        public (Var Cot, CalcValue<Pressure> Limit) Strut(double clamped)
        {
            if (_struts.TryGetValue(clamped, out var hit))
                return hit;

            var cot = Expr.Var("\\cot\\theta_f", clamped) with { Label = "cotangent of the flange strut angle" };
            var nux = Expr.Var("ν", nu) with { Label = "strength reduction factor" };
            Var f_cdx = MaterialExprs.FcdLeaf(f_cd);
            // The denominator is cot + tan, and it is smallest at cot = 1. With ν = 0.5 and f_cd =
            // 20 MPa, the limit is 5 MPa at cot = 1 and 4 MPa at cot = 2.
            Expr raw = nux * f_cdx / (cot + 1 / cot);
            var limit = (Expr.Step("v_Rd,max", raw, "Flange strut-crushing limit", UnitConversion.Megapascals)
                with
            { EurocodeRef = "EC2 Eq. 6.22", Explanation = "$\\sin\\theta_{\\mathrm{f}}\\cos\\theta_{\\mathrm{f}} = 1/(\\cot\\theta_{\\mathrm{f}} + \\tan\\theta_{\\mathrm{f}})$" }).AsCalcValue<Pressure>();
            // The cot leaf is cached alongside the limit, so every steel limit at this angle reads
            // the same Var.
            _struts[clamped] = (cot, limit);
            return (cot, limit);
        }

        // A plain-steel flange's limit at the clamped angle: stations repeating the same
        // thickness, angle and steel reuse one limit. build runs only on a miss.
        public CalcValue<Pressure> PlainSteel(Length h_f, double clamped, FlangeTransverseSteel provided,
            Func<CalcValue<Pressure>> build)
        {
            // Area and spacing compare by value, and f_yd by Equals on the CalcValue.
            if (_plainSteel.TryGetValue((h_f, clamped), out var hit)
                && hit.Steel.A_sf == provided.A_sf
                && hit.Steel.s_f == provided.s_f
                && hit.Steel.f_yd.Equals(provided.f_yd))
                return hit.Limit;

            var built = build();
            _plainSteel[(h_f, clamped)] = (provided, built);
            return built;
        }
    }
}

// The transverse bars the flange carries: their area A_sf at spacing s_f along the member,
// with design yield strength f_yd.
public readonly record struct FlangeTransverseSteel(Area A_sf, Length s_f, CalcValue<Pressure> f_yd)
{
    // The bar area per unit length the transverse bending needs. When set, the shear
    // counts only the area §6.2.4(5) leaves it.
    public Expr? TransverseBending { get; init; }
}
