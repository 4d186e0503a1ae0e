using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Eurocode 2 (EN 1992-1-1) formulas for reinforced concrete design
/// </summary>
public static class EC2Formulas
{
    // Thread-static cache for the last fcd evaluation
    [ThreadStatic] static FcdOf? _lastFcd;

    /// <summary>
    /// Stores the full key together with the result, so a hit never recomputes through
    /// MaterialExprs.
    /// </summary>
    private sealed record FcdOf(IEurocode2Version Version, IEurocode2NationalAnnex NationalAnnex, double Fck_MPa, double Gamma_c, double Fcd_MPa);


    #region 6.2 Shear at ULS

    /// <summary>
    /// Eq. 6.2.a/b - Size factor k = 1 + sqrt(200/d), k ≤ 2
    /// </summary>
    public static double k_size(double d_mm)
    {
        // A NaN depth passes this check, because NaN <= 0 is false, and the result is NaN.
        if (d_mm <= 0)
            throw new ArgumentOutOfRangeException(nameof(d_mm), d_mm, "Effective depth must be greater than zero.");

        // Example: d = 450 gives 1 + √0.444 ≈ 1.667. Any d ≤ 200 hits the cap of 2.
        return Math.Min(1 + Math.Sqrt(200 / d_mm), 2.0);
    }

    /// <summary>
    /// Eq. 6.2.a/b - Longitudinal reinforcement ratio ρ_L, capped at 0.02
    /// </summary>
    public static double rho_L(double Asl_mm2, double bw_mm, double d_mm)
    {
        // Asl is not checked, so a negative area gives a negative ratio.
        if (bw_mm <= 0)
            throw new ArgumentOutOfRangeException(nameof(bw_mm), bw_mm, "Web width must be greater than zero.");

        if (d_mm <= 0)
            throw new ArgumentOutOfRangeException(nameof(d_mm), d_mm, "Effective depth must be greater than zero.");

        // Example: Asl = 1000, bw = 300, d = 500 gives 0.00667.
        return Math.Min(Asl_mm2 / (bw_mm * d_mm), 0.02);
    }

    /// <summary>
    /// Eq. 6.2.a/b - Mean axial stress σ_cp = NEd/Ac, limited to 0.2·fcd
    /// </summary>
    public static double sigma_cp(double NEd_N, double Ac_mm2, double fcd_MPa)
        => Math.Min(NEd_N / Ac_mm2, 0.2 * fcd_MPa);

    public static double AlphaCw(Pressure sigma_cp, Pressure f_cd)
    {
        // Pressure divided by Pressure gives a plain ratio, so units cancel whatever units the
        // inputs use.
        var v = sigma_cp / f_cd;
        // If the ratio is NaN (for example 0/0), it fails every relational arm and reaches the
        // throw. The curve is continuous: 1.25 at v = 0.25 and at v = 0.5, and falling to 0 as v
        // approaches 1. Example: v = 0.8 gives 0.5.
        return v switch
        {
            <= 0d => 1.0,
            <= .25 => 1 + v,
            <= 0.5 => 1.25,
            < 1 => 2.5 * (1 - v),
            _ => throw new ArgumentException($"σ_cp ({sigma_cp}) must be less than f_cd ({f_cd})")
        };
    }
    /// <summary>
    //// α_cw - Compression chord coefficient (NA to BS EN 1992-1-1 cl 6.2.3(3))
    //// σ_cp = NEd/Ac must be in MPa (negative = compression)
    //// fcd in MPa
    /// </summary>
    public static double alpha_cw(double sigma_cp_MPa, double fcd_MPa)
    {
        // Same piecewise rule as AlphaCw, applied to plain MPa values.
        var v = sigma_cp_MPa / fcd_MPa;
        return v switch
        {
            <= 0d => 1.0,
            <= .25 => 1 + v,
            <= 0.5 => 1.25,
            < 1 => 2.5 * (1 - v),
            _ => throw new ArgumentException($"σ_cp ({sigma_cp_MPa} MPa) must be less than f_cd ({fcd_MPa} MPa)")
        };
    }

    /// <summary>
    /// Eq. 6.9N - Strength reduction factor ν_w = 0.6(1 - fck/250), fck in MPa
    /// </summary>
    public static double v(double fck_MPa)
        => 0.6 * (1 - fck_MPa / 250);

