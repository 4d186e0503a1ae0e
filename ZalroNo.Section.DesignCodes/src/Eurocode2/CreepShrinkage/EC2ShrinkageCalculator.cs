using ZalroNo.DesignCodes.Eurocode2.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

using System;

/// <summary>
/// Calculates shrinkage strains according to Eurocode 2 (EN 1992-1-1:2004, section 3.1.4).
/// Shrinkage represents the reduction in concrete volume due to drying and autogenous effects.
/// </summary>
public static class EC2ShrinkageCalculator
{
    #region Core Shrinkage Functions

    /// <summary>
    /// Total shrinkage strain components: eps_cs = eps_cd + eps_ca.
    /// </summary>
    public static double eps_cs(double eps_cd, double eps_ca) => eps_cd + eps_ca;

    /// <summary>
    /// Drying shrinkage strain: eps_cd = beta_ds(t,t_s) * k_h * eps_cd,0.
    /// </summary>
    public static double eps_cd(double beta_ds, double k_h, double eps_cd_0) =>
        -beta_ds * k_h * eps_cd_0;

    /// <summary>
    /// Time development of drying shrinkage: beta_ds(t,t_s).
    /// </summary>
    public static double beta_ds(double t_days, double ts_days, double h0_mm)
    {
        // Clamped at zero: before drying starts (t < t_s), beta_ds is 0, not negative.
        double dt = Math.Max(0.0, t_days - ts_days);
        // Example: h0 = 200 mm gives 0.04 * 200^1.5 ≈ 113; after 365 d of drying beta_ds ≈ 365 /
        // 478 ≈ 0.76.
        return dt / (dt + 0.04 * Math.Sqrt(h0_mm * h0_mm * h0_mm));
    }

    /// <summary>
    /// Factor for notional size effect: k_h based on h_0.
    /// </summary>
    public static double k_h(double h0_mm) =>
        h0_mm switch {
            <= 100.0 => 1.0,
            <= 200.0 => 1.0 - 0.15 * (h0_mm - 100.0) / 100.0,
            <= 300.0 => 0.85 - 0.1 * (h0_mm - 200.0) / 100.0,
            <= 500.0 => 0.75 - 0.05 * (h0_mm - 300.0) / 200.0,
            _ => 0.70
        };

    /// <summary>
    /// Notional drying shrinkage coefficient: eps_cd,0 = 0.85 * [(220+110*alpha_ds1) * exp(-alpha_ds2*fcm/fcm_0)] * 10^-6 * beta_RH.
    /// </summary>
    public static double eps_cd_0(double alpha_ds1, double alpha_ds2, double fcm_MPa,
                                  double beta_RH, double fcm_0 = 10.0)
    {
        // fcm_0 defaults to 10 MPa. The result is positive; eps_cd applies the negative sign for
        // contraction.
        return 0.85 * ((220.0 + 110.0 * alpha_ds1) * Math.Exp(-alpha_ds2 * fcm_MPa / fcm_0))
               * 1e-6 * beta_RH;
    }

    /// <summary>
    /// Factor for relative humidity effect: beta_RH = 1.55 * [1 - (RH/RH_0)^3].
    /// RH_0 is 100% (= 1.0 as a fraction) for normal weight aggregate concrete.
    /// </summary>
    public static double beta_RH(double RH_percent, double RH_0 = 100.0)
    {
        // RH_percent must be in percent to match the default RH_0 = 100. Example: 50 % gives 1.55
        // * (1 - 0.125) ≈ 1.36.
        return 1.55 * (1.0 - Math.Pow(RH_percent / RH_0, 3.0));
    }

    /// <summary>
    /// Autogenous shrinkage strain: eps_ca = beta_as(t) * eps_ca(infinity).
    /// </summary>
    public static double eps_ca(double beta_as, double eps_ca_inf) => -beta_as * eps_ca_inf;

    /// <summary>
    /// Final value of autogenous shrinkage: eps_ca(infinity) = 2.5 * (fck - 10) * 10^-6.
    /// </summary>
    public static double eps_ca_inf(double fck_MPa) => 2.5 * (fck_MPa - 10.0) * 1e-6;

    /// <summary>
    /// Time development of autogenous shrinkage: beta_as(t).
    /// </summary>
    public static double beta_as(double t_days) => 1.0 - Math.Exp(-0.2 * Math.Sqrt(t_days));

    /// <summary>
    /// Cement class coefficient for drying shrinkage alpha_ds1.
    /// </summary>
    public static double alpha_ds1(CementClass cementClass)
    {
        // The switch has no default arm, so an unlisted CementClass value throws
        // SwitchExpressionException at run time.
        return cementClass switch {
            CementClass.Slow => 3.0,   // Slow hardening, low strength
            CementClass.Normal => 4.0,   // Normal/rapid hardening, medium strength
            CementClass.Rapid => 6.0,   // Rapid hardening, high strength
        };
    }

