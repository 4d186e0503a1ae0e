using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Pure-function EN 1992-1-1 crack width primitives. Every method cites the relevant
/// snippet annotation. No mutation — state passes through parameters.
/// </summary>
public static class EC2CrackWidthCalculator
{
    // k₁ bond coefficients (7.3.4(3)). NA-agnostic structural constants.
    /// <summary>k₁ coefficient for high-bond reinforcement  EN 1992-1-1 §7.3.4(3)</summary>
    public const double K1HighBond = 0.8;

    /// <summary>k₁ coefficient for plain (effectively plain) rebar  EN 1992-1-1 §7.3.4(3)</summary>
    public const double K1EffectivelyPlain = 1.6;

    /// <summary>k₁ profiled, BBK 04 eurocode line   k₁ = 1.2</summary>
    public const double K1ProfiledBbk04 = 1.2;

    /// <summary>
    /// Crack width w_k = srmax × (εsm − εcm).                              EN 1992-1-1 §7.3.4
    /// </summary>
    public static double wk(
        double sr_max_mm, double eps_sm_eps_cm)
        => sr_max_mm * eps_sm_eps_cm;

    // ──────────────────────────────────────────────── srmax ───────────────

    /// <summary>
    /// Max crack spacing — close-range (theta = 0).                      EN 1992-1-1 §7.3.4(4)
    /// srmax,y = k₃·c + k₁·k₂·k₄·φ / ρp,eff
    /// </summary>
    public static double sr_max_close(
        double c_mm,
        double phi_mm,
        double rho_p_eff,
        double k1,
        double k2,
        double k3 = 3.4,
        double k4 = 0.425)
    {
        // The 0.001 floor keeps φ/ρ finite when ρp,eff is zero or negative, which rho_p_eff
        // returns for an empty Ac,eff; ρ = 0 gives φ/0.001 = 1000·φ.
        double rho = Math.Max(rho_p_eff, 0.001);
        // Example: c = 30, φ = 16, ρ = 0.02, k1 = 0.8, k2 = 0.5 gives 3.4·30 +
        // 0.8·0.5·0.425·16/0.02 = 102 + 136 = 238 mm.
        return k3 * c_mm + k1 * k2 * k4 * phi_mm / rho;
    }

    /// <summary>
    /// Max crack spacing — far-range (theta=0).                          EN 1992-1-1 §7.3.4(5)
    /// srmax,z = 1.3·(h − x)
    /// </summary>
    public static double sr_max_far(
        double h_mm, double x_mm)
        => 1.3 * (h_mm - x_mm);

    /// <summary>
    /// Max crack spacing for cracks at an angle θ to the reinforcement.
    /// 1 / ((cos θ / srmax,y) + (sin θ / srmax,z))
    /// </summary>
    public static double sr_max_theta(
        double sr_max_y_mm,
        double sr_max_z_mm,
        double theta_rad)
        => 1.0 / ((Math.Cos(theta_rad) / sr_max_y_mm)
        + (Math.Sin(theta_rad) / sr_max_z_mm));

    /// <summary>
    /// Bar spacing limit.                                                 EN 1992-1-1 §7.3.4(3)
    /// w = 5·(c + φ/2)
    /// </summary>
    public static double w_spacing(
        double c_mm,
        double phi_mm)
        => 5.0 * (c_mm + (phi_mm / 2.0));

    // ──────────────────────────────────────────────── εsm/εcm ─────────

