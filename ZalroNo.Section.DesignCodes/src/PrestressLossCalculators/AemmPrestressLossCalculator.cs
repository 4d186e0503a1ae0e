using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using TriangleNet.Meshing;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// Calculator for time-dependent prestress losses using the Age-Adjusted Effective Modulus Method (AEMM).
/// </summary>
public class AemmPrestressLossCalculator
{
    /// <summary>
    /// Calculates the long-term effects (losses) using the AEMM method.
    /// This is the main entry point that orchestrates the complete AEMM calculation process.
    /// </summary>
    /// <param name="finalSection">The final composite section to analyze.</param>
    /// <param name="initialSection">The initial non-composite section to analyze. The final section must contain this initial section.</param>
    /// <param name="externalAxialForce">The external axial forces (excluding prestress).</param>
    /// <param name="externalBendingMoment">The external bending moments (excluding prestress).</param>
    /// <param name="parameters">Time-dependent parameters (creep coefficient, shrinkage strain, aging coefficient).</param>
    /// <param name="initialStrainState">The initial strain state from short-term analysis.</param>
    /// <param name="refPoint">The reference point for the analysis.</param>
    /// <param name="initialStresses">The initial stress results from short-term analysis.</param>
    /// <param name="isInitialStageCracked">Whether the initial stage is cracked.</param>
    /// <returns>A <see cref="LongTermAnalysisResults"/> object containing the long-term results.</returns>
    public LongTermAnalysisResults CalculateLongTermEffects(
        PrestressedSection finalSection,
        PrestressedSection initialSection,
        Force externalAxialForce,
        Torque externalBendingMoment,
        TimeDependentParameters parameters,
        StrainState initialStrainState,
        Point refPoint,
        StressAnalysisResult initialStresses,
        bool isInitialStageCracked)
    {
        // Step 1: Calculate effective elastic modulus
        Pressure cementElasticModulus = finalSection.GetConcreteMaterial().ElasticModulus;
        var φ = parameters.AgingCoefficient;
        var φ_max = parameters.CreepCoefficient;
        var εcs = parameters.ShrinkageStrain;

        // φ holds the aging coefficient and φ_max the creep coefficient, so this is E / (1 + χ·φ).
        // For example, 30000 MPa with 0.8 and 2.0 gives 30000 / 2.6 ≈ 11538 MPa. The same
        // expression is recomputed for the result object, so both must change together.
        Pressure effectiveElasticModulus = cementElasticModulus / (1.0 + φ * φ_max);
        // This factor scales the initial strains and initial concrete stresses into creep actions.
        // With 0.8 and 2.0 it is 2.0 × (−0.2) / 2.6 ≈ −0.154. It is zero when the aging
        // coefficient is 1.
        double creepFactor = φ_max * (φ - 1.0) / (1.0 + φ * φ_max);

        bool isCracked = isInitialStageCracked;

        // Check if any concrete stress is exactly zero (indicates cracked state)
        var concreteStresses = initialStresses.ConcreteStressField.GetAllStresses();
        // With no concrete stresses the caller's isInitialStageCracked flag stands. Otherwise it
        // is replaced by the stress test below, so a caller's true can become false.
        if (concreteStresses.Count > 0)
        {
            // A 0.01 Pa tolerance counts near-zero values as zero. The stress loop further down
            // uses a wider 1 Pa threshold.
            var hasZeroStress = concreteStresses.Any(s => Math.Abs(s.Pascals) < 0.01);
            var hasNegativeStress = concreteStresses.Any(s => s < Pressure.Zero);

            // If we have some zero stresses and some negative stresses, it's partially cracked
            isCracked = hasZeroStress && hasNegativeStress;
        }

        // Also check for cracking based on applied bending moment
        if (!isCracked)
        {
            var crackingMoment = finalSection.CalculateCrackingMoment(externalAxialForce);
            // Magnitudes are compared, so a sagging or hogging moment of the same size gives the
            // same answer.
            if (externalBendingMoment.Abs() > crackingMoment.Abs()) isCracked = true;
        }

        // Get geometries and properties
        var (geometriesForEffectiveProps, geometriesForConcreteOnly) = GetGeometriesForAnalysis(isCracked, initialSection, finalSection,
            externalBendingMoment, externalAxialForce);
        // These properties are transformed to the effective modulus and feed only the flexibility
        // matrix.
        var (Ac, Bc, Ic) =
            CalculateAgeAdjustedPropertiesFromGeometries(geometriesForEffectiveProps, refPoint, effectiveElasticModulus);
        // These properties are purely geometric, concrete-only, and feed only the creep and
        // shrinkage vectors. They are zero when the list is empty.
        var (Acc, Bcc, Icc) =
            CalculateConcreteOnlyPropertiesFromGeometries(geometriesForConcreteOnly, refPoint);

        // All load vectors are in N and N·m, so they can be added directly.
        var P_t_0 = CreateVector.DenseOfArray(new[] { externalAxialForce.Newtons, externalBendingMoment.NewtonMeters});

        // Step 2: Calculate all load vectors
        // 2.1 Creep load vector
        var P_t_0_cp = CalculateCreepForceVector(initialStrainState, creepFactor, cementElasticModulus, Acc, Bcc, Icc);

        // 2.2 Shrinkage load vector
        var P_t_0_cs = CalculateShrinkageForceVector(εcs, Acc, Bcc, effectiveElasticModulus);

        // 2.3 Initial prestress vector
        var P_t_0_re = CalculateInitialPrestressForceVector(finalSection, initialSection, refPoint);

        // 2.4 Relaxation load vector
        var P_t_0_rel = CalculateRelaxationForceVector(finalSection, initialStresses.StrandStresses,
            parameters.RelaxationParameter, refPoint);

        // 2.5 Δf_cp,0 load vector
        var f_cp_0 = Calculate_f_cp_0(finalSection, initialSection, initialStrainState, refPoint);

        // Step 3: Solve for the final strain state
        // Use external forces + time-dependent effects
        var P_t_0_total = P_t_0 - P_t_0_cp + P_t_0_cs - P_t_0_re + P_t_0_rel + f_cp_0;

        // Calculate flexibility matrix and solve for final strains
        var flexibilityMatrix = CalculateFlexibilityMatrix(Ac, Bc, Ic, effectiveElasticModulus);
        // The result is the change in reference-axis strain and curvature from t0 to t, not the
        // total strain.
        var final_strains_0_to_t = flexibilityMatrix * P_t_0_total;

        // The sign convention is strain at height y = ε_r − κ·(y − y_ref), and every vector and
        // stress below relies on it.
        var (final_eps_r_0_to_t, final_kappa_0_to_t) = (final_strains_0_to_t[0], final_strains_0_to_t[1]);

        // Step 4: Calculate final prestress stress (σpt) from elastic strain
        var strandReinforcementStresses = CalculateFinalPrestressStress(finalSection, initialSection,
            initialStrainState,
            final_eps_r_0_to_t, final_kappa_0_to_t, parameters, refPoint);

        // Step 5: Calculate final stresses
        // Use the effective modulus and external forces to calculate stresses correctly
        var longTermStresses = CalculateLongTermStresses(finalSection, final_eps_r_0_to_t, final_kappa_0_to_t,
            effectiveElasticModulus,
            refPoint, strandReinforcementStresses, εcs, creepFactor, initialStresses, isCracked);


        // Step 6: Create results
        return new LongTermAnalysisResults
        {
            Stresses = longTermStresses,
            EffectiveElasticModulus = cementElasticModulus / (1.0 + φ * φ_max),
            CalculationMethod = "Age-adjusted Effective Modulus Method (AEMM)"
        };
    }

