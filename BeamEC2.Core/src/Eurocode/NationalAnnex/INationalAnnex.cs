using System.Collections.Generic;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using UnitsNet;
using UnitsNetMixins = BeamEC2.Utilities.Extensions.UnitsNetMixins;
using DesignCheckType = BeamEC2.Core.Design.DesignCheckType;
using ReliabilityClass = BeamEC2.Core.Design.ReliabilityClass;
using SecurityClass = BeamEC2.Core.Design.SecurityClass;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

/// <summary>
/// Fire resistance in minutes, with R0 meaning no requirement.
/// </summary>
public enum FireResistanceClass
{
    R0,
    R15,
    R30,
    R60,
    R90,
    R120,
    R180,
    R240
}

/// <summary>
/// Supplies the parameters and rules of a national annex that differ from country to country.
/// Implementations return the values the calculators use.
/// </summary>
public interface INationalAnnex
{
    string Name { get; }

    /// <summary>
    /// These flags choose which classification scheme the UI offers for this annex.
    /// </summary>
    bool IsSecurityClassUsed { get; }

    bool IsReliabilityClassUsed { get; }

    bool IsConsequenceClassUsed { get; }

    bool IsStructuralClassUsed { get; }

    string PsiFactorsImagePath { get; }

    UlsCombinationNames UlsCombinationNames { get; }

    #region Load combiation generation

