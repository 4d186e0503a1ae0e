using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

using System;
using ZalroNo.DesignCodes.Eurocode2.Materials;

/// <summary>
/// Calculates creep coefficients according to Eurocode 2 (EN 1992-1-1:2004, section 3.1.4).
/// Creep represents time-dependent strain under sustained loading.
/// </summary>
public static class EC2CreepCalculator
{
    #region Core Creep Coefficient Functions

    /// <summary>
    /// Final creep coefficient: phi = phi_0 * beta_c(t,t_0).
    /// </summary>
    public static double phi(double phi_0, double beta_c) => phi_0 * beta_c;

    /// <summary>
    /// Notional creep coefficient: phi_0 = phi_RH * beta(f_cm) * beta(t_0).
    /// </summary>
    public static double phi_0(double phi_RH, double beta_fcm, double beta_t0) =>
        phi_RH * beta_fcm * beta_t0;

    /// <summary>
    /// Creep coefficient accounting for relative humidity effects.
    /// </summary>
    public static double phi_RH(double h0_mm, double fcm_MPa, double RH_percent,
                                double alpha_1, double alpha_2)
    {
        // Callers pass humidity in percent; at 50 % RH becomes 0.5.
        double RH = RH_percent / 100.0; // Convert to fraction
        // Example: h0 = 200 mm gives 0.1 * 200^(1/3) ≈ 0.585, so 50 % RH gives phi_RH ≈ 1 + 0.5 /
        // 0.585 ≈ 1.85 in the lower branch.
        double beta = 0.1 * Math.Pow(h0_mm, 1.0 / 3.0);

        // At 35 MPa or below the alpha factors are not used, so the two branches meet at fcm = 35,
        // where alpha_1 = alpha_2 = 1.
        if (fcm_MPa <= 35.0)
        {
            return 1.0 + (1.0 - RH) / beta;
        }
        else
        {
            return (1.0 + (1.0 - RH) / beta * alpha_1) * alpha_2;
        }
    }

    /// <summary>
    /// Factor for concrete strength: beta(f_cm) = 16.8 / sqrt(f_cm).
    /// </summary>
    public static double beta_fcm(double fcm_MPa) => 16.8 / Math.Sqrt(fcm_MPa);

    /// <summary>
    /// Factor for loading age: beta(t_0) = 1 / (0.1 + t_0^0.2).
    /// </summary>
    public static double beta_t0(double t0_days) => 1.0 / (0.1 + Math.Pow(t0_days, 0.2));

    /// <summary>
    /// Development coefficient over time: beta_c(t, t_0).
    /// </summary>
    public static double beta_c(double t0_days, double t_days, double beta_H)
    {
        // dt is the load duration. At dt = 0 the result is 0; if t is before t0, dt is negative
        // and Math.Pow returns NaN.
        double dt = t_days - t0_days;
        return Math.Pow(dt / (beta_H + dt), 0.3);
    }

    /// <summary>
    /// Coefficient accounting for development of deformations with time: beta_H.
    /// </summary>
    public static double beta_H(double h0_mm, double fcm_MPa, double RH_percent, double alpha_3)
    {
        // Example: RH 50 %, h0 = 200 mm: (0.6)^18 is about 1e-4, so this term is about 300 and
        // beta_H is 550, below the 1500 cap.
        double benim_beta_h_ = 1.5 * (1.0 + Math.Pow(0.012 * RH_percent, 18.0)) * h0_mm;

        if (fcm_MPa <= 35.0)
        {
            // The cap only takes effect for large notional sizes or very high humidity.
            return Math.Min(benim_beta_h_ + 250.0, 1500.0);
        }
        else
        {
            return Math.Min(benim_beta_h_ + 250.0 * alpha_3, 1500.0 * alpha_3);
        }
    }

    // Alpha coefficients for high/low strength classes
    public static double alpha_1(double fcm_MPa) => Math.Pow(35.0 / fcm_MPa, 0.7);
    /// <summary>
    /// All three alphas equal 1 at fcm = 35 MPa and fall below 1 for stronger concrete.
    /// </summary>
    public static double alpha_2(double fcm_MPa) => Math.Pow(35.0 / fcm_MPa, 0.2);
    public static double alpha_3(double fcm_MPa) => Math.Pow(35.0 / fcm_MPa, 0.5);

    /// <summary>
    /// Cement class coefficient for age adjustment.
    /// </summary>
    public static double alpha_cement(CementClass cementClass)
    {
        // The switch has no default arm, so an unlisted CementClass value throws
        // SwitchExpressionException at run time.
        return cementClass switch {
            CementClass.Slow => -1.0,    // Slow hardening
            CementClass.Normal => 0.0,     // Normal/rapid hardening
            CementClass.Rapid => 1.0,     // Rapid hardening high strength
        };
    }

    /// <summary>
    /// Age of concrete at loading adjusted for cement type.
    /// t_0,eff = t_0 * [9 / (2 + (t_0)^1.2) + 1.0]^alpha
    /// </summary>
    public static double t0_adj(double t0_days, double alpha_cement)
    {
        // Example: t0 = 7 d with alpha = 1: 7^1.2 ≈ 10.33, 9 / 12.33 + 1 ≈ 1.73, so the adjusted
        // age is about 12.1 d. With alpha = 0 the age is unchanged.
        double adjustment = Math.Pow(
            9.0 / (2.0 + Math.Pow(t0_days, 1.2)) + 1.0, alpha_cement);

        // The adjusted age is never below half a day, however small t0 is.
        return Math.Max(t0_days * adjustment, 0.5);
    }