    /// <summary>
    /// Eq. 6.10.N - Strength reduction factor ν1 = 0.6 for fck ≤ 60, otherwise max(0.9 - fck/200, 0.5), fck in MPa
    /// </summary>
    public static double v1(double fck_MPa)
        => fck_MPa <= 60 ? 0.6 : Math.Max(0.9 - (fck_MPa / 200), .5);

    /// <summary>
    /// Converts to MPa before applying v1, so any Pressure unit gives the same result.
    /// </summary>
    public static double Nu1(Pressure f_ck) => v1(f_ck.Megapascals);

    /// <summary>
    /// Eq. 6.3N - Minimum shear resistance v_min, with CvMin parameter
    /// </summary>
    public static double vmin(double k, double fck_MPa, double CvMin = 0.035)
        => CvMin * (Math.Pow(k, 1.5)) * Math.Sqrt(fck_MPa);

    /// <summary>
    /// Eq. 6.2.a - Shear resistance without shear reinforcement (all inputs in MPa)
    /// Returns VRdc in N
    /// </summary>
    public static double VRdc(double fck_MPa, double d_mm, double Asl_mm2, double bw_mm,
                               double NEd_N, double Ac_mm2, double fcd_MPa,
                               double k1 = 0.15, double gamma_c = 1.5, double? CRdc = null, double? CvMin = null)
    {
        // With the default γc = 1.5, CRdc = 0.12.
        var crdc = CRdc ?? (0.18 / gamma_c);
        var k = k_size(d_mm);
        var rhoL = rho_L(Asl_mm2, bw_mm, d_mm);
        var sigmaCp = sigma_cp(NEd_N, Ac_mm2, fcd_MPa);

        // Both terms add the same k1·σcp, so an axial term that is negative lowers both.
        var term1 = crdc * k * Math.Pow(100 * rhoL * fck_MPa, 1.0 / 3) + k1 * sigmaCp;
        var term2 = vmin(k, fck_MPa, CvMin ?? 0.035) + k1 * sigmaCp;

        // VRdc = max((CRdc·k·(100·ρl·fck)^(1/3) + k1·σcp), (vmin + k1·σcp)) · bw · d
        var vMax = Math.Max(term1, term2) * (bw_mm * d_mm);

        // A net negative resistance from tensile σcp is reported as 0 N, never negative.
        return Math.Max(vMax, 0);
    }

    /// <summary>
    /// Eq. 6.4 - Shear resistance using principal tensile stress (all inputs in MPa)
    /// Returns VRdc in N
    /// </summary>
    public static double VRdc_prin_stress(double Iy_mm4, double bw_mm, double S_mm3,
                                       double fctd_MPa, double NEd_N, double Ac_mm2,
                                       double? Lx_mm = null, double? Lpt2_mm = null)
    {
        // The length ratio applies only when both lengths are given, and it never exceeds 1.
        var ratio = (Lx_mm.HasValue && Lpt2_mm.HasValue)
            ? Math.Min(Lx_mm.Value / Lpt2_mm.Value, 1.0)
            : 1.0;

        // Unlike sigma_cp, this stress is not capped at 0.2·fcd.
        var sigmaCp = NEd_N / Ac_mm2;
        var coeff = (Iy_mm4 * bw_mm) / S_mm3;
        // When the term under the root is negative, Math.Sqrt returns NaN, and the result is NaN.
        var inner = Math.Sqrt((fctd_MPa * fctd_MPa) + (ratio * sigmaCp * fctd_MPa));

        return coeff * inner;
    }

    /// <summary>
    /// NA cl. 6.2.3(4) - Maximum permitted design shear stress for concrete without shear reinforcement (all inputs in MPa)
    /// Returns VEdmax in N
    /// </summary>
    public static double VEdmax_unreinf(double bw_mm, double d_mm, double fck_MPa, double fcd_MPa)
        => 0.5 * bw_mm * d_mm * v(fck_MPa) * fcd_MPa;

    #endregion

    #region Strut inclination - θ validation