    /// <summary>
    /// Calculates the initial strain state from the initial section.
    /// </summary>
    /// <remarks>
    /// Yes, you can calculate initial strains from a given prestressed section.
    /// </remarks>
    /// <param name="section">The prestressed section with initial prestress.</param>
    /// <param name="externalAxialForce">The external axial forces.</param>
    /// <param name="externalBendingMoment">The external bending moments.</param>
    /// <returns>An initial strain calculation result.</returns>
    public static StrainState CalculateInitialStrainState(
        PrestressedSection section,
        Force externalAxialForce,
        Torque externalBendingMoment,
        Point referencePoint,
        Pressure E_cm_0)
    {
        // Apply initial prestress about the cross-section's reference point
        var (initialPrestressAxialAction, initialPrestressMoment) =
        InitialPrestressActionOnTheSection(section, section.Tendons, referencePoint);

        // Calculate total initial forces
        var totalAxialForce = externalAxialForce + initialPrestressAxialAction;
        // The cracking check below uses the external axial force alone, not this total including
        // prestress.
        var totalMoment = externalBendingMoment + initialPrestressMoment;

        Area Ac;
        Volume Bc;
        AreaMomentOfInertia Ic;
        var crackingMoment = section.CalculateCrackingMoment(externalAxialForce);
        // Only the external moment is compared, so prestress moment never triggers the cracked
        // branch.
        if (Math.Abs(externalBendingMoment.NewtonMeters) > Math.Abs(crackingMoment.NewtonMeters))
        {
            // Cracked transformed section from the self-consistent solver
            var selfConsistent = SelfConsistentCrackedSolver.Solve(
                section, externalAxialForce, externalBendingMoment);
            // The cracked geometry comes from external loads alone and is transformed to E_cm_0,
            // the same modulus the flexibility matrix uses.
            var crackedProps = PropertyCalculator.CalculateElasticProperties(
                selfConsistent.CrackedGeometries,
                referencePoint,
                new CompoundGeometry(selfConsistent.CrackedGeometries)).GetTransformedProperties(E_cm_0);
            Ac = crackedProps.Area;
            Bc = crackedProps.S_x;
            Ic = crackedProps.I_xx;
        }
        else
        {
            // Uncracked
            var uncrackedProps = section.GetElasticPropertiesAboutPoint(referencePoint).GetTransformedProperties(E_cm_0);
            Ac = uncrackedProps.Area;
            Bc = uncrackedProps.S_x;
            Ic = uncrackedProps.I_xx;
        }

        // If the properties give A·I = S², the factor is infinite and the strains become
        // non-finite without an exception.
        var flexibilityMatrix = CalculateFlexibilityMatrix(Ac, Bc, Ic, E_cm_0);

        // P vector: total forces [N, M] about the reference point
        var pVector = CreateVector.DenseOfArray(new[] { totalAxialForce.Newtons, totalMoment.NewtonMeters });

        // Solve for strains: ε = F × P
        var strainVector = flexibilityMatrix * pVector;

        var (Eps_r, Kappa) = (strainVector[0], strainVector[1]);

        return new StrainState
        {
            StrainAtReferenceAxis = Eps_r,
            Curvature = Kappa,
            ReferencePoint = referencePoint,
        };
    }