    /// <summary>
    /// Mean strain difference.                                            EN 1992-1-1 §7.3.4(2)
    /// εsm − εcm = max[(σs − kt·(fct,eff/ρp)·(1+α·ρp)) / Es, 0.6·σs/Es]
    /// </summary>
    public static double eps_sm_eps_cm(
        double sigma_s_MPa,
        double alpha_e,
        double rho_p_eff,
        double kt,
        double fct_eff_MPa,
        double Es_MPa)
    {
        // Same ρ floor as sr_max_close, so spacing and strain use the same ρ.
        double rho = Math.Max(rho_p_eff, 0.001);
        double term = kt * fct_eff_MPa / rho * (1.0 + alpha_e * rho);
        // Math.Abs makes a negative σs give the same strain as the matching positive one.
        double v1 = (Math.Abs(sigma_s_MPa) - term) / Es_MPa;
        double v2 = 0.6 * Math.Abs(sigma_s_MPa) / Es_MPa;
        // The 0.6·σs/Es lower bound governs when the bond term is large. Example: σs = 200, Es =
        // 200000, kt = 0.4, fct = 2.9, ρ = 0.02, αe = 6.67 gives term ≈ 65.7, v1 ≈ 0.000671 and v2
        // = 0.0006, so the result is 0.000671.
        return Math.Max(v1, v2);
    }

    /// <summary>
    /// End-restraint εsm − εcm.
    /// = 0.5·α·kc·k·fct,eff·(1 + 1/(α·ρ)) / Es
    /// </summary>
    public static double eps_sm_eps_cm_restraint_end(
        double alpha_e,
        double rho,
        double kc,
        double k,
        double fct_eff_MPa,
        double Es_MPa)
    {
        // The floor guards only ρ; αe must be non-zero or 1/(αe·r) is infinite.
        double r = Math.Max(rho, 0.001);
        return 0.5 * alpha_e * kc * k * fct_eff_MPa
            * (1.0 + 1.0 / (alpha_e * r)) / Es_MPa;
    }

    // ──────────────────────────────────────────────── σs,all ──────────

    /// <summary>
    /// Allowable σs under end restraint.
    /// σs,all = 2·Es·(wmax / srmax) / (1 + α·ρ)
    /// </summary>
    public static double sigma_s_allowed_restraint_end(
        double w_max_mm,
        double sr_max_mm,
        double rho,
        double alpha_e,
        double Es_MPa)
    {
        // ρ is used as given, without the 0.001 floor; sr_max_mm must be non-zero.
        return 2 * Es_MPa * (w_max_mm / sr_max_mm) / (1 + alpha_e * rho);
    }

    /// <summary>
    /// Allowable σs for a crack width limit.                             EN 1992-1-1 §7.3.4(2)
    /// Min of two bounds.
    /// </summary>
    public static double sigma_s_allowed(
        double w_max_mm,
        double sr_max_mm,
        double kt,
        double fct_eff_MPa,
        double rho_p_eff,
        double alpha_e,
        double Es_MPa)
    {
        // Same ρ floor as eps_sm_eps_cm, so this inverts that formula on the same ρ.
        double rho = Math.Max(rho_p_eff, 0.001);
        double strainRatio = w_max_mm / sr_max_mm;
        double bondTerm = kt * fct_eff_MPa / rho * (1.0 + alpha_e * rho);
        // Solves the first strain branch for σs: Es·w/sr plus the bond term.
        double v1 = Es_MPa * strainRatio + bondTerm;
        // Solves the 0.6·σs/Es branch for σs.
        double v2 = Es_MPa * strainRatio / 0.6;
        // The strain is the larger of two branches, so the allowable stress is the smaller of
        // their inverses. Example: w = 0.3, sr = 238, Es = 200000 and bond term 65.7 give v1 ≈
        // 252.1 + 65.7 = 317.8 and v2 ≈ 420.2, so 317.8 MPa.
        return Math.Min(v1, v2);
    }

    // ──────────────────────────────────────────────── As,min  ─────────

    /// <summary>
    /// Min reinforcement — normal rebar.                                 EN 1992-1-1 §7.3.2(2) (7.1)<br/>
    /// As,min = kc·k·fct,eff·Act / σs
    /// </summary>
    public static double As_min(
        double Act_mm2,
        double sigma_s_MPa,
        double fct_eff_MPa,
        double k,
        double kc)
        => (kc * k * fct_eff_MPa * Act_mm2) / sigma_s_MPa;