    /// <summary>
    /// Eq. 6.6 - Shear resistance of strut and tie system
    /// NA: θ limit = arctan(1/2.5) ≤ θ ≤ arctan(2.5), i.e. 1 ≤ cot θ ≤ 2.5
    /// VRds = (Asw/s) · z · fyd · (cot θ + cot α) · sin α
    /// Returns VRds in N
    /// </summary>
    public static double VRds(double Asw_mm2, double s_mm, double z_mm,
                               double theta_deg, double cotThetaMax,
                               double fyk_MPa, double alpha_deg = 90.0, double gamma_s = 1.15)
    {
        // Validation runs first, so an out-of-range θ throws before any arithmetic.
        ValidateCotTheta(theta_deg, cotThetaMax);

        var theta = (theta_deg * Math.PI) / 180.0;
        var alpha = (alpha_deg * Math.PI) / 180.0;
        var fyd = fyk_MPa / gamma_s;

        // With alpha = 90° the cotangent is about 6e-17, not exactly 0, so cot α adds negligible
        // error.
        var cotTheta = 1.0 / Math.Tan(theta);
        var cotAlpha = 1.0 / Math.Tan(alpha);
        var sinAlpha = Math.Sin(alpha);

        // Example: Asw = 157, s = 200 gives 0.785 mm²/mm. With z = 450, fyk = 500 (fyd ≈ 434.8)
        // and θ = 45°, VRds ≈ 0.785·450·434.8 ≈ 153,600 N.
        var A = Asw_mm2 / s_mm;
        return A * z_mm * fyd * (cotTheta + cotAlpha) * sinAlpha;
    }

    /// <summary>
    /// Eq. 6.9 - Design value of max shear force, limited by crushing of compression struts
    /// NA: θ limit = arctan(1/2.5) ≤ θ ≤ arctan(2.5), i.e. 1 ≤ cot θ ≤ 2.5
    /// VRdmax = αcw · bw · z · ν1 · fcd · (cot θ + cot α) / (1 + cot²θ)
    /// Returns VRdmax in N
    /// </summary>
    public static double VRdmax(double bw_mm, double z_mm, double fck_MPa,
                                 double theta_deg, double cotThetaMax,
                                 double NEd_N, double Ac_mm2, double fcd_MPa,
                                 double alpha_deg = 90.0, bool limit_fyd = false)
    {
        ValidateCotTheta(theta_deg, cotThetaMax);

        var theta = (theta_deg * Math.PI) / 180.0;
        var alpha = (alpha_deg * Math.PI) / 180.0;

        var cotTheta = 1.0 / Math.Tan(theta);
        var cotAlpha = 1.0 / Math.Tan(alpha);

        var sigmaCp = sigma_cp(NEd_N, Ac_mm2, fcd_MPa);
        // sigma_cp caps the stress at 0.2·fcd, so for a positive fcd the ratio stays at or below
        // 0.2. alpha_cw then returns 1 + v ≤ 1.2 and never takes its throwing arm.
        var alphaCw = EC2Formulas.alpha_cw(sigmaCp, fcd_MPa);

        // When limit_fyd is false the factor is ν = 0.6(1 − fck/250); when it is true it is ν1
        // from v1.
        var beta = limit_fyd is false ? v(fck_MPa) : v1(fck_MPa);

        var numerator = alphaCw * bw_mm * z_mm * beta * fcd_MPa * (cotTheta + cotAlpha);
        // At θ = 45° this is 2. At cot θ = 2.5 it is 7.25.
        var denominator = 1 + (cotTheta * cotTheta);

        return numerator / denominator;
    }

    /// <summary>
    /// Returns required Asw/s (mm²/mm) for a given VEd and chosen θ
    /// </summary>
    public static double Asw_s_required(double VEd_N, double z_mm, double theta_deg,
                                         double cotThetaMax, double fywd_MPa,
                                         double alpha_deg = 90.0)
    {
        ValidateCotTheta(theta_deg, cotThetaMax);

        var theta = (theta_deg * Math.PI) / 180.0;
        var alpha = (alpha_deg * Math.PI) / 180.0;

        var cotTheta = 1.0 / Math.Tan(theta);
        var cotAlpha = 1.0 / Math.Tan(alpha);
        var sinAlpha = Math.Sin(alpha);

        // This inverts VRds using the given fywd directly, with no γs applied. Example: VEd =
        // 153,600, z = 450, fywd = 434.8, θ = 45° gives ≈ 0.785 mm²/mm.
        return VEd_N / (z_mm * fywd_MPa * (cotTheta + cotAlpha) * sinAlpha);
    }