    /// <summary>
    /// An empty list returns zeros, which makes the creep and shrinkage vectors zero.
    /// </summary>
    private static (Area Ac, Volume Bc, AreaMomentOfInertia Ic) CalculateConcreteOnlyPropertiesFromGeometries(
        List<CPGeom> concreteGeometries,
        Point referencePoint)
    {
        if (concreteGeometries.Count == 0)
        {
            return (Area.Zero, Volume.Zero, AreaMomentOfInertia.Zero);
        }

        // Calculate geometric properties of concrete-only geometries
        var concreteCompoundGeometry = new CompoundGeometry(concreteGeometries);
        var geometricProperties =
            PropertyCalculator.CalculateGeometricProperties(concreteGeometries, referencePoint: referencePoint,
                compoundGeometry: concreteCompoundGeometry);

        return (geometricProperties.Area, geometricProperties.S_x, geometricProperties.I_xx);
    }

    /// <summary>
    /// This is Fe0·E·[[A, −B], [−B, I]]·[ε_r, κ], the stiffness form whose inverse is built in
    /// CalculateFlexibilityMatrix. The −B terms follow from strain = ε_r − κ·e.
    /// </summary>
    public static Vector<double> CalculateCreepForceVector(
        StrainState initialStrainState,
        double Fe0,
        Pressure Ecm0,
        Area Ac,
        Volume Bc,
        AreaMomentOfInertia Ic)
    {
        var εr = initialStrainState.StrainAtReferenceAxis;
        var κ = initialStrainState.Curvature;
        var fecp_n = Fe0 * Ecm0.Pascals * (Ac.SquareMeters * εr - Bc.CubicMeters * κ);
        var fecp_m = Fe0 * Ecm0.Pascals * (-Bc.CubicMeters * εr + Ic.MetersToTheFourth * κ);
        return CreateVector.DenseOfArray([fecp_n, fecp_m]);
    }