    /// <summary>
    /// Cement class coefficient for drying shrinkage alpha_ds2.
    /// </summary>
    public static double alpha_ds2(CementClass cementClass)
    {
        // The switch has no default arm, so an unlisted CementClass value throws
        // SwitchExpressionException at run time.
        return cementClass switch {
            CementClass.Slow => 0.13,   // Slow hardening
            CementClass.Normal => 0.12,   // Normal/rapid hardening
            CementClass.Rapid => 0.11,   // Rapid hardening
        };
    }

    /// <summary>
    /// Gets the complete set of cement class-dependent coefficients.
    /// </summary>
    public static (double alpha_ds1, double alpha_ds2) GetCementCoefficients(CementClass cementClass)
    {
        return (alpha_ds1(cementClass), alpha_ds2(cementClass));
    }

    #endregion

    #region Convenience Methods

    /// <summary>
    /// Calculates total shrinkage strain using Eurocode 2 equations.
    /// </summary>
    /// <param name="h0_mm">Notional size 2A_c/u in mm.</param>
    /// <param name="f_ck">Characteristic compressive strength of concrete at 28 days.</param>
    /// <param name="f_cm">Mean compressive strength of concrete at 28 days.</param>
    /// <param name="RH">Relative humidity as a fraction (0-1, not percentage).</param>
    /// <param name="t_days">Concrete age at moment under consideration (days).</param>
    /// <param name="ts_days">Concrete age at end of curing/drying start (days).</param>
    /// <param name="cementClass">Cement class affecting shrinkage development.</param>
    /// <returns>Total shrinkage strain (negative for contraction).</returns>
    public static double CalculateShrinkageStrain(double h0_mm, Pressure f_ck, Pressure f_cm,
                                                  double RH, double t_days, double ts_days,
                                                  CementClass cementClass)
    {
        double fck = f_ck.Megapascals;
        double fcm = f_cm.Megapascals;
        double RH_percent = RH * 100.0;

        // Autogenous shrinkage uses fck and the total age t, not the drying start t_s.
        double autogenous_shrinkage = CalculateAutogenousShrinkage(fck, t_days);
        double drying_shrinkage =
            CalculateDryingShrinkage(h0_mm, fcm, RH_percent, t_days, ts_days, cementClass);

        // Both parts are already negative for contraction, so the plain sum keeps that sign.
        double total_shrinkage = eps_cs(drying_shrinkage, autogenous_shrinkage);

        return total_shrinkage;
    }

    /// <summary>
    /// Private helper method that handles the shared autogenous shrinkage calculation logic.
    /// </summary>
    private static double CalculateAutogenousShrinkage(double fck_MPa, double t_days)
    {
        double eps_ca_inf = EC2ShrinkageCalculator.eps_ca_inf(fck_MPa);
        double beta_as = EC2ShrinkageCalculator.beta_as(t_days);
        return EC2ShrinkageCalculator.eps_ca(beta_as, eps_ca_inf);
    }

    /// <summary>
    /// Private helper method that handles the shared drying shrinkage calculation logic.
    /// </summary>
    private static double CalculateDryingShrinkage(double h0_mm, double fcm_MPa,
                                                   double RH_percent, double t_days, double ts_days,
                                                   CementClass cementClass)
    {
        var (alpha_ds1_val, alpha_ds2_val) = GetCementCoefficients(cementClass);

        // k_h is piecewise linear and continuous: 1.0 up to 100 mm, 0.85 at 200, 0.75 at 300, and
        // 0.70 from 500 mm.
        double local_k_h = k_h(h0_mm);
        double beta_rh_val = beta_RH(RH_percent);

        double eps_cd_0_val =
            eps_cd_0(alpha_ds1_val, alpha_ds2_val, fcm_MPa, beta_rh_val);

        // Drying development uses the time since t_s, whereas autogenous shrinkage uses the full
        // age.
        double beta_ds_val = beta_ds(t_days, ts_days, h0_mm);

        return EC2ShrinkageCalculator.eps_cd(
            beta_ds_val, local_k_h, eps_cd_0_val);
    }

    /// <summary>
    /// Calculates only autogenous shrinkage strain.
    /// </summary>
    public static double CalculateAutogenousShrinkageStrain(Pressure f_ck, double t_days)
    {
        return CalculateAutogenousShrinkage(f_ck.Megapascals, t_days);
    }

    /// <summary>
    /// Calculates only drying shrinkage strain.
    /// </summary>
    public static double CalculateDryingShrinkageStrain(double h0_mm, Pressure f_cm, double RH,
                                                        double t_days, double ts_days,
                                                        CementClass cementClass)
    {
        // Public callers pass humidity as a fraction; the helper expects percent.
        return CalculateDryingShrinkage(h0_mm, f_cm.Megapascals, RH * 100.0,
                                        t_days, ts_days, cementClass);
    }

    #endregion
}