    /// <summary>
    /// Max Asw·s limited by VRdmax (e.g. to avoid over-reinforcing a web)
    /// Returns max Asw/s. mm²/mm
    /// </summary>
    public static double Asw_max(double fcd_MPa, double fck_MPa, 
        double bw_mm, double s_mm,
        double fywd_MPa, double NEd_N, double Ac_mm2, double alpha_deg = 90.0)
    {
        var alpha = (alpha_deg * Math.PI) / 180.0;
        var sinAlpha = Math.Sin(alpha);

        var sigmaCp = sigma_cp(NEd_N, Ac_mm2, fcd_MPa);
        // Same cap as in VRdmax: alpha_cw lies between 1 and 1.2 here when fcd is positive.
        var alphaCw = EC2Formulas.alpha_cw(sigmaCp, fcd_MPa);
        var V = EC2Formulas.v(fck_MPa);

        // The result scales linearly with s_mm. There is no θ term, so the value is independent of
        // the chosen strut angle.
        var numerator = 0.5 * alphaCw * V * fcd_MPa * bw_mm * s_mm;
        var denominator = fywd_MPa * sinAlpha;

        return numerator / denominator;
    }

    /// <summary>
    /// NA: Validates that 1 ≤ cot θ ≤ cotMax (θ between arctan(1/cotMax) and arctan(1))
    /// </summary>
    private static void ValidateCotTheta(double theta_deg, double cotMax)
    {
        var theta = (theta_deg * Math.PI) / 180.0;
        var cot = 1.0 / Math.Tan(theta);
        // Rejects θ above 45° (cot < 1) and θ = 0°, where Tan is 0 and cot is infinite. θ = 90° is
        // also rejected, because Tan(π/2) is finite and cot comes out near 6e-17 rather than
        // exactly 0.
        if (cot < 1.0 || cot > cotMax)
        {
            // Example: cotMax = 2.5 gives θmin = atan(0.4) ≈ 21.8°, and θmax is always 45°.
            var thetaMin = Math.Atan(1.0 / cotMax) * 180.0 / Math.PI;
            var thetaMax = Math.Atan(1.0) * 180.0 / Math.PI;
            throw new ArgumentException(
                $"cot θ = {cot:F2} is outside valid range [{1.0}, {cotMax}]. " +
                $"θ must be between {thetaMin:F1}° and {thetaMax:F1}°.");
        }
    }

    #endregion

    #region Torsion (6.3) - for beam subelement A

    /// <summary>
    /// 6.29 - Torsional shear stress τti
    /// Returns N/mm²
    /// </summary>
    public static double tau_ti(double TEd_Nm, double Ak_mm2, double tef_mm)
        => (TEd_Nm * 1000.0) / (2.0 * Ak_mm2 * tef_mm);

    /// <summary>
    /// 6.30 - Shear force component in element subedge i
    /// Returns N
    /// </summary>
    public static double VEd_i(double tau_ti_tef_i_N_per_mm, double z_i_mm)
        => tau_ti_tef_i_N_per_mm * z_i_mm;
    
    /// <summary>
    /// 6.32 - Effective hollow section wall thickness (h0 = 2Ac/u)
    /// </summary>
    public static double h_0(double Ac, double u)
        => (2.0 * Ac) / u;
    
    /// <summary>
    /// 6.31 - Effective thin-walled tube wall thickness (t_ef = A/u)
    /// </summary>
    public static double t_ef(double A_mm2, double u_mm)
        => A_mm2 / u_mm;

    /// <summary>
    /// 6.28 - Area enclosed by mid-lines: Ak = (bw - tef)(h - tef)
    /// </summary>
    public static double A_k(double b_mm, double h_mm, double tef_mm)
        => (b_mm - tef_mm) * (h_mm - tef_mm);