    /// <summary>
    /// For example, Ac = 0.2 m², E_eff = 10 GPa and εcs = −300e-6 give N = −600 kN. M is
    /// −B·E_eff·εcs, matching the creep vector's sign convention.
    /// </summary>
    public static Vector<double> CalculateShrinkageForceVector(
        double shrinkageStrain,
        Area Ac,
        Volume Bc,
        Pressure EcEff)
    {
        var εcs = shrinkageStrain;
        var fecs_n = (Ac * EcEff * εcs).Newtons;
        var fecs_m = -Bc.CubicMeters * EcEff.Pascals * εcs;
        return CreateVector.DenseOfArray([fecs_n, fecs_m]);
    }

    public static Vector<double> CalculateInitialPrestressForceVector(
        PrestressedSection section,
        PrestressedSection initialSection,
        Point referencePoint)
    {
        // Strands are taken from the final section but their actions from the initial one.
        // InitialActionOf throws for any final bonded strand the initial section has no action
        // for.
        var (N0, M0) = InitialPrestressActionOnTheSection(initialSection, section.BondedStrandGeometries, referencePoint);
        // Negated so the caller can subtract it, together with the other prestress terms, in the
        // load total.
        return CreateVector.DenseOfArray([-N0.Newtons, -M0.NewtonMeters]);
    }

    private static (Force N0, Torque M0) InitialPrestressActionOnTheSection(PrestressedSection initialSection,
        IEnumerable<StrandGeometry> tendons, Point referencePoint)
    {
        var totalAxial = Force.Zero;
        var totalMoment = Torque.Zero;
        foreach (var tendon in tendons)
        {
            var action = InitialActionOf(initialSection, tendon);
            totalAxial += action.AxialOnTheSection;
            totalMoment += action.MomentOnTheSectionAbout(referencePoint);
        }

        return (totalAxial, totalMoment);
    }

    /// <summary>
    /// The action a tendon exerts on the <b>given</b> section — looked up,
    /// not assumed.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The section neither bonds the tendon nor leaves it unbonded: it was
    /// never part of the section. Reporting that is safer than pretending
    /// the tendon acts.
    /// </exception>
    private static TendonAction InitialActionOf(PrestressedSection initialSection, StrandGeometry tendon)
    {
        // Matching uses StrandGeometry's == operator, and the first match is returned.
        foreach (var action in initialSection.TendonActionsOnTransformedSection)
        {
            if (action.Tendon == tendon) return action;
        }

        throw new InvalidOperationException(
            $"The strand at ({tendon.Centroid.X.Millimeters:F1}, {tendon.Centroid.Y.Millimeters:F1}) mm is neither " +
            "bonded nor unbonded in the section the losses start from, so its initial stress is undefined.");
    }

    /// <summary>
    /// Force per strand is σ(t0)·A·relaxationParameter. For example, 1200 MPa × 140 mm² × 0.03 =
    /// 5040 N. The moment is −e·F, consistent with strain = ε_r − κ·e.
    /// </summary>
    public static Vector<double> CalculateRelaxationForceVector(
        PrestressedSection section,
        ReinforcementStresses strandStresses_t0,
        double relaxationParameter,
        Point referencePoint)
    {
        double f_rel_0 = 0.0;
        double m_rel_0 = 0.0;
        foreach (var strandGeom in section.BondedStrandGeometries)
        {
            var A_k = strandGeom.Area;
            var eccentricity = strandGeom.Centroid.Y - referencePoint.Y;
            var sigma_rk_t0 = strandStresses_t0.GetStress(strandGeom.Geom);
            var relax_force = sigma_rk_t0.Pascals * A_k.SquareMeters * relaxationParameter;
            var relax_moment = -eccentricity.Meters * relax_force;
            f_rel_0 += relax_force;
            m_rel_0 += relax_moment;
        }

        return CreateVector.DenseOfArray([f_rel_0, m_rel_0]);
    }