    /// <summary>
    /// Maturity function for combined time-temperature effects.
    /// </summary>
    public static double t_T(double[] T_celsius, double[] dt_days)
    {
        // Each temperature is paired with the interval at the same index, so the lengths must
        // match.
        if (T_celsius.Length != dt_days.Length)
            throw new ArgumentException("Temperature and time interval arrays must have the same length.");

        // Empty arrays give a maturity of 0.
        double maturity = 0.0;
        for (int i = 0; i < T_celsius.Length; i++)
        {
            // At 20 °C the exponent is 13.65 - 4000 / 293 ≈ 0, so one day counts as about one
            // maturity day. Warmer days count as more than one, colder days as less.
            maturity += Math.Exp(13.65 - 4000.0 / (273.0 + T_celsius[i])) * dt_days[i];
        }

        return maturity;
    }

    #endregion

    #region Convenience Methods

    /// <summary>
    /// Calculates the full creep coefficient phi(t,t_0) using Eurocode 2 along with all intermediate values.
    /// </summary>
    /// <param name="h0_mm">Notional size 2A_c/u in mm.</param>
    /// <param name="f_cm">Mean compressive strength of concrete at 28 days.</param>
    /// <param name="RH">Relative humidity as a fraction (0-1, not percentage).</param>
    /// <param name="t_days">Concrete age at moment under consideration (days).</param>
    /// <param name="t0_days">Concrete age at loading (days).</param>
    /// <returns>Creep coefficient phi(t,t_0).</returns>
    public static double CalculateCreepCoefficient(double h0_mm, Pressure f_cm, double RH,
                                                   double t_days, double t0_days) =>
        CreepCoefficient(h0_mm, f_cm, RH, t_days,
                         loadingAgeForB5_days: t0_days,
                         unadjustedLoadingAge_days: t0_days);

    /// <summary>
    /// Calculates the full creep coefficient phi(t,t_0) with age adjustment for cement type.
    /// </summary>
    /// <param name="h0_mm">Notional size 2A_c/u in mm.</param>
    /// <param name="f_cm">Mean compressive strength of concrete at 28 days.</param>
    /// <param name="RH">Relative humidity as a fraction (0-1, not percentage).</param>
    /// <param name="t_days">Concrete age at moment under consideration (days).</param>
    /// <param name="t0_days">Concrete age at loading (days).</param>
    /// <param name="cementClass">Cement class for age adjustment.</param>
    /// <returns>Creep coefficient phi(t,t_0).</returns>
    public static double CalculateCreepCoefficient(double h0_mm, Pressure f_cm, double RH,
                                                   double t_days, double t0_days, CementClass cementClass)
    {
        // The adjusted age drives beta(t_0); the unadjusted age drives beta_c.
        return CreepCoefficient(h0_mm, f_cm, RH, t_days,
                                loadingAgeForB5_days: t0_adj(t0_days, alpha_cement(cementClass)),
                                unadjustedLoadingAge_days: t0_days);
    }

    /// <summary>Shared evaluation: phi_0 uses the loading-age factor beta(t_0) at the
    /// (possibly adjusted) <paramref name="loadingAgeForB5_days"/>, while beta_c
    /// uses the unadjusted loading age <paramref name="unadjustedLoadingAge_days"/>.</summary>
    private static double CreepCoefficient(double h0_mm, Pressure f_cm, double RH, double t_days,
                                           double loadingAgeForB5_days, double unadjustedLoadingAge_days)
    {
        double fcm = f_cm.Megapascals;
        // The humidity helpers expect percent, but the public methods take a fraction, so it is
        // converted here once.
        double RH_percent = RH * 100.0;

        // Calculate coefficients
        double alpha_1 = EC2CreepCalculator.alpha_1(fcm);
        double alpha_2 = EC2CreepCalculator.alpha_2(fcm);
        double alpha_3 = EC2CreepCalculator.alpha_3(fcm);

        // Calculate creep coefficient components
        double phi_RH = EC2CreepCalculator.phi_RH(h0_mm, fcm, RH_percent, alpha_1, alpha_2);
        double beta_f = EC2CreepCalculator.beta_fcm(fcm);
        // This may be the cement-adjusted age; it affects only beta(t_0).
        double beta_t0 = EC2CreepCalculator.beta_t0(loadingAgeForB5_days);
        double phi_0 = EC2CreepCalculator.phi_0(phi_RH, beta_f, beta_t0);

        double beta_h = EC2CreepCalculator.beta_H(h0_mm, fcm, RH_percent, alpha_3);
        // beta_c always uses the unadjusted loading age, so the load duration t - t0 is unchanged
        // by the cement adjustment.
        double beta_c = EC2CreepCalculator.beta_c(unadjustedLoadingAge_days, t_days, beta_h);

        double phi = EC2CreepCalculator.phi(phi_0, beta_c);

        return phi;
    }

    #endregion
}