    /// <summary>
    /// 6.28 - Perimeter of area enclosed by mid-lines: uk = 2(bw - tef + h - tef)
    /// </summary>
    public static double u_k(double b_mm, double h_mm, double tef_mm)
        => 2.0 * ((b_mm - tef_mm) + (h_mm - tef_mm));

    /// <summary>
    /// 6.31 - Interaction of torsion and shear at ULS
    /// TEd/TRdmax + VEd/VRdmax ≤ 1.0
    /// </summary>
    public static double ShearTorsionInteraction(double TEd, double TRdmax,
                                                  double VEd, double VRdmax)
        => (TEd / TRdmax) + (VEd / VRdmax);

    #endregion

    #region Strength (Table 3.1)

    /// <summary>
    /// Table 3.1 - Mean compressive strength fcm = fck + 8 (MPa)
    /// </summary>
    public static double fcm(double fck_MPa) => fck_MPa + 8;

    /// <summary>
    /// 3.1.6 - Design compressive strength fcd (MPa), evaluated through the
    /// material expressions of the given code version and national annex.
    /// </summary>
    public static double fcd(IEurocode2Version version, double fck_MPa, IEurocode2NationalAnnex na, double gamma_c)
    {
        // Single-entry cache per thread. It hits only for the same Version and NationalAnnex
        // instances, not equal ones. The doubles are compared bit for bit, so a NaN input matches
        // a cached NaN, and 0.0 and -0.0 count as different keys.
        if (_lastFcd is { } o
            && ReferenceEquals(o.Version, version)
            && ReferenceEquals(o.NationalAnnex, na)
            && BitConverter.DoubleToInt64Bits(o.Fck_MPa) == BitConverter.DoubleToInt64Bits(fck_MPa)
            && BitConverter.DoubleToInt64Bits(o.Gamma_c) == BitConverter.DoubleToInt64Bits(gamma_c))
        {
            // Returns without calling MaterialExprs at all.
            return o.Fcd_MPa;
        }

        var p = MaterialExprs.Fcd(
            version,
            fck_MPa.Megapascals(),
            na,
            gamma_c).F_cd.Value.Megapascals;

        // This overwrites the only entry, so alternating between two inputs misses every time. The
        // field is [ThreadStatic], so threads never share or lock it.
        _lastFcd = new FcdOf(version, na, fck_MPa, gamma_c, p);
        return p;
    }

    /// <summary>
    /// 3.1.6 - Design compressive strength fcd, evaluated through the
    /// material expressions of the given code version and national annex.
    /// </summary>
    public static Pressure Fcd(IEurocode2Version version, Pressure f_ck, IEurocode2NationalAnnex na, double gamma_c) => 
        fcd(version, f_ck.Megapascals, na, gamma_c).Megapascals();

    /// <summary>
    /// Tables 3.1 - Mean axial tensile strength fctm
    /// fck ≤ 50 MPa: fctm = 0.30 · fck^(2/3)
    /// fck > 50 MPa: fctm = 2.12 · ln(1 + fcm/10)
    /// </summary>
    public static double fctm(double fck_MPa)
    {
        // Example: fck = 30 gives 0.30·30^(2/3) ≈ 2.90 MPa.
        if (fck_MPa <= 50)
            return 0.30 * Math.Pow(fck_MPa, 2.0 / 3.0);

        // fcm is inlined as fck + 8. Example: fck = 60 gives 2.12·ln(7.8) ≈ 4.35 MPa.
        return 2.12 * Math.Log(1 + ((fck_MPa + 8) / 10));
    }

    /// <summary>
    /// Tables 3.1 - Lower characteristic axial tensile strength fctk0.05 = 0.7 · fctm
    /// </summary>
    public static double fctk_5(double fctm_MPa) => 0.7 * fctm_MPa;

    /// <summary>
    /// Tables 3.1 - Upper characteristic axial tensile strength fctk0.95 = 1.3 · fctm
    /// </summary>
    public static double fctk_95(double fctm_MPa) => 1.3 * fctm_MPa;

    /// <summary>
    /// Tables 3.1 - Secant modulus of elasticity Ecm (MPa) = 22000 · (fcm/10)^0.3
    /// </summary>
    public static double Ecm(double fcm_MPa) => 22000 * Math.Pow(fcm_MPa / 10.0, 0.3);