    public static Vector<double> Calculate_f_cp_0(PrestressedSection finalSection, PrestressedSection initialSection,
        StrainState strainState_t0, Point referencePoint)
    {
        // Add additional prestress loss due to elastic shortening of newly bonded strands.
        // Only strands in finalSection.BondedStrandGeometries that are not in
        // initialSection.BondedStrandGeometries are newly bonded (e.g. unbonded → bonded).
        double f_cp_0 = 0.0;
        double m_cp_0 = 0.0;
        // Except uses default equality and yields distinct elements, so a strand listed twice
        // counts once.
        var newlyBondedStrands = finalSection.BondedStrandGeometries
            .Except(initialSection.BondedStrandGeometries)
            .ToList();
        foreach (var strandGeom in newlyBondedStrands)
        {
            var E_k = strandGeom.Material.ElasticModulus;
            var A_k = strandGeom.Area;
            var eccentricity = strandGeom.Centroid.Y - referencePoint.Y;
            // Strain at the strand from the t0 plane, using the same ε_r − κ·e convention.
            var strainAtStrand = strainState_t0.StrainAtReferenceAxis - strainState_t0.Curvature * eccentricity.Meters;
            var force = (A_k * E_k * strainAtStrand).Newtons;
            var moment = -eccentricity.Meters * force;
            f_cp_0 += force;
            m_cp_0 += moment;
        }
        return CreateVector.DenseOfArray([f_cp_0, m_cp_0]);
    }

    private static ReinforcementStresses CalculateFinalPrestressStress(
        PrestressedSection finalSection,
        PrestressedSection initialSection,
        StrainState strainState_t0,
        double ε_r_k,
        double κ_k,
        TimeDependentParameters parameters,
        Point refPoint)
    {
        var strandStressList = new List<ReinforcementStress>();
        foreach (var strandGeometry in finalSection.BondedStrandGeometries)
        {
            // True only for strands unbonded in the initial section and bonded in the final one.
            // Only those have their t0 concrete strain removed below.
            var isNewlyBondedAndNotUnbonded = initialSection.UnbondedStrandGeometries.Contains(strandGeometry);
            var E_k = strandGeometry.Material.ElasticModulus.Pascals;
            // Initial steel strain, from the stress the initial section applies to the strand.
            var sigma_pt_0 = InitialActionOf(initialSection, strandGeometry).StressAtItsDatum.Pascals / E_k;
            // This is the relaxation part of that initial strain. With parameter 0.03 it is ≈
            // 0.000185.
            var eta_p = sigma_pt_0 * parameters.RelaxationParameter;

            var eccentricity = (strandGeometry.Centroid.Y - refPoint.Y).Meters;
            var strain_kappa = ε_r_k - eccentricity * κ_k;
            var newlyBondedStrain = isNewlyBondedAndNotUnbonded ? strainState_t0.StrainAtReferenceAxis - eccentricity * strainState_t0.Curvature : 0;
            // Stress = E_k × (strain change + initial steel strain − relaxation strain − the t0
            // strain of newly bonded strands). The t0 strain is subtracted because those strands
            // were not bonded when it occurred.
            var sigma_pt_k = E_k * (strain_kappa - newlyBondedStrain + sigma_pt_0 - eta_p);
            strandStressList.Add(new ReinforcementStress(strandGeometry.Centroid, sigma_pt_k.Pascals(), null));
        }
        return new ReinforcementStresses(strandStressList);
    }

    private static StressAnalysisResult CalculateLongTermStresses(
        PrestressedSection section,
        double ε_r_k,
        double κ_k,
        Pressure E_c_eff,
        Point referencePoint,
        ReinforcementStresses strandStresses,
        double ε_cs_k,
        double Fe_0,
        StressAnalysisResult initialStresses,
        bool isCracked)
    {
        // This may return null. The rebar method then yields empty stresses instead of failing.
        var rebarMaterial = section.GetRebarMaterialSafe();

        var concreteStressField = CalculateConcreteStressesAemm(section, ε_r_k, κ_k, E_c_eff, referencePoint, ε_cs_k,
            Fe_0, initialStresses.ConcreteStressField, isCracked);
        var rebarStresses = CalculateRebarStressesAemm(section, ε_r_k, κ_k, rebarMaterial, referencePoint);
        return new StressAnalysisResult(concreteStressField, rebarStresses, strandStresses);
    }

