using System;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// <para><b>EN&#160;1992-3:2006 Annex&#160;M</b> &mdash; edge-restraint crack width, together with the C766 variant of the
/// same scenario.</para>
/// <para>
/// Each episode derives a crack-inducing strain <c>ε_cr</c>, compares the restrained strain with the tensile strain
/// capacity <c>ε_ctu</c> and, when cracked, multiplies <c>ε_cr</c> by the &sect;7.3.4 crack spacing <c>s_r,max</c>.
/// The resulting crack width is checked against <c>w_max</c>.
/// </para>
/// </summary>
public static class SlsEdgeRestraintCrackWidthCalculator
{
    /// <summary>
    /// Early-age (EN&#160;1992-3 Eq. M.3 factor): the free strain from <paramref name="t1_degC"/> and
    /// <paramref name="epsCa_magnitude"/> is scaled by <c>R_ax</c>. The crack spacing uses
    /// <see cref="CrackSpacingK1.BarSurface"/>, with <paramref name="fctEffEarly_MPa"/> supplied by the caller.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildEdgeEarlyAge(
        EdgeRestraintLayout layout,
        IEurocode2NationalAnnex na,
        double t1_degC,
        double epsCa_magnitude,
        double fctEffEarly_MPa,
        double EcmEarly_MPa)
    {
        Expr free = RestrainedFreeStrainExprs.En1992_3EarlyAge(t1_degC: t1_degC, epsCa_magnitude: epsCa_magnitude);
        return BuildEpisode(
            Spacing(layout),
            na,
            EnCrackInducingStrain(layout.Factor, free, fctEffEarly_MPa, EcmEarly_MPa),
            CrackSpacingK1.BarSurface);
    }

    /// <summary>
    /// Long-term (EN&#160;1992-3): as the early-age path, with the free strain built from <paramref name="t1_degC"/>,
    /// <paramref name="t2_degC"/>, <c>ε_ca,∞</c> and <c>ε_cd,∞</c>. The crack spacing uses <see cref="CrackSpacingK1.BarSurface"/>.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildEdgeLongTerm(
        EdgeRestraintLayout layout,
        IEurocode2NationalAnnex na,
        double t1_degC,
        double t2_degC,
        Expr epsCaInf,
        Expr epsCdInf,
        double fctEffLong_MPa,
        double EcmLong_MPa)
    {
        Expr free = RestrainedFreeStrainExprs.En1992_3LongTerm(
            t1_degC: t1_degC,
            t2_degC: t2_degC,
            epsCaInf: epsCaInf,
            epsCdInf: epsCdInf);

        return BuildEpisode(
            Spacing(layout),
            na,
            EnCrackInducingStrain(layout.Factor, free, fctEffLong_MPa, EcmLong_MPa),
            CrackSpacingK1.BarSurface);
    }

    /// <summary>
    /// The EN and C766 layouts are both reduced to the same spacing record, so one BuildEpisode
    /// serves all four episodes.
    /// </summary>
    private static EdgeSpacingLayout Spacing(EdgeRestraintLayout l) => new(l.Faces, l.H_mm, l.X_mm, l.WMax);
    private static EdgeSpacingLayout Spacing(CiriaEdgeRestraintLayout l) => new(l.Faces, l.H_mm, l.X_mm, l.WMax);

    /// <summary>
    /// EN&#160;1992-3 (Eq.&nbsp;M.3 path): <c>ε_cr = R_ax · ε_free</c>, published as the checked, evaluable
    /// expression; the tensile strain capacity is <c>ε_ctu = f_ct,eff / E_cm</c>, and the cracked/uncracked dispatch
    /// is decided by the <c>ε_cr ≥ ε_ctu</c> comparison.
    /// </summary>
    private static EdgeCrackInducingStrain EnCrackInducingStrain(
        RestraintFactor.FigL1 factor, Expr ε_free, double fctEff_MPa, double Ecm_MPa)
    {
        // R_ax is taken from the Figure L.1 factor and enters the expression as a named variable,
        // so it shows up in the published working.
        Var rAx = Expr.Var("R_ax", factor.R) with { Label = "edge restraint factor" };
        var epsCrExpr = Expr.Step(
            symbol: "ε_cr",
            inner: rAx * ε_free,
            description: "Crack-inducing (restrained) strain",
            conversion: UnitConversion.Dimensionless) with
        {
            Display = RatioDisplay.PerMille,
            EurocodeRef = "EN 1992-3 Eq. M.3",
        };
        // The dispatch and the annotation use this evaluated value of the published expression, so
        // the reported ε_cr and the cracked decision cannot disagree.
        double restrained = epsCrExpr.Evaluate();
        // Both moduli are in MPa, so the ratio is a plain strain. For example, 2.9 / 33000 ≈
        // 0.088‰. An E_cm of zero gives infinity or NaN, and either one leads to the uncracked
        // branch.
        double epsCtu = fctEff_MPa / Ecm_MPa;
        // The invariant culture keeps the decimal point fixed whatever the host locale.
        // Multiplying by 1000 shows permille with one to three decimals, so 0.0000878 becomes
        // "0.088".
        string states = FormattableString.Invariant(
            $@"$R_{{ax}}\varepsilon_{{free}}={restrained * 1000:0.0##}$ permille; tensile strain capacity $\varepsilon_{{ctu}}={epsCtu * 1000:0.0##}$ permille");

        // Both annotations are built here, and BuildEpisode picks one once the cracked decision is
        // made.
        return new EdgeCrackInducingStrain(
            epsCrExpr,
            restrained,
            epsCtu,
            "EN 1992-3 Eq. M.3",
            $"Cracked: {states}; $w_k=s_{{r,max}}R_{{ax}}\\varepsilon_{{free}}$.",
            $"Uncracked: {states}; $w_k=0$.");
    }

    /// <summary>
    /// C766 Eq.&nbsp;3.6: <c>ε_cr = ε_r − 0.5·ε_ctu</c>, built by
    /// <see cref="CiriaRestrainedStrainExprs.CrackInducingStrain"/> (published as the checked <see cref="StepExpr"/>),
    /// with the same <c>ε_r ≥ ε_ctu</c> cracked decision.
    /// </summary>
    private static EdgeCrackInducingStrain CiriaCrackInducingStrain(StepExpr ε_r, StepExpr ε_ctu)
    {
        StepExpr epsCr = CiriaRestrainedStrainExprs.CrackInducingStrain(ε_r, ε_ctu);
        // The C766 cracked decision compares the restrained strain ε_r with ε_ctu, not ε_cr. For
        // example, ε_r = 0.20‰ and ε_ctu = 0.10‰ is cracked, with ε_cr = 0.20 − 0.05 = 0.15‰.
        double restrained = ε_r.Evaluate();
        double epsCtu = ε_ctu.Evaluate();
        // The same invariant permille formatting as the EN path, so both methods render their
        // strains alike.
        string states = FormattableString.Invariant($@"$\varepsilon_r={restrained * 1000:0.0##}$ permille; $\varepsilon_{{ctu}}={epsCtu * 1000:0.0##}$ permille");

        return new EdgeCrackInducingStrain(
            epsCr,
            restrained,
            epsCtu,
            "C766 Eq. 3.6",
            $"Cracked: {states}; $\\varepsilon_{{cr}}=\\varepsilon_r-0.5\\varepsilon_{{ctu}}$ (C766 Eq. 3.6).",
            $"Uncracked: {states}; $w_k=0$.");
    }

    /// <summary>
    /// Builds the episode: the &sect;7.3.4 crack spacing for the given <see cref="CrackSpacingK1"/>, the
    /// cracked/uncracked dispatch (<b>cracked iff the restrained strain ≥ ε_ctu</b>), and the crack width
    /// (<c>s_r,max·ε_cr</c> when cracked, <c>0</c> when uncracked), checked against <c>w_max</c> via
    /// <see cref="RatioCheck.For(Expr, VerificationExpr)"/>.
    /// </summary>
    private static SlsRestraintCrackWidthEpisodeResult BuildEpisode(
        EdgeSpacingLayout spacing,
        IEurocode2NationalAnnex na,
        EdgeCrackInducingStrain cis,
        CrackSpacingK1 k1)
    {
        StepExpr srMax = CrackSpacingExprs.BuildForRestrainedFace(
            na: na,
            faces: spacing.Faces,
            h_mm: spacing.H_mm,
            x_mm: spacing.X_mm,
            k1: k1);

        // w_max is turned into an expression once, so both branches check against the same
        // reference.
        NamedExpr wMax = spacing.WMax.ToExpr();

        // Written as a negated ">=" so that a NaN restrained strain or capacity (for example 0/0
        // when both f_ct,eff and E_cm are zero) takes the uncracked branch. Equality counts as
        // cracked.
        if (!(cis.RestrainedStrain >= cis.EpsCtu))
        {
            // Zero is still published as a w_k step, so the uncracked result carries an annotated
            // expression and a ratio check against w_max like the cracked one.
            var wkNoCrack =
                Expr.Step("w_k", new Const(0), "Calculated edge-restraint crack width", UnitConversion.Millimeters, 1, 1) with
                {
                    EurocodeRef = cis.WkEurocodeRef,
                    Annotation = cis.UncrackedAnnotation,
                };
            return new SlsRestraintCrackWidthEpisodeResult(wkNoCrack.AsCalcValue<Length>(), RatioCheck.For(wkNoCrack, wMax), Cracked: false);
        }

        // s_r,max in mm times the dimensionless ε_cr gives w_k in mm. For example, 300 mm × 0.15‰
        // = 0.045 mm.
        var wkCrack =
            Expr.Step("w_k", srMax * cis.EpsilonCr, "Calculated edge-restraint crack width", UnitConversion.Millimeters, 1, 1) with
            {
                EurocodeRef = cis.WkEurocodeRef,
                Annotation = cis.CrackedAnnotation,
            };

        return new SlsRestraintCrackWidthEpisodeResult(wkCrack.AsCalcValue<Length>(), RatioCheck.For(wkCrack, wMax), Cracked: true);
    }

    /// <summary>
    /// Factor is read only by the EN 1992-3 path. The other fields feed the crack spacing and the
    /// w_max check.
    /// </summary>
    public readonly record struct EdgeRestraintLayout(
        RestraintFactor.FigL1 Factor,
        RestrainedFaces Faces,
        double H_mm,
        double X_mm,
        AllowableCrackWidth WMax);

    /// <summary>
    /// Inputs for the C766 edge-restraint episodes: aggregate and sand type, restraint factors <c>R1/R2/R3</c>,
    /// and the crack-spacing inputs carried on to <see cref="EdgeSpacingLayout"/>.
    /// </summary>
    public readonly record struct CiriaEdgeRestraintLayout(
        AggregateType Aggregate,
        AggregateSand Sand,
        double R1,
        double R2,
        double R3,
        RestrainedFaces Faces,
        double H_mm,
        double X_mm,
        AllowableCrackWidth WMax);

    /// <summary>
    /// <b>C766 early-age edge-restraint crack width</b> &mdash; restrained strain with <c>R1</c>, early-age tensile
    /// strain capacity, crack-inducing strain per C766 Eq.&nbsp;3.6, and crack spacing with
    /// <see cref="CrackSpacingK1.CiriaEarlyAge"/>.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildCiriaEdgeEarlyAge(
        CiriaEdgeRestraintLayout layout,
        IEurocode2NationalAnnex na,
        double t1_degC,
        double epsCa3_magnitude,
        double fctm3_MPa,
        double EcmEn3_MPa)
    {
        StepExpr eps_r = CiriaRestrainedStrainExprs.RestrainedStrainEarlyAge(
            aggregate: layout.Aggregate,
            sand: layout.Sand,
            t1_degC: t1_degC,
            epsCa3_magnitude: epsCa3_magnitude,
            r1: layout.R1);

        StepExpr strainCapacity = CiriaRestrainedStrainExprs.TensileStrainCapacityEarlyAge(
            aggregate: layout.Aggregate,
            fctm3_MPa: fctm3_MPa,
            EcmEn3_MPa: EcmEn3_MPa);

        // The C766 episodes build ε_cr through Eq. 3.6, whereas the EN path uses R_ax·ε_free
        // directly as ε_cr.
        EdgeCrackInducingStrain epsCr = CiriaCrackInducingStrain(eps_r, strainCapacity);

        return BuildEpisode(Spacing(layout), na, epsCr, CrackSpacingK1.CiriaEarlyAge);
    }

    /// <summary>
    /// C766 long-term edge-restraint crack width: restrained strain with <c>R1/R2/R3</c>, long-term tensile strain
    /// capacity, and crack spacing whose <see cref="CrackSpacingK1"/> depends on the
    /// <see cref="EarlyAgeCrackingOutcome"/> of the early-age episode.
    /// </summary>
    public static SlsRestraintCrackWidthEpisodeResult BuildCiriaEdgeLongTerm(
        CiriaEdgeRestraintLayout layout,
        IEurocode2NationalAnnex na,
        double t1_degC,
        double t2_degC,
        double epsCa3_magnitude,
        double epsCa28_magnitude,
        Expr epsCd,
        double fctm28_MPa,
        double EcmEn28_MPa,
        EarlyAgeCrackingOutcome earlyAgeOutcome)
    {
        StepExpr eps_r = CiriaRestrainedStrainExprs.RestrainedStrainLongTerm(
            aggregate: layout.Aggregate,
            sand: layout.Sand,
            t1_degC: t1_degC,
            t2_degC: t2_degC,
            epsCa3_magnitude: epsCa3_magnitude,
            epsCa28_magnitude: epsCa28_magnitude,
            epsCd: epsCd,
            r1: layout.R1,
            r2: layout.R2,
            r3: layout.R3);

        StepExpr strainCapacity = CiriaRestrainedStrainExprs.TensileStrainCapacityLongTerm(
            aggregate: layout.Aggregate,
            fctm28_MPa: fctm28_MPa,
            EcmEn28_MPa: EcmEn28_MPa);

        EdgeCrackInducingStrain epsCr = CiriaCrackInducingStrain(eps_r, strainCapacity);
        // The long-term k1 depends on the early-age outcome, so the early-age episode has to be
        // settled before this one is built.
        CrackSpacingK1 k1 = CrackSpacingK1.CiriaLongTerm(earlyAgeOutcome);

        return BuildEpisode(Spacing(layout), na, epsCr, k1);
    }

    /// <summary>
    /// The &sect;7.3.4 spacing inputs shared by both edge scenarios (EN&#160;1992-3 and C766): restrained faces,
    /// the dimensions <paramref name="H_mm"/> and <paramref name="X_mm"/>, and the <see cref="AllowableCrackWidth"/>
    /// the crack width is checked against.
    /// </summary>
    private readonly record struct EdgeSpacingLayout(
        RestrainedFaces Faces,
        double H_mm,
        double X_mm,
        AllowableCrackWidth WMax);

    /// <summary>The crack-inducing strain <c>ε_cr</c> for an edge episode together with its checked expression and the
    /// annotations &mdash; built by the EC2 (Eq.&nbsp;M.3) and C766 (Eq.&nbsp;3.6) builders and consumed by <see cref="BuildEpisode"/>.</summary>
    private readonly record struct EdgeCrackInducingStrain(
        Expr EpsilonCr,
        double RestrainedStrain,
        double EpsCtu,
        string WkEurocodeRef,
        string CrackedAnnotation,
        string UncrackedAnnotation);
}
