using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The engine's torsion-capacity entry points, reached without constructing a
/// <see cref="EC2ShearAndTorsionChecker"/>.
/// </summary>
public static class EC2TorsionEstimator
{
    public const double PruneMargin = 0.12;

    /// <summary>
    /// The torsion capacity of the bare outer link cage: the crushing capacity through <see cref="TorsionCrushing"/>
    /// and the cracking capacity 2 · f_ctd · Ak · t_ef.
    /// Null where the inputs are not positive, prestress acts, or the axial compression stress reaches f_cd.
    /// </summary>
    public static TorsionEstimate? EstimateTorsionCapacity(TorsionEstimateInputs x)
    {
        // The positivity check runs first so the division by Ac below cannot divide by zero; N_Ed
        // is not checked and may have either sign.
        if (!IsWellFormed(x) || x.CarriesPrestress) return null;
        // Axial compression stress of the concrete, positive in compression.
        double comp = -x.N_Ed_N / x.Ac_mm2;
        // Tension gives a negative stress and always passes this check.
        if (comp >= x.Fcd_MPa) return null;

        double fcd = x.Fcd_MPa;
        double cotTheta = x.CotTheta;
        var alpha = new Const(EC2Formulas.alpha_cw(comp, fcd), Unit: null);
        var fcdC = new Const(fcd, Unit: null);
        var cotC = new Const(cotTheta, Unit: null);
        TorsionCrushing.SharedLeaves leaves = x.Crushing.LeavesFor(
            Pressure.FromMegapascals(x.Fck_MPa), alpha, fcdC, cotC, x.WallSteel, x.GammaS);
        // T_Rdmax from the crushing closed form; T_Rdc = 2·f_ctd·Ak·t_ef.
        NamedExpr T_Rdmax = x.Crushing.T_Rdmax(SymbolDef.Natural("T_Rd,max"), new Const(x.CrushingAkTef_mm3, Unit: null),
            new Const(1.0, Unit: null), leaves);
        // MPa · mm³ is N·mm, hence the division by 1000 for N·m: f_ctd 1.2 and Ak · t_ef 2.0e7
        // give 4.8e7 N·mm, or 48 kN·m.
        double akt = 2.0 * x.Fctd_MPa * x.CrackingAkTef_mm3;
        return new TorsionEstimate(T_Rdmax.AsCalcValue<Torque>(), Torque.FromNewtonMeters(akt / 1000.0));
    }

    /// <summary>
    /// The torsion resistance of one outer link leg, through the same
    /// <see cref="TorsionReinforcement.LinkResistance"/> formula the engine uses, with the sub-section's own Ak and t_ef.
    /// </summary>
    public static Torque LinkResistance(TorsionReinforcement reinforcement, TorsionSubSectionGeometry sub, double cotTheta,
        OuterLinkLeg leg, double gamma_s) => reinforcement.LinkResistance(
        SymbolDef.Natural("T_Rd,s"), sub.A_k.Expr, sub.t_ef.Expr,
        Expr.Var(@"\cot\theta", cotTheta) with { Label = "cotangent of the strut angle" }, leg, gamma_s).AsCalcValue<Torque>();

    /// <summary>
    /// Every bound is strict, so zero fails, and so does NaN since any comparison with it is false.
    /// </summary>
    private static bool IsWellFormed(TorsionEstimateInputs x) =>
        x.CrushingAkTef_mm3 > 0
        && x.CrackingAkTef_mm3 > 0
        && x.Ac_mm2 > 0
        && x.Fck_MPa > 0
        && x.Fcd_MPa > 0
        && x.Fctd_MPa > 0
        && x.CotTheta > 0;
}