    private static ConcreteStressField CalculateConcreteStressesAemm(
        PrestressedSection section,
        double ε_r_k,
        double κ_k,
        Pressure E_c_eff,
        Point referencePoint,
        double ε_cs_k,
        double Fe_0,
        ConcreteStressField initialStressField,
        bool isCracked)
    {
        // AEMM Formula: σ_cp,t_k,∞ = E_cm,eff × (ε_r_k − z_k × κ_k − ε_cs,∞) + F_e0 × σ_p,t_k
        //
        // Here:
        // - ε_r_k and κ_k are derived from external forces/moments + FIXED AEMM factors
        // - NO longitudinal sustained force is included in the stress calculation
        // - NO iteration is performed on the longitudinal force
        // - The effective modulus accounts for all time-dependent effects
        // Use the exact triangulation mesh the initial stress field was evaluated on.
        // Regenerating a mesh for each of the 0–0, 0–∞ and possibly modified geometry
        // pairs would make those stress fields index-misaligned for any further
        // point-wise combination.
        IMesh mesh = initialStressField.Mesh;
        var meshValues = new double[mesh.Vertices.Count];
        int i = 0;
        foreach (var vert in mesh.Vertices)
        {
            // Calculate strain at mesh point using the manually adjusted strain state
            var point = new Point(vert.X.Meters(), vert.Y.Meters());
            var z = (point.Y - referencePoint.Y).Meters; // Vertical distance from reference point
            var epsilon_kappa = ε_r_k - (z * κ_k); // plane section strain

            // Calculate AEMM stress using effective modulus
            // Use initialStressField to determine if concrete is cracked (zero stress) or uncracked (non-zero stress)
            var initialStress = initialStressField.GetStressAt(point);
            // Vertices whose initial stress is under 1 Pa stay at zero whatever the long-term
            // strain. Fe_0 here is the creep factor, applied to the initial stress.
            var concrete_stress = Math.Abs(initialStress.Pascals) < 1.0
                ? Pressure.Zero // Cracked: no stress
                : E_c_eff * (epsilon_kappa - ε_cs_k) + Fe_0 * initialStress; // Uncracked: stress from prestress and strain

            meshValues[i++] = concrete_stress.Pascals;
        }

        var meshStressData = MeshStressData.OverMeshVertices(mesh, meshValues);
        // The isCracked flag is passed through as decided in CalculateLongTermEffects.
        return new ConcreteStressField([meshStressData], section.ConcreteGeometries, isCracked);
    }

    private static ReinforcementStresses CalculateRebarStressesAemm(
        PrestressedSection section,
        double ε_r_k,
        double κ_k,
        SteelBar? rebarMaterial,
        Point referencePoint)
    {
        // Rebar stresses are computed only when both a material and bars exist.
        if (rebarMaterial == null || section.LumpedReinforcementGeometries.Count == 0)
        {
            return ReinforcementStresses.Empty();
        }

        var rebarStressList = new List<ReinforcementStress>();

        // Calculate longitudinal bar stresses using AEMM formula
        // AEMM Formula: σ_s,t_k,∞ = E_s × (ε_r_k − z_k × κ_k)
        //
        // Here:
        // - ε_r_k and κ_k are derived from external forces/moments + FIXED AEMM factors
        // - NO longitudinal sustained force is included in the stress calculation
        // - NO iteration is performed on the longitudinal force
        // - The effective modulus accounts for all time-dependent effects
        var E_s = rebarMaterial.ElasticModulus;
        foreach (var svrBar in section.LumpedReinforcementGeometries)
        {
            // Calculate strain at longitudinal bar position using manually adjusted strain state
            var barY = svrBar.Centroid.Y;
            var eccentricity = barY - referencePoint.Y;
            // Rebar takes the full long-term strain change with no shrinkage term, at its own
            // modulus E_s.
            var strain = ε_r_k - (eccentricity.Meters * κ_k);

            // Calculate AEMM stress: σ_s,t_k,∞ = E_s × (ε_r_k − z_k × κ_k)
            var stress = E_s * strain;

            // Create reinforcement stress
            rebarStressList.Add(new ReinforcementStress(svrBar.Centroid, stress, null));
        }
        return new ReinforcementStresses(rebarStressList);
    }