    /// <summary>
    /// Table 3.1 - Strain at peak stress εc1 = min(0.7·fcm^0.31, 2.8) ‰
    /// (Normal concrete only — εc1 is unused for HLWRC, EC2 3.1.5(3).)
    /// </summary>
    public static double eps_c1(double fcm_MPa)
        => Math.Min(0.7 * Math.Pow(fcm_MPa, 0.31), 2.8) / 1000.0;

    /// <summary>
    /// Table 3.1 - Nonlinear elastic ultimate strain εcu1 = 3.5‰ for fck ≤ 50, otherwise 2.8 + 27·((98-fcm)/100)^4‰
    /// </summary>
    public static double eps_cu1(double fck_MPa)
    {
        // Returns a strain as a fraction, not in ‰.
        if (fck_MPa <= 50)
            return 0.0035;

        var fcm = fck_MPa + 8;
        // Example: fck = 60 gives fcm = 68, 27·0.3⁴ ≈ 0.219, so 3.02‰, returned as 0.00302.
        return (2.8 + (27 * (Math.Pow((98 - fcm) / 100.0, 4)))) / 1000.0;
    }

    /// <summary>
    /// 3.1.5(5) - Tangent to secant ratio k = 1.05 · Ecm · εc1 / fcm
    /// Used for non-linear elastic-plastic (Sargin) stress-strain
    /// </summary>
    public static double k_sargin(double Ecm_MPa, double fcm_MPa, double eps_c1)
        => 1.05 * Ecm_MPa * eps_c1 / fcm_MPa;


    /// <summary>
    /// 3.1.5 (Normal concrete, Figure 3.3 / Table 3.1) â€” strain at reaching maximum
    /// compressive strength 2.0 ‰ for fck â‰¤ 50 MPa, increasing by 0.085¬¥(50 âˆ’ fck)^0.53 ‰
    /// for fck > 50 MPa.
    /// </summary>
    public static double eps_c2(double fck_MPa) => Ec2_2004StressBlock.EpsilonC2(fck_MPa);

    /// <summary>
    /// 3.1.5 (Normal concrete, Figure 3.3 / Table 3.1) â€” ultimate compressive strain
    /// 3.5 â€° for fck â‰¤ 50 MPa, increasing to 2.6 + 35¬¥((90 âˆ’ fck)/100)^4 ‰ for fck > 50 MPa.
    /// </summary>
    public static double eps_cu2(double fck_MPa) => Ec2_2004StressBlock.EpsilonCu2(fck_MPa);

    /// <summary>
    /// 3.1.5 (Normal concrete, Figure 3.3 / Table 3.1) â€” exponent n of the parabolic portion
    /// n = 2.0 for fck â‰¤ 50 MPa, n = 1.4 + 23.4¬¥((90 âˆ’ fck)/100)^4 for fck > 50 MPa.
    /// </summary>
    public static double n_parabolic_rectangular(double fck_MPa) => Ec2_2004StressBlock.NParabolic(fck_MPa);

    /// <summary>
    /// Table 3.1 (HLWRC) — Strain at reaching maximum compressive strength εc3
    /// fck ≤ 50:  1.75‰
    /// fck > 50:  (1.75 + 0.55((fck-50)/40)) ‰
    /// </summary>
    public static double eps_c3(double fck_MPa)
    {
        if (fck_MPa <= 50)
            return 0.00175;

        // Example: fck = 70 gives 1.75 + 0.55·20/40 = 2.025‰, returned as 0.002025.
        return (1.75 + (0.55 * (fck_MPa - 50) / 40.0)) / 1000.0;
    }

    /// <summary>
    /// Table 3.1 (HLWRC) — Ultimate compressive strain εcu3
    /// fck ≤ 50:  3.5‰
    /// fck > 50:  (2.6 + 35((90-fck)/100)^4) ‰
    /// </summary>
    public static double eps_cu3(double fck_MPa) => eps_cu2(fck_MPa);

    #endregion

    #region Concrete time development (Table 5.1)

    /// <summary>
    /// Table 5.1 — Coefficient s as function of cement class.
    /// S (slow)   → 0.38
    /// N (medium) → 0.25
    /// R (fast)   → 0.20
    /// </summary>
    public static double s_time_development(string cementClass) => cementClass?.Trim().ToUpperInvariant() switch
    {
        "S" => 0.38,
        "N" => 0.25,
        "R" => 0.20,
        _ => 0.25
    };

