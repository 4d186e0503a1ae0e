/*
 * Builds end-restraint crack-width results for an early-age and a long-term episode. Each public
 * entry point picks an effective tensile strength expression and a spacing factor k1 by restraint
 * methodology, then hands them to BuildEpisode. BuildEpisode assembles the EN 1992-3 Eq. M.1
 * strain difference and the restrained-face crack spacing s_rm, forms w_k = s_rm·(εsm − εcm), and
 * checks it against the allowable width. Only the early-age path can supply a CIRIA onset, and
 * only that onset can turn the result into an uncracked zero width.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static class SlsRestraintCrackWidthCalculator
{
    /// <summary>
    /// Early-age end-restraint episode. The effective tensile strength is read at <paramref name="t_days" /> and the spacing
    /// factor k1 follows the restraint methodology; under CIRIA C766 the early-age onset decides whether the section cracks.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildEndRestraintEarlyAge(
        EndRestraintLayout layout,
        IEurocode2NationalAnnex na,
        EndRestraintBasis basis,
        double alphaE,
        double fctm28_MPa,
        double sCement,
        double t_days)
    {
        // Under both methodologies the effective tensile strength is evaluated at age t_days from
        // the 28-day mean strength and the cement factor sCement; C766 uses its own
        // restrained-strength form.
        var fctEff = basis.Methodology switch
        {
            RestraintMethodology.En1992_3 => CrackingEpisodeExprs.FctEffAtAge(fctm28_MPa, sCement, t_days),
            RestraintMethodology.CiriaC766 => CrackingEpisodeExprs.CiriaFctREffAtAge(fctm28_MPa, sCement, t_days)
        };
        
        var k1 = basis.Methodology switch
        {
            RestraintMethodology.En1992_3 => CrackSpacingK1.BarSurface,
            RestraintMethodology.CiriaC766 => CrackSpacingK1.CiriaEarlyAge
        };
        
        // An onset exists only when the basis is the Ciria subtype; any other basis yields null,
        // so BuildEpisode never tests for cracking.
        var onset = basis switch {
            EndRestraintBasis.Ciria ci => ci.EarlyAgeOnset,
            _ => default(CiriaEndOnset?)
        };

        return BuildEpisode(layout, na, alphaE, fctEff, onset, k1);
    }

    /// <summary>
    /// Long term. Under C766 the spacing factor follows the early-age outcome; under EN 1992-3 it is the bar-surface factor.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildEndRestraintLongTerm(
        EndRestraintLayout layout,
        IEurocode2NationalAnnex na,
        LongTermSpacingBasis basis,
        double alphaE,
        double fctm28_MPa)
    {
        var fctEff = basis.Methodology switch
        {
            RestraintMethodology.En1992_3 => CrackingEpisodeExprs.FctEffLongTerm(fctm28_MPa),
            RestraintMethodology.CiriaC766 => CrackingEpisodeExprs.CiriaFctREffLongTerm(fctm28_MPa)
        };

        // The long-term k1 is chosen by the basis subtype rather than by Methodology, because the
        // C766 factor needs the early-age outcome carried by that subtype.
        var k1 = basis switch
        {
            LongTermSpacingBasis.En =>CrackSpacingK1.BarSurface,
            LongTermSpacingBasis.Ciria cc => CrackSpacingK1.CiriaLongTerm(cc.EarlyAgeOutcome)
        };

        // Passing a default onset means a long-term episode always takes the cracked path and is
        // reported as cracked.
        return BuildEpisode(layout, na, alphaE, fctEff, default, k1);
    }

    private static SlsRestraintCrackWidthEpisodeResult BuildEpisode(
        EndRestraintLayout layout,
        IEurocode2NationalAnnex na,
        double alphaE,
        Expr fctEff,
        CiriaEndOnset? onset,
        CrackSpacingK1 k1)
    {
        // This shared constant 1 supplies both ones in the (1 + 1/(α_e·ρ)) bracket of Eq. M.1.
        var k_1ConstExpr = new Const(1.0);
        
        // ModularRatio = α_e variable
        var alpha_e_ModularRatioVarExpr = Expr.Var("α_e", alphaE) with
        {
            Label = "modular ratio"
        };

        // ReinfRatio = ρ: clamped leaf expression
        Expr rho_ReinfRatioLeafExpr = CrackSpacingExprs.ClampedRhoLeaf("ρ", "reinforcement ratio", layout.Rho, "Required because $\\rho$ divides EN 1992-3 Eq. M.1.");
        
        // KcForm = k_c variable
        var k_c_KcVarExpr = Expr.Var("k_c", EC2CrackWidthCalculator.kc_tension()) with
        {
            Label = "stress distribution coefficient"
        };
        
        // SizeFactor = k variable, annotated with the national annex resolution
        var k_SizeFactorVarExpr = Expr.Var("k", layout.K_size) with
        {
            Label = "size factor",
            Annotation = CrackControlSizeFactor.ResolutionNote(na)
        };
        
        // SteelElasticity = E_s variable with the steel elastic modulus
        var E_s_SteelElasticityVarExpr = Expr.Var("E_s", layout.Es_MPa, "MPa") with
        {
            Label = "steel elastic modulus"
        };

        // εsm − εcm = 0.5 * α_e * k_c * k * f_ct,eff * (1 + 1/(α_e * ρ)) / E_s: Step expression
        var w_r_maxStepExpr = Expr.Step(
            new SymbolDef("(\\varepsilon_{\\mathrm{sm}} - \\varepsilon_{\\mathrm{cm}})", null, true),
            new Const(0.5) * alpha_e_ModularRatioVarExpr * k_c_KcVarExpr * k_SizeFactorVarExpr * fctEff *
            (k_1ConstExpr + k_1ConstExpr / (alpha_e_ModularRatioVarExpr * rho_ReinfRatioLeafExpr)) /
            E_s_SteelElasticityVarExpr,
            "End-restraint strain difference (crack-formation form; independent of the imposed-strain magnitude)",
            UnitConversion.Dimensionless) with
            {
                EurocodeRef  = "EN 1992-3 Eq. M.1",
                Display = RatioDisplay.None
            };

        // s_rm: crack spacing for the restrained faces
        var s_rm_SpacingExpr = CrackSpacingExprs.BuildForRestrainedFace(na, layout.Faces, layout.H_mm, layout.X_mm, k1);

        // w_max: allowable crack width
        var w_r_maxAllowablexprLeafExpr = layout.WMax.ToExpr();

        // With an onset, cracking is decided by comparing the restraint strain with the ultimate
        // tensile strain. Without one, the width is always computed.
        if (onset is { } o)
        {
            // The test is strict, so a restraint strain exactly equal to ε_ctu counts as
            // uncracked.
            var cracked = o.EpsR > o.EpsCtu;
            // Strains are scaled by 1e6 to µε and formatted with the invariant culture. For
            // example, εr = 1.2e-4 and εctu = 1.0e-4 give "120 µε; 100 µε; ratio 1.20", which is
            // the cracked case.
            var trace = FormattableString.Invariant(
                $"$\\varepsilon_r={o.EpsR*1e6:0.#}$ µε; $\\varepsilon_{{ctu}}={o.EpsCtu*1e6:0.#}$ µε; ratio {o.EpsR/o.EpsCtu:0.00}");
            
            if (!cracked)
            {
                // w_k = 0: Step expression
                var w_kZeroStepExpr = Expr.Step(
                    "w_k", new Const(0),
                    "Calculated restraint crack width",
                    UnitConversion.Millimeters,
                    1, 1) with
                    {
                        EurocodeRef = "C766 Eq. 3.3",
                        Annotation = $"Uncracked: {trace}; $w_k=0$ (C766 §3.2.1)."
                    };
                // The zero width is still checked against the allowable width so that a
                // utilization is reported. The final flag is false here and true on every other
                // return.
                return new (w_kZeroStepExpr.AsCalcValue<UnitsNet.Length>(), RatioCheck.For(w_kZeroStepExpr, w_r_maxAllowablexprLeafExpr), false);
            }

            // w_k = s_rm * (εsm − εcm): Step expression
            var w_kStepExprOnset = Expr.Step("w_k",
                    inner: s_rm_SpacingExpr * w_r_maxStepExpr,
                    "Calculated restraint crack width",
                    conversion: UnitConversion.Millimeters,
                    mandatoryDecimals: 1, optionalDecimals: 1) with
                    {
                        EurocodeRef = "EC2 Eq. 7.8",
                        Annotation = $"Cracked: {trace}; width follows the cracking force (C766 Eq. 3.12)."
                    };
            // The cracked onset path uses the same width product as the no-onset path, adding the
            // strain trace to the annotation. As an example, α_e = 6, ρ = 0.01, k_c = k = 1,
            // f_ct,eff = 3 MPa and E_s = 200000 MPa give 0.5·6·3·(1 + 1/0.06)/200000 ≈ 7.95e-4.
            // With s_rm = 200 mm this gives w_k ≈ 0.16 mm.
            return new SlsRestraintCrackWidthEpisodeResult(w_kStepExprOnset.AsCalcValue<UnitsNet.Length>(), RatioCheck.For(w_kStepExprOnset, w_r_maxAllowablexprLeafExpr), true);
        }
        
        // w_k = s_rm * (εsm − εcm): Step expression
        var w_kStepExpr =
            Expr.Step("w_k",
                s_rm_SpacingExpr * w_r_maxStepExpr,
                "Calculated restraint crack width",
                conversion: UnitConversion.Millimeters,
                mandatoryDecimals: 1, optionalDecimals: 1) with
                {
                    EurocodeRef = "EC2 Eq. 7.8"
                };
        // This is the path used by every long-term episode and by early-age episodes under EN
        // 1992-3.
        return new (w_kStepExpr.AsCalcValue<UnitsNet.Length>(), RatioCheck.For(w_kStepExpr, w_r_maxAllowablexprLeafExpr), true);
    }

    /// <summary>
    /// Units follow the suffixes: Es in MPa, and H and X in millimetres.
    /// </summary>
    public readonly record struct EndRestraintLayout(
        double Rho,
        double K_size,
        double Es_MPa,
        RestrainedFaces Faces,
        double H_mm,
        double X_mm,
        AllowableCrackWidth WMax);
}