    /// <summary>
    /// securityClassFactor scales the combinations. getId maps a combination name to its Guid so
    /// that ids stay stable between regenerations.
    /// </summary>
    IEnumerable<Domain.ILoadCombination> GetEQUCombinations(double securityClassFactor, IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    IEnumerable<Domain.ILoadCombination> GetSTRCombinations(double securityClassFactor, IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    /// <summary>
    /// The accidental and serviceability combination sets take no security class factor.
    /// </summary>
    IEnumerable<Domain.ILoadCombination> GetACCCombinations(IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    /// <summary>
    /// The numbers refer to the EN 1990 serviceability equations for the characteristic, frequent
    /// and quasi-permanent combinations.
    /// </summary>
    IEnumerable<Domain.ILoadCombination> Get614Combinations(IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    IEnumerable<Domain.ILoadCombination> Get615Combinations(IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    IEnumerable<Domain.ILoadCombination> Get616Combinations(IReadOnlyCollection<Domain.LoadCombination.LoadCase> loadCases, System.Func<string, Guid> getId);

    #endregion

    #region Eurocode 2 Clause 2.4.2.4: Partial factors for materials

    /// <summary>
    /// Partial factors are dimensionless and apply to the persistent design situation.
    /// </summary>
    double gamma_c { get; }
    double gamma_s { get; }

    /// <summary>
    /// The ACC and SLS variants apply to accidental and serviceability design.
    /// </summary>
    double gamma_c_ACC { get; }

    double gamma_s_ACC { get; }

    double gamma_c_SLS { get; }

    double gamma_s_SLS { get; }

    #endregion

    #region Eurocode 2 Clause 3.1.6: Characteristic compressive strength

    /// <summary>
    /// These coefficients scale the design compressive and tensile strengths.
    /// </summary>
    double alpha_cc { get; }

    double alpha_ct { get; }

    #endregion

    #region Eurocode 2 Clause 3.2.2: Properties of Reinforcement

    /// <summary>
    /// The permitted range of characteristic reinforcement yield strength.
    /// </summary>
    UnitsNet.Pressure fyk_min { get; }

    UnitsNet.Pressure fyk_max { get; }

    #endregion

    #region Eurocode 2 Clause 4.4.1.2: Nominal concrete cover

    /// <summary>
    /// The minimum durability cover for the chosen exposure class and its inputs.
    /// </summary>
    Calculation<Length> c_min_dur(ConcreteExposureClass exposureClass, Material.Concrete.ExposureClass.ExposureClassInputParameters exposureClassParameters);

    #region deltaC_dur

    /// <summary>
    /// Each deltac term is returned as a Calculation so that it appears in the report.
    /// </summary>
    Calculation<Length> deltac_dur_gamma { get; }

    Calculation<Length> deltac_dur_st { get; }

    Calculation<Length> deltac_dur_add { get; }

    Calculation<Length> deltac_dev { get; }

    #endregion

    #endregion

    #region Clause 5.4: Redistribution of Bending Moments

    #region Eurocode 2 Clause 5.4 (6), (5.10.a) and (5.10.b): Ratio (ξc/ξb) max for beams and slabs

    /// <summary>
    /// Coefficients that bound moment redistribution. k_2 and k_4 depend on the ultimate concrete
    /// strain.
    /// </summary>
    double chp55_k_1 { get; }

    double chp55_k_2(double eps_cu2);

    double chp55_k_3 { get; }

    double chp55_k_4(double eps_cu2);

    double chp55_k_5 { get; }

    double chp55_k_6 { get; }

    #endregion

    #endregion

    #region Eurocode 2 Clause 6.2: Shear

    #region Eurocode 2 Clause 6.2.2 (1): Members not requireing shear reinforcement

    /// <summary>
    /// Recommended value/UK NA: C_Rd_c = 0.18/gamma_c
    /// </summary>
    /// <param name="gamma_c">
    /// Partial factor for concrete (Recommended value/UK NA: gamma_c = 1.5)
    /// </param>
    double C_Rd_c(double gamma_c, Length aggregateSize, bool meetsOtherRequirements);

    /// <summary>
    /// Recommended/UK Value: v_min = 0.035 * k^1.5 * fck^0.5
    /// </summary>
    double v_min(double k, UnitsNet.Pressure fck);

    /// <summary>
    /// Value from Annex/UK NA: v = 0.6 * (1 - fck/250)
    /// </summary>
    double v(UnitsNet.Pressure fck);

    /// <summary>
    /// Recommded/UK/EN-1992-2 Value: 1.0
    /// </summary>
    double cotTheta_min { get; }

    /// <summary>
    /// Recommded/UK/EN-1992-2 Value: 2.5
    /// </summary>
    double cotTheta_max { get; }

    #endregion

    #region 6.2.3 Members requiring design shear reinforcement

    /// <summary>
    /// Value from Annex/UK NA: v1 = v
    /// </summary>
    double v_1(UnitsNet.Pressure fck, UnitsNet.Pressure tensionInShearReinforcement, UnitsNet.Pressure fyk);

    /// <summary>
    /// Recommended/UK-NA Value: 1.0
    /// </summary>
    double alpha_cw { get; }


    #endregion

    #endregion

    #region Eurocode 2 Clause 6.3.2: Effective area

    /// <summary>
    /// Recommended value of cotTheta_f in compression chord (Load combination 1)
    /// </summary>
    double cotTheta_f_min_c { get; }

    /// <summary>
    /// Recommended value of cotTheta_f in compression chord (Load combination 2)
    /// </summary>
    double cotTheta_f_max_c { get; }

    /// <summary>
    /// Recommended value of cotTheta_f in tension chord (Load combination 1)
    /// </summary>
    double cotTheta_f_min_t { get; }

    /// <summary>
    /// Recommended value of cotTheta_f in tension chord (Load combination 2)
    /// </summary>
    double cotTheta_f_max_t { get; }

    #endregion

    #region Eurocode 2 Clause 7.3: Control of cracking

    #region Eurocode 2 Clause 7.3.3 (2): Minimum Reinforcement Area

    #region 7.3.3 (2): A_s,min = 0.26 * (f_ctm / f_yk) * b_t * d

    /// <summary>
    /// Should be EN-1992-2:2005 Clause 3.1.6 (6)
    /// </summary>
    Calculation<double> chp732_k(Calculation<Length> height);

    #endregion

    #region 7.3.3 (3): A_s,min = kc*k*fct,eff*k_c*A_ct/sigma_s

    /// <summary>
    /// Recommeded/UK NA value = 1.0
    /// </summary>
    double chp72_k_1 { get; }

    /// <summary>
    /// value from Annex/UKNA 
    /// </summary>
    double chp72_k_2 { get; }

    /// <summary>
    /// Recommeded value = 1.0
    /// </summary>
    double chp72_k_3 { get; }

    #endregion

    #endregion

    #region 7.3.1 (5)

    /// <summary>
    /// Maximum crack width w_max
    /// </summary>
    Length? w_max(ConcreteExposureClass exposureClass, Material.Concrete.ExposureClass.ExposureClassInputParameters exposureClassParameters);

    #endregion

    #region 7.3.4 Crack control for direct stresses

    /// <summary>
    /// k_3 from Annex/UKNA
    /// </summary>
    double chp734_k_3(Length phi, Length c);

    /// <summary>
    /// Recommeded/UK value: 0.8
    /// </summary>
    double chp734_k_4 { get; }

    #endregion

    #endregion

    #region Eurocode 2 Clause 8.2: Spacing of bars

    #region 8.2 (2): Spacing limits for slabs and beams

    /// <summary>
    /// Recommended value: K = 2
    /// </summary>
    double K(double rho);

    /// <summary>
    /// The metal spacing k1 is taken from the UK NA to BS, where it is k1 = 1.5 by default. 
    /// </summary>
    double chp82_k1_bar { get; }

    /// <summary>
    /// The metal spacing k1 is taken from the UK NA to BS, where it is k1 = 1.0 by default. 
    /// </summary>
    double chp82_k1_layer { get; }

    /// <summary>
    /// The metal spacing k2 is taken from the UK NA to BS, where it is k2 = 5 mm by default. 
    /// </summary>
    Length chp82_k2 { get; }

    /// <summary>
    /// It is common that the contractor should build with the larger bars first, in which case dg can be set the diameter of the smallest bar. 
    /// Thereby it is also ensured that the least dense section, when the larger bars have been deducted, inside the largest bar still meets the requirement in the UK NA to BS. 
    /// </summary>
    Length phi_large { get; }

    #endregion


    #endregion

    #region Eurocode 2 Clause 9.2.1.1: Flexture

    #region Eurocode 2 Clause 9.2.1.1 (1): Minimum reinforcement

    /// <summary>
    /// Minimum tensile reinforcement
    /// </summary>
    /// <param name="f_ctm">Mean value of axial tensile strength of the concrete</param>
    /// <param name="f_yk">Characteristic tensile strength of the longitudinal reinforcement</param>
    /// <param name="b_t">Mean width of the tensile zone, defined as the mean value of the width of the concrete cross-section over the tensile area</param>
    /// <param name="d">Effective depth of the cross-section, defined as the distance from extreme compression fiber to the centroid of the longitudinal tensile reinforcement</param>
    Area A_s_min(Pressure f_ctm, Pressure f_yk, Length b_t, Length d);

    /// <summary>
    /// Recommended or other value for A_s_max
    /// </summary>
    /// <param name="A_c">The area of concrete cross section</param>
    Area A_s_max(Area A_c);

    #endregion

    #region (145): Method 2: corrected critical rotation

    /// <summary>
    /// Recommended: 1/2
    /// </summary>
    double beta_1 { get; }

    /// <summary>
    /// Recommeded: 1/2 (assumes pure bending!)
    /// </summary>
    double beta_2 { get; }

    /// <summary>
    /// Recommended: 1/10
    /// </summary>
    double beta_3 { get; }

    #endregion

    #region 9.2.3 Beams

    #region 9.2.3 (3): Shear reinforcement control

    /// <summary>
    /// Minimum shear reinforcement ratio (Recommended/UK-NA value: pw,min = 0.16* sqrt(fck)/fyk with a proposed limit of fck = 90 MPa)
    /// </summary>
    /// <param name="fck">Characteristic cylinder compressive strength of concrete at 28 days</param>
    /// <param name="fyk">Characteristic yield strength of shear reinforcement</param>
    /// <param name="fireResistanceClass">Additional minimum reinforcement may be required for fire loading / fire resistance</param>
    Calculation<double> rho_w_min(Pressure fck, Pressure fyk, FireResistanceClass fireResistanceClass);

    #endregion

    #endregion

    #endregion

    #region Eurocode 2 Clause 9.3.1.1: Maximum spacing of transverse reinforcement

    #region Eurocode 2 Clause 9.3.1.1 (3): 0.75d criterion

    /// <summary>
    /// Maximum spacing for longitudinal reinforcement: recommended value: sl_max = 0.75 * d
    /// </summary>
    /// <param name="d">Effective height of beam</param>
    Length s_l_max(Length d);

    /// <summary>
    /// Maximum spacing for additional reinforcement bars near vertical surfaces: recommended value: sb_max = 0.75 * d
    /// </summary>
    /// <param name="d">Effective height of beam</param>
    Length s_b_max(Length d);

    /// <summary>
    /// Maximum spacing for additional reinforcement bars near horizontal surfaces: recommended value: st_max = 0.75 * d
    /// </summary>
    /// <param name="d">Effective height of beam</param>
    Length s_t_max(Length d);

    #endregion

    #endregion

    #region Eurocode 2 Clause 9.3.1.2: Minimum amount of longitudal reinforcement

    #region Eurocode 2 Clause 9.3.1.2 (1): 2..4% Criterion

    /// <summary>
    /// The maximum bar spacing for slabs, as a function of slab thickness h.
    /// </summary>
    Length s_max_slabs(Length h);

    #endregion

    #endregion

    /// <summary>
    /// Converts the chosen class to its load factor.
    /// </summary>
    double GetReliabilityClassFactor(ReliabilityClass reliabilityClass);

    double GetSecurityClassFactor(SecurityClass securityClass);

    /// <summary>
    /// The stress at which the section is taken to crack, reduced by the safety factor.
    /// </summary>
    Calculation<Pressure> CrackStress(Pressure fctm, Pressure fctk005, double crackSafetyFactor);
}