    /// <summary>
    /// Table 5.1 — Coefficient s as function of cement class.
    /// S (slow)   → 0.38
    /// N (medium) → 0.25
    /// R (fast)   → 0.20
    /// </summary>
    public static double s_time_development(CementClass cementClass) => cementClass switch
    {
        CementClass.Slow => 0.38,
        CementClass.Normal => 0.25,
        CementClass.Rapid => 0.20
    };

    /// <summary>
    /// Table 5.1 — βcc(t) = exp(s · (1 − √(28/t)))
    /// </summary>
    public static double beta_cc(double t_days, double s)
        => Math.Exp(s * (1.0 - Math.Sqrt(28.0 / t_days)));

    /// <summary>
    /// Table 5.1 — βct(t) = βcc(t)^0.67
    /// </summary>
    public static double beta_ct(double beta_cc) => Math.Pow(beta_cc, 0.67);

    /// <summary>
    /// Table 5.1 — βE(t) = βcc(t)^0.3
    /// </summary>
    public static double beta_E(double beta_cc) => Math.Pow(beta_cc, 0.3);

    /// <summary>
    /// Table 5.1 — fcm(t) = βcc(t) · fcm
    /// </summary>
    public static double fcm_time(double fcm_MPa, double beta_cc) => beta_cc * fcm_MPa;

    /// <summary>
    /// Table 5.1 — fck(t) = fcm(t) − 8           for 3 ≤ t < 28 days
    ///             fck(t) = fck                  for t ≥ 28 days
    /// </summary>
    public static double fck_time(double fck_MPa, double fcm_MPa, double beta_cc, double t_days)
        => t_days >= 28.0 ? fck_MPa : fcm_time(fcm_MPa, beta_cc) - 8.0;

    /// <summary>
    /// Table 5.1 — fctm(t) = βcc(t)^α · fctm,    α = 1 for t < 28 d, 2/3 for t ≥ 28 d
    /// </summary>
    public static double fctm_time(double fctm_MPa, double beta_cc, double t_days)
    {
        // Exactly t = 28 takes the 2/3 exponent.
        var alpha = t_days < 28.0 ? 1.0 : 2.0 / 3.0;
        return Math.Pow(beta_cc, alpha) * fctm_MPa;
    }

    /// <summary>
    /// Table 5.1 — Ecm(t) = βE(t) · Ecm,    βE(t) = βcc(t)^0.3
    /// </summary>
    public static double Ecm_time(double Ecm_MPa, double beta_cc)
        => Math.Pow(beta_cc, 0.3) * Ecm_MPa;

    #endregion

    #region Steel (3.2) - used for shear reinforcement design

    /// <summary>
    /// 3.2.7 - Design steel strength fyd = fyk / γs
    /// </summary>
    public static double fyd(double fyk_MPa, double gamma_s = 1.15) => fyk_MPa / gamma_s;

    /// <summary>
    /// 3.2.4 - Steel ductility class limits for ε_uk (characteristic tensile strain at total elongation)
    /// Class A: 2.5%, Class B: 5%, Class C: 7.5%  — expressed as fractions (2.5% = 0.025)
    /// </summary>
    public static double eps_uk(string ductilityClass) => ductilityClass switch
    {
        "A" => 0.025,
        "B" => 0.05,
        "C" => 0.075,
        _ => throw new ArgumentException($"Unknown ductility class '{ductilityClass}'. Expected 'A', 'B', or 'C'.", nameof(ductilityClass))
    };

    /// <summary>
    /// 3.2.4 - Steel hardening factor k = (ft/fy)k, dependent on ductility class
    /// Class A: 1.05, Class B: 1.08, Class C: 1.15
    /// </summary>
    public static double k_hardening(string ductilityClass) => ductilityClass switch
    {
        "A" => 1.05,
        "B" => 1.08,
        "C" => 1.15,
        _ => throw new ArgumentException($"Unknown ductility class '{ductilityClass}'. Expected 'A', 'B', or 'C'.", nameof(ductilityClass))
    };

    #endregion
}
