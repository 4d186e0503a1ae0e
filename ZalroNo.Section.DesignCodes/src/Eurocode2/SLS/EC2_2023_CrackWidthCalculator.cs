/*
 * Static helpers that evaluate crack-control quantities for a reinforced concrete section: an
 * effective concrete modulus, a minimum reinforcement area, and a crack width built from a crack
 * spacing, a strain difference and a depth ratio. wk_cal is the composite path. It gets k_fl from
 * kfl and passes it to srm_cal for the spacing, takes the strain difference from epssm_epscm and
 * the depth ratio from k_1_r, then multiplies all three by kw. No state is shared, and lengths are
 * in mm, stresses in MPa and forces in N.
 */
using System;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static class EC2_2023_CrackWidthCalculator
{
    /// <summary>Effective modulus of the concrete, 1.05·E_cm / (1 + φ).</summary>
    public static double Ec_eff(double Ecm_MPa, double phi)
    {
        // The negated comparisons reject NaN as well as out-of-range values, because any
        // comparison with NaN is false.
        if (!(Ecm_MPa > 0.0)) throw new ArgumentOutOfRangeException(nameof(Ecm_MPa), Ecm_MPa, "E_cm must be positive.");
        if (!(phi >= 0.0)) throw new ArgumentOutOfRangeException(nameof(phi), phi, "φ must be non-negative.");
        return 1.05 * Ecm_MPa / (1.0 + phi);
    }

    #region 7.3.2(2) minimum reinforcement

    public static double As_min_y(double NEd_N, double b_mm, double h_mm, double fct_eff_MPa, double fyk_MPa)
    {
        if (double.IsNaN(NEd_N)) throw new ArgumentOutOfRangeException(nameof(NEd_N), NEd_N, "N_Ed must be a number.");
        if (!(fct_eff_MPa > 0.0)) throw new ArgumentOutOfRangeException(nameof(fct_eff_MPa), fct_eff_MPa, "f_ct,eff must be positive.");
        if (!(fyk_MPa > 0.0)) throw new ArgumentOutOfRangeException(nameof(fyk_MPa), fyk_MPa, "f_yk must be positive.");

        // kh checks b and h itself, so their positivity is enforced here even though it is not
        // tested above.
        double kh_=kh(b_mm, h_mm); 
        double cap = kh_ * fct_eff_MPa * b_mm * h_mm;
        double rawForce = 0.30 * NEd_N + 0.20 * cap;
        // The force is kept between 0 and half the cap. For example, kh 0.8, f_ct,eff 3, b 300 and
        // h 500 give cap 360000 N; with N_Ed 0 the force is 72000 N, and with f_yk 500 that is 144
        // mm². A negative enough N_Ed drives the result to 0.
        double capped = Math.Clamp(rawForce, 0.0, 0.5 * cap);
        return capped / fyk_MPa; // mm2
    }

    public static double kh(double b_mm, double h_mm)
    {
        if (!(b_mm > 0.0)) throw new ArgumentOutOfRangeException(nameof(b_mm), b_mm, "b must be positive.");
        if (!(h_mm > 0.0)) throw new ArgumentOutOfRangeException(nameof(h_mm), h_mm, "h must be positive.");
        // Linear in the lesser of b and h (in m): 0.8 up to 0.3 m, falling to a 0.5 floor at 0.8 m.
        double h = Math.Min(b_mm, h_mm) / 1000.0;
        // For example, b 600 and h 1000 give 0.6 m, so kh is 0.8 − 0.18 = 0.62; b 300 and h 500
        // give 0.3 m and stay at 0.8.
        return Math.Clamp(0.8 - 0.6 * (h - 0.3), 0.5, 0.8);
    }

    #endregion

    #region  7.3.4(4) wk Eq. 7.8

    /// <summary>
    /// Crack width w_{k,y} per Eq. 7.8.
    /// </summary>
    public static double wk_cal(
        double kw, double h_mm, double d_mm, double xg_mm,
        double hc_eff_mm, double c_mm, double kb, double phi_mm, double rho_eff, double x_mm, double sigma_s_MPa, double kt, double fct_eff_MPa, double alphae, double Es_MPa)
    {
        double xg = xg_mm;
        double hc_eff = hc_eff_mm;
        double c = c_mm;
        double phi = phi_mm;

        double kfl_=kfl(h_mm, xg, hc_eff);

        // Srm,y — Eq. 7.11
        double Srm_y = srm_cal(c, kfl_, kb, phi, rho_eff, kw, h_mm, x_mm);

        // EC2's formula for epssm − eps_cm
        double eps_m_eps_cm = epssm_epscm(sigma_s_MPa, kt, fct_eff_MPa, rho_eff, alphae, Es_MPa);

        // k_(1/r) = (h−x)/(h−x−a_y), a_y = h − d
        double k_1_r_ = k_1_r(h_mm, x_mm, h_mm - d_mm); 

        // srm_cal caps the spacing at 1.3(h−x)/kw, so kw times the spacing never exceeds 1.3(h−x).
        return kw*k_1_r_ * Srm_y * eps_m_eps_cm;
    }

    public static double srm_cal(
        double c_mm, double kfl_, double kb, double phi_mm, double rho_eff,double kw, double h_mm, double x_mm)
    {
        if (!(x_mm < h_mm)) throw new ArgumentOutOfRangeException(nameof(x_mm), x_mm, "x must be less than h.");

        // Flooring ρ_eff at 0.001 keeps the division finite when ρ_eff is zero or negative.
        double rhoSafe = Math.Max(rho_eff, 0.001);
        double formStress = 1.5 * c_mm + kfl_ * kb * phi_mm / (7.2 * rhoSafe);
        double compCap = (1.3 / kw) * (h_mm - x_mm);
        return Math.Min(formStress,compCap);
    }

    public static double epssm_epscm(
        double sigma_s_MPa, double kt, double fct_eff_MPa, double rho_eff, double alphae, double Es_MPa)
    {
        double rhoSafe = Math.Max(rho_eff, 0.001);

        // Eq 7.9: εsm − εcm
        double numerator = Math.Abs(sigma_s_MPa) - kt * fct_eff_MPa / rhoSafe * (1 + alphae * rhoSafe);
        // For example, σ_s 250, k_t 0.4, f_ct,eff 3, ρ 0.02, α_e 6 and E_s 200000 give a numerator
        // of 250 − 67.2 = 182.8, so the raw value is 0.000914, which beats the 0.00075 floor.
        double raw = numerator / Es_MPa;

        // Eq 7.10: ≥ 0.6·σs/Es
        double floor = 0.6 * Math.Abs(sigma_s_MPa) / Es_MPa;
        return Math.Max(raw, floor);
    }

    public static double kfl(double h_mm,double xg_mm, double hceff_mm)
    {
        // ed  = h − x_i − h_c,ef/2
        double ed   = h_mm - xg_mm - hceff_mm / 2.0;

        double sum  = h_mm - xg_mm;

        // A zero-stress line at or below h leaves no tension depth, so the factor falls back to 1.
        if(sum <= 0)
        {
            return 1;
        }

        // (h − x_i − h_c,ef/2) / (h − x_i), clamped to [0.5,1.0]
        return Math.Max(0.5, Math.Min(ed / sum, 1.0));
    }

    public static double k_1_r(double h_mm, double x_mm, double ay_mm)
    {
        double depth = h_mm - x_mm;
        if (!(depth > 0.0)) throw new ArgumentOutOfRangeException(nameof(x_mm), x_mm, "x must be less than h.");
        if (!(ay_mm >= 0.0) || !(ay_mm < depth)) throw new ArgumentOutOfRangeException(nameof(ay_mm), ay_mm, "a_y must lie in [0; h − x).");

        // For example, h 500, x 150 and a_y 50 give 350 / 300 ≈ 1.167.
        return depth / (depth - ay_mm);
    }

    public static double delta_simpl(
        double M_Nmm, double EI_Nmm2, double L_mm)
    {
        return M_Nmm * L_mm * L_mm / (EI_Nmm2 * 8.0);
    }

    public static double hc_eff(double h_mm,double d_mm, double x_mm)
    {
        // The band depth is the smallest of 2.5(h−d), (h−x)/3 and h/2.
        return Math.Min(
    Math.Min(2.5 * (h_mm - d_mm), (h_mm - x_mm) / 3.0),
    h_mm / 2.0);
    }

    #endregion
}