    /// <summary>
    /// Min reinforcement — combined with prestress.                       EN 1992-1-1 §7.3.2(3)<br/>
    /// As,min = (kc·k·fct,eff·Act − ξ₁·Ap·Δσp) / σs
    /// </summary>
    public static double As_min_p(
        double Act_mm2,
        double sigma_s_MPa,
        double fct_eff_MPa,
        double k,
        double kc,
        double Ap_mm2,
        double phi_s_mm,
        double phi_p_mm,
        double xi,
        double delta_sigma_MPa)
    {
        // A phi_s_mm of zero or less makes xi1 return sqrt(ξ) and ignore the diameters.
        double xi1 = EC2CrackWidthCalculator.xi1(xi, phi_p_mm, phi_s_mm);

        // The prestress term is subtracted. When it exceeds the cracking force, the numerator and
        // the result go negative and are not clamped.
        double numerator = (kc * k * fct_eff_MPa * Act_mm2)
            - (xi1 * Ap_mm2 * delta_sigma_MPa);
        // sigma_s_MPa must be non-zero.
        return numerator / sigma_s_MPa;
    }

    // ──────────────────────────────────────────────── coefficients ────

    /// <summary>
    /// k-coefficient — member size effect.                                EN 1992-1-1 §7.3.2(2) snippet table
    /// h ≤ 300 → 1.0,  h ≥ 800 → 0.65,  linear in between.
    /// </summary>
    public static double k_size(double h_mm)
        => h_mm <= 300 ? 1.0 : h_mm >= 800 ? 0.65 : 1.0 - 0.35 * (h_mm - 300) / 500;

    /// <summary>
    /// kc for pure tension.                                               EN 1992-1-1 §7.3.2(2) snippet table
    /// </summary>
    public static double kc_tension()
        => 1.0;

    /// <summary>
    /// kc rectangular section bending.                                    EN 1992-1-1 §7.3.2(2) snippet formula
    /// kc = 0.4 · [1 − σc / (k₁·(h/h*)·fct,eff)]   range 0 … 1
    /// </summary>
    public static double kc_rect(
        double h_mm, double b_mm, double fct_eff_MPa, double NEd_N)
    {
        // h* is capped at 1000 mm, so h/h* is 1 up to h = 1000 and larger only beyond.
        double hStar = Math.Min(h_mm, 1000);
        double sigmaCMax = NEd_N / (b_mm * h_mm);

        // k1coef per snippet table
        double k1coef = (sigmaCMax >= 0) ? 1.5 : (2 * hStar) / (3 * h_mm);

        // The clamp keeps kc within 0…1. Zero axial force gives 0.4, and large stresses of either
        // sign reach a bound.
        return Math.Clamp(
            0.4 * (1 - sigmaCMax / (k1coef * (h_mm / hStar) * fct_eff_MPa)),
            0.0, 1.0);
    }

    /// <summary>
    /// kc for flanges.                                                    EN 1992-1-1 §7.3.2(2) snippet formula
    /// kc = max[0.9·Fcr / (Act·fct,eff), 0.5]
    /// </summary>
    public static double kc_flanges(
        double Fcr_kN,
        double Act_mm2,
        double fct_eff_MPa)
        => Math.Max(
            (0.9 * Fcr_kN * 1000.0) / (Act_mm2 * fct_eff_MPa),
            0.5);

    /// <summary>
    /// k₁ bond coefficient by bar surface.                                EN 1992-1-1 §7.3.4(3)
    /// </summary>
    public static double k1_bond(
        BondCondition bond)
        => bond.Surface switch
        {
            BondType.HighBond => K1HighBond,
            BondType.Profiled => K1Profiled(bond.ProfiledSource),
            BondType.Plain => K1EffectivelyPlain,
            _ => throw new SwitchExpressionException(bond.Surface),
        };

    /// <summary>
    /// k₁ coefficient for profiled bars by source.
    /// </summary>
    public static double K1Profiled(
        ProfiledBarBondSource source)
        => source switch
        {
            ProfiledBarBondSource.Bbk04 => K1ProfiledBbk04,
            ProfiledBarBondSource.En1992 => K1EffectivelyPlain,
            _ => throw new SwitchExpressionException(source)
        };