    /// <summary>
    /// Selects the geometry of each composite condition: the self-consistent
    /// cracked geometry when cracked, the gross geometry otherwise.
    /// </summary>
    private static (List<CPGeom> geometriesForEffectiveProps, List<CPGeom> geometriesForConcreteOnly) GetGeometriesForAnalysis(bool isCracked,
        PrestressedSection initialSection,
        PrestressedSection finalSection,
        Torque externalBendingMoment, Force externalAxialForce)
    {
        if (isCracked)
        {
            // Use the self-consistent cracked geometry
            var selfConsistentResult = SelfConsistentCrackedSolver.Solve(initialSection, externalAxialForce, externalBendingMoment);
            var finalCrackedResult = SelfConsistentCrackedSolver.Solve(finalSection, externalAxialForce, externalBendingMoment);
            // As in the uncracked path, the effective list comes from the final section and the
            // concrete-only list from the initial section, each solved under external loads.
            var concreteGeometriesCracked = selfConsistentResult.CrackedGeometries
                .Where(g => g.Material is Concrete)
                .ToList();
            return (finalCrackedResult.CrackedGeometries, concreteGeometriesCracked);
        }
        else
        {
            // Uncracked
            return (finalSection.AllGeometries.ToList(), initialSection.ConcreteGeometries.ToList());
        }
    }

    private static (Area Ac, Volume Bc, AreaMomentOfInertia Ic) CalculateAgeAdjustedPropertiesFromGeometries(List<CPGeom> geometries, Point referencePoint, Pressure E_c_eff)
    {
        if (geometries.Count == 0)
        {
            return (Area.Zero, Volume.Zero, AreaMomentOfInertia.Zero);
        }

        // Clone all geometries and replace their properties with age-adjusted effective properties
        var modifiedGeometries = new List<CPGeom>();
        foreach (var geom in geometries)
        {
            var concreteMaterial = geom.Material as Concrete;
            if (concreteMaterial != null)
            {
                // Clone using 'with' expression with the age-adjusted stress-strain profile
                var modifiedConcreteMaterial = concreteMaterial with
                {
                    StressStrainProfile = ConcreteLinearProfile.Create(E_c_eff)
                };
                var modifiedGeom = new CPGeom(geom.Polygon, modifiedConcreteMaterial);
                modifiedGeometries.Add(modifiedGeom);
            }
            else
            {
                // Non-concrete geometry, keep as is
                modifiedGeometries.Add(geom);
            }
        }

        // Calculate geometric properties using age-adjusted effective modulus
        var compoundGeometry = new CompoundGeometry(modifiedGeometries);
        var geometricProperties = PropertyCalculator.CalculateElasticProperties(modifiedGeometries,
                referencePoint: referencePoint, compoundGeometry: compoundGeometry)
            .GetTransformedProperties(E_c_eff);

        return (geometricProperties.Area, geometricProperties.S_x, geometricProperties.I_xx);
    }

    private static Matrix<double> CalculateFlexibilityMatrix(Area A, Volume S, AreaMomentOfInertia I,
        Pressure E_cm)
    {
        // Calculate flexibility matrix: F = (1/(E_cm,eff × (A × I - S²))) × [[I, S], [S, A]]
        var determinant = A.SquareMeters * I.MetersToTheFourth - S.CubicMeters * S.CubicMeters;
        var factor = 1.0 / (E_cm.Pascals * determinant);

        var f11 = factor * I.MetersToTheFourth; // I/E_cm,eff
        var f12 = factor * S.CubicMeters; // S/E_cm,eff
        var f21 = factor * S.CubicMeters; // S/E_cm,eff
        var f22 = factor * A.SquareMeters; // A/E_cm,eff

        return CreateMatrix.DenseOfArray(new double[,]
        {
            { f11, f12 },
            { f21, f22 }
        });
    }

}