    /// <summary>
    /// k₂ coefficient — strain-distribution shape adjustment factor.                               EN 1992-1-1 §7.3.4(3)<br />
    /// k₂ = (1 + εratio) / 2
    /// </summary>
    public static double k2_strain(double eps_ratio)
        => (1.0 + eps_ratio) / 2.0;

    /// <summary>
    /// kt coefficient.                                                    EN 1992-1-1 §7.3.4(2)
    /// </summary>
    public static double kt_duration(LoadDuration duration)
        => duration switch
        {
            LoadDuration.ShortTerm => 0.6,
            LoadDuration.LongTerm => 0.4,
            _ => throw new SwitchExpressionException(duration),
        };

    /// <summary>
    /// Modular ratio.
    /// αe = Es / Ecm
    /// </summary>
    public static double alpha_e(double Es_MPa, double Ecm_MPa)
        => Es_MPa / Ecm_MPa;

    /// <summary>
    /// Effective reinforcement ratio.                                     EN 1992-1-1 §7.3.4(2)<br />
    /// ρp,eff = (As + ξ₁·Ap) / Ac,eff
    /// </summary>
    public static double rho_p_eff(
        double As_mm2, double xi1, double Ap_mm2, double AcEff_mm2)
    {
        // An empty or negative Ac,eff returns 0 rather than dividing; the callers above then apply
        // their 0.001 floor.
        if (AcEff_mm2 <= 0) return 0;
        return (As_mm2 + (xi1 * Ap_mm2)) / AcEff_mm2;
    }

    // ──────────────────────────────────────────────── ξ / ξ₁ / φeq / hc,eff ─

    /// <summary>
    /// Bond coefficient ξ for prestressing strands.
    /// Pre-tensioned: 0.6. Post-tensioned: fck ≤ 50 → 0.5, fck ≥ 70 → 0.25, linear in between.
    /// </summary>
    public static double xi_bond_strands(
        bool preTensioned, double fck_MPa)
    {
        // Pre-tensioned strands ignore fck.
        if (preTensioned) return 0.6;

        // post-tensioned: ≤50 → 0.5;  ≥70 → 0.25;  linear in between
        if (fck_MPa <= 50.0) return 0.5;
        if (fck_MPa >= 70.0) return 0.25;
        // Linear interpolation, for example fck = 60 gives 0.5 − 0.125 = 0.375.
        return 0.5 + (-0.25 * (fck_MPa - 50.0) / 20.0);
    }

    /// <summary>
    /// ξ1 = sqrt(ξ·φs / φp)                                              EN 1992-1-1 §6.8.2 (6.64)
    /// </summary>
    public static double xi1(double xi, double phi_p_mm, double phi_s_mm)
        => (phi_s_mm > 0) ? Math.Sqrt(xi * phi_s_mm / phi_p_mm) : Math.Sqrt(xi);

    /// <summary>
    /// Equivalent diameter φeq = (Σ n·φ²) / (Σ n·φ)                     EN 1992-1-1 §7.3.4(3) (7.12)
    /// </summary>
    public static double phi_eq(int n1, int n2,
        double phi1_mm, double phi2_mm)
    {
        // A group with zero count drops out. Example: 4φ16 + 2φ12 gives s1 = 1024 + 288 = 1312 and
        // s2 = 64 + 24 = 88, so φeq ≈ 14.9 mm.
        double s1 = (n1 * phi1_mm * phi1_mm) + (n2 * phi2_mm * phi2_mm);
        double s2 = (n1 * phi1_mm) + (n2 * phi2_mm);
        // No bars returns 0 instead of 0/0.
        return s2 > 0 ? s1 / s2 : 0;
    }

    /// <summary>
    /// Effective tension zone height hc,eff = min{2.5·(h−d), (h−x)/3, h/2}.  EN 1992-1-1 §7.3.2(3)
    /// </summary>
    public static double hc_eff(
        double h_mm, double d_mm, double x_mm)
        => Math.Min(Math.Min(2.5 * (h_mm - d_mm), (h_mm - x_mm) / 3.0), h_mm / 2.0);
}
