/*
 * Builds every design check for one beam or slab cross section inside the constructor and exposes
 * the results as read-only properties. Sectional result envelopes give the shear and moment
 * values. The signs of the ULS moments decide which edge is in tension: a negative minimum moment
 * activates the upper edge and a positive maximum activates the lower edge. Minimum reinforcement,
 * shear resistance, SLS stiffness calculations and crack widths are then derived per edge. The
 * per-edge LongReinfCalc objects must exist before the governing SLS result and the crack-width
 * inputs are taken from them. A null section stops early.
 */
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Core.Result;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Model.Calculators;
using MathNet.Numerics;
using UnitsNet;

namespace BeamEC2.Model.CodeCheck;

public class ConcreteDesignSection
{
    public ConcreteDesignSection(XKey xKey, 
        IConcreteSection concreteSection, 
        ConcreteMaterial concrete, 
        CrossSectionReinforcement reinforcementUpperEdge, 
        CrossSectionReinforcement reinforcementLowerEdge,  
        ShearReinforcementGroup shearReinforcementGroup,       
        IReadOnlyCollection<SectionalResult> resultsULS,
        IReadOnlyCollection<SectionalResult> resultsACC, 
        IReadOnlyCollection<SectionalResult> resultsSlsCrackWidth, 
        Torque M_maxULS,
        Torque M_minULS,
        Force V_maxULS_Red,
        Force V_minULS_Red,
        Force VmaxULS_Red_Design,
        Force VminULS_Red_Design,
        Force VmaxACC_Red_Design,
        Force VminACC_Red_Design,
        Calculation<double> creep,
        Calculation<double> shrinkage,
        CalculationSettings calculationSettings,
        INationalAnnex nationalAnnex)
    {        
        bool considerSectionCracked = calculationSettings.ConsiderAllSectionsCracked;
        bool considerShrinkageInStressCalculations = calculationSettings.ConsiderShrinkageInStressCalculations;

        // With no section, only the edge calculations and shear results are assigned, the shear
        // results as Error. Every other property keeps its default, so callers should check
        // ConcreteSection before reading other results.
        if (concreteSection == null)
        {
            LowerEdgeCalcs = default;
            UpperEdgeCalcs = default;
            ShearCalcsULS = ShearReinforcementResult.Error;
            ShearCalcsACC = ShearReinforcementResult.Error;
            return;
        }

        this.XKey = xKey;
        
        this.ConcreteSection = concreteSection;
        this.ReinforcementUpperEdge = reinforcementUpperEdge;
        this.ReinforcementLowerEdge = reinforcementLowerEdge;
        
        // Rounding to 0.001 kNm makes tiny moments such as -0.0004 kNm compare as zero, so they do
        // not activate the tension-edge checks below.
        MmaxULS = M_maxULS.KilonewtonMeters.Round(3).KilonewtonMeters();
        MminULS = M_minULS.KilonewtonMeters.Round(3).KilonewtonMeters();
        VmaxULS_Red = V_maxULS_Red;
        VminULS_Red = V_minULS_Red;
        Creep = creep;
        Shrinkage = shrinkage;
        CalculationSettings = calculationSettings;
        ConsiderSectionCracked = considerSectionCracked;
        // The absolute envelope is the larger of the maximum and the negated minimum, e.g. Vmax =
        // 40 kN and Vmin = -65 kN give 65 kN.
        VmaxAbsULS_Red = VmaxULS_Red.Max(-VminULS_Red);
        VmaxAbsULS_Red_Design = VmaxULS_Red_Design.Max(-VminULS_Red_Design);
        VmaxAbsACC_Red_Design = VmaxACC_Red_Design.Max(-VminACC_Red_Design);
        // DefaultIfEmpty supplies one default element, so Max and Min do not throw on an empty
        // result collection.
        VmaxULS = resultsULS
            .DefaultIfEmpty()
            .Max(x => x.Vmax);
        VminULS = resultsULS
            .DefaultIfEmpty()
            .Min(x => x.Vmin);
        VmaxAbsULS = VmaxULS.Max(-VminULS);        
        // Same absolute-envelope rule as VmaxAbsULS, applied directly to the accidental results.
        VmaxAbsACC = resultsACC.DefaultIfEmpty().Max(x => x.Vmax).Max(-resultsACC.DefaultIfEmpty().Min(x => x.Vmin));
        Mmin_SLSCrackWidth_long = resultsSlsCrackWidth
            .DefaultIfEmpty()
            .Min(x => x.Mmin);
        Mmax_SLSCrackWidth_long = resultsSlsCrackWidth
            .DefaultIfEmpty()
            .Max(x=> x.Mmax);
        // Only long-term crack-width moments come from results; the short-term ones are fixed at
        // zero here.
        Mmin_SLSCrackWidth_short = Torque.Zero;
        Mmax_SLSCrackWidth_short = Torque.Zero;
        
        //start: minimum reinforcement part
        Pressure fyk = concrete.LongitudinalReinforcementQuality.fyk / concrete.NationalAnnex.gamma_s;
        
        Calculation<Length> reinforcementLever9211_ue;
        Calculation<Length> reinforcementLever9211_le;
        Calculation<Area> As_min9211_ue;
        Calculation<Area> As_min9211_le;
        
        // The upper edge is in tension only for a strictly negative minimum moment. Zero or
        // positive gives a zero area and zero lever, which makes MRd_min9211_ue zero too.
        if (!(MminULS < Torque.Zero))
        {
            As_min9211_ue = Calculation<Area>.Success(Area.Zero);
            reinforcementLever9211_ue = Calculation<Length>.Success(Length.Zero);
        }
        else
        {
            (As_min9211_ue, reinforcementLever9211_ue) = MinLongitudinalReinforcementCalculator.GetMinimumLongitudinalReinforcement9211(
                concreteSection.UpperEdgeTensionCalculations, 
                concrete.ConcreteQuality.fctm, concrete.LongitudinalReinforcementQuality.fyk, 
                reinforcementUpperEdge, 
                concrete.UpperEdgeReinforcementLayoutParameters,
                concreteSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection);
        }
        
        if (!(MmaxULS > Torque.Zero))
        {
            As_min9211_le = Calculation<Area>.Success(Area.Zero);
            reinforcementLever9211_le = Calculation<Length>.Success(Length.Zero);
        }
        else
        {
            (As_min9211_le, reinforcementLever9211_le) = MinLongitudinalReinforcementCalculator.GetMinimumLongitudinalReinforcement9211(
                concreteSection.LowerEdgeTensionCalculations, 
                concrete.ConcreteQuality.fctm, concrete.LongitudinalReinforcementQuality.fyk, 
                reinforcementLowerEdge, 
                concrete.LowerEdgeReinforcementLayoutParameters,
                concreteSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection);
        }

        this.As_min9211_ue = As_min9211_ue;
        this.As_min9211_le = As_min9211_le;

        // The fyk variable already holds fyk divided by gamma_s, and 0.9 scales the lever arm.
        // Example: 500 mm², 500/1.15 ≈ 435 MPa and a 450 mm lever give 500e-6 × 435e6 × 0.9 × 0.45
        // ≈ 88.1 kNm.
        MRd_min9211_ue = As_min9211_ue.Result * fyk * 0.9 * reinforcementLever9211_ue.Result;
        MRd_min9211_le = As_min9211_le.Result * fyk * 0.9 * reinforcementLever9211_le.Result;
        
        // The 7.3.2 area is calculated when the edge is in tension or when the pure-tension
        // setting is on, which forces both edges. Otherwise it is a zero result labelled "No
        // tension on this edge."
        As_min732_ue = MminULS < Torque.Zero || calculationSettings.Is732PureTension
            ? MinLongitudinalReinforcementCalculator.GetMinimumLongitudinalReinforcement732(
                nationalAnnex, 
                concreteSection.UpperEdgeTensionCalculations,
                concrete.ConcreteQuality, 
                calculationSettings.Is732PureTension, 
                calculationSettings.ReinforcementStress732)
            : Calculation<Area>.Custom(Area.Zero, "A" + "s,min".Sub(),
                x => x.ToUnitValue(),
                "No tension on this edge.");
        As_min732_le = MmaxULS > Torque.Zero || calculationSettings.Is732PureTension
            ? MinLongitudinalReinforcementCalculator.GetMinimumLongitudinalReinforcement732(
                nationalAnnex, 
                concreteSection.LowerEdgeTensionCalculations,
                concrete.ConcreteQuality, 
                calculationSettings.Is732PureTension,
                calculationSettings.ReinforcementStress732)
            : Calculation<Area>.Custom(Area.Zero, "A" + "s,min".Sub(),
                x => x.ToUnitValue(),
                "No tension on this edge.");

        MRd_min732_ue = As_min732_ue.Result * fyk * 0.9 * 0.9 * concreteSection.Height;
        MRd_min732_le = As_min732_le.Result * fyk * 0.9 * 0.9 * concreteSection.Height;
        //end: minimum reinforcement part
        
        
        ReinforcementPercentage = (reinforcementUpperEdge.Area + reinforcementLowerEdge.Area) / concreteSection.Area;
        
        // The edge with the larger moment magnitude supplies the longitudinal area and effective
        // height used for shear, and ties go to the lower edge. Example: MmaxULS = 120 kNm and
        // MminULS = -150 kNm give 120 >= 150 false, so the upper edge is used.
        Calculation<Area> reinforcementAreas = MmaxULS >= -MminULS ? reinforcementLowerEdge.Area : reinforcementUpperEdge.Area;
        Calculation<Length> reinforcementLever = MmaxULS >= -MminULS ? reinforcementLowerEdge.EffectiveHeight : reinforcementUpperEdge.EffectiveHeight;
        
        this.ShearReinforcementGroup = shearReinforcementGroup;
        
        // The ULS and accidental shear results differ only in the concrete partial factor. Without
        // a shear group, area and spacing fall back to zero and the diameter passes as null.
        ShearCalcsULS = new ShearReinforcementResult(this.ShearReinforcementGroup?.ShearArea ?? Area.Zero, this.ShearReinforcementGroup?.Spacing ?? Length.Zero, concreteSection, concrete,
            reinforcementLever, reinforcementAreas, concrete.NationalAnnex.gamma_c, 
            calculationSettings.FireResistanceClass922, 
            ShearReinforcementGroup?.Diameter);
        ShearCalcsACC = new ShearReinforcementResult(this.ShearReinforcementGroup?.ShearArea ?? Area.Zero, this.ShearReinforcementGroup?.Spacing ?? Length.Zero, concreteSection, concrete,
            reinforcementLever, reinforcementAreas, concrete.NationalAnnex.gamma_c_ACC, 
            calculationSettings.FireResistanceClass922, 
            ShearReinforcementGroup?.Diameter);
        
        
        //start: 43.2, unif. distributed reinforcement until maximum moment
        
        Torque MEdMax_SLSCrackWidth = Torque.Zero.Max(-resultsSlsCrackWidth.DefaultIfEmpty().Min(x => x.Mmin));
        // The largest hogging SLS moment is turned positive and clamped at zero, e.g. Mmin = -80
        // kNm gives 80 kNm. If all Mmin values are positive, the upper edge is analysed with zero
        // moment. The lower edge is passed as the opposite reinforcement.
        UpperEdgeCalcs = new LongReinfCalc(MEdMax_SLSCrackWidth, Torque.Zero,
            concreteSection.UpperEdgeTensionCalculations, reinforcementUpperEdge, reinforcementLowerEdge,
            creep, shrinkage, concrete, concrete.ExposureClassOutputParameters_UpperEdge.CrackSafetyFactor, considerSectionCracked, considerShrinkageInStressCalculations, false);
        
        // Lower-edge counterpart: the largest sagging SLS moment, clamped at zero, with the upper
        // edge as the opposite reinforcement.
        Torque MEdMax_SLSCrackWidth2 = Torque.Zero.Max(resultsSlsCrackWidth.DefaultIfEmpty().Max(x=> x.Mmax));
        LowerEdgeCalcs = new LongReinfCalc(MEdMax_SLSCrackWidth2, Torque.Zero,
            concreteSection.LowerEdgeTensionCalculations, reinforcementLowerEdge, reinforcementUpperEdge,
            creep, shrinkage, concrete, concrete.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor, considerSectionCracked, considerShrinkageInStressCalculations, false);

        // Moments are compared after rounding to 0.01 kNm, and the upper edge governs only when
        // its moment is strictly larger. So 80.004 against 80.001 ties and picks the lower edge.
        // When the upper edge is chosen, the with expression copies its result with every
        // curvature negated, leaving UpperEdgeCalcs unchanged.
        var mostUnfavourableLoadSlsCrackWidth = MEdMax_SLSCrackWidth2.KilonewtonMeters.Round(2) <
                                                MEdMax_SLSCrackWidth.KilonewtonMeters.Round(2)
            ? UpperEdgeCalcs.SLSCalculations with
            {
                Curvature_load_I = -UpperEdgeCalcs.SLSCalculations.Curvature_load_I,                
                Curvature_shrinkage_I = -UpperEdgeCalcs.SLSCalculations.Curvature_shrinkage_I,
                Curvature_inclTensedConc = -UpperEdgeCalcs.SLSCalculations.Curvature_inclTensedConc,
                Curvature_inclTensedConc_load = -UpperEdgeCalcs.SLSCalculations.Curvature_inclTensedConc_load,
                Curvature_inclTensedConc_shrinkage = -UpperEdgeCalcs.SLSCalculations.Curvature_inclTensedConc_shrinkage,
                Curvature_exclTensedConc = -UpperEdgeCalcs.SLSCalculations.Curvature_exclTensedConc,
                Curvature_exclTensedConc_load = -UpperEdgeCalcs.SLSCalculations.Curvature_exclTensedConc_load,
                Curvature_exclTensedConc_shrinkage = -UpperEdgeCalcs.SLSCalculations.Curvature_exclTensedConc_shrinkage
            }
            : LowerEdgeCalcs.SLSCalculations;
                
        SLSCalculations = mostUnfavourableLoadSlsCrackWidth;
        //end: 43.2, unif. distributed reinforcement until maximum moment
        
        
        //start:crackWidth
        var sigma_s732 = Calculation<Pressure>.UserDefined(calculationSettings.ReinforcementStress732, "\\sigma" +"s".Sub(), x => x.ToUnitValue(1));
        
        // With end restraint, the neutral axis depth and concrete stress are set to zero.
        // Otherwise they come from the edge's SLS results. The steel stress is always the user-set
        // 7.3.2 value.
        SLS_Results sls_ue = calculationSettings.RestraintType732 == RestraintType732.EndRestraint
            ? new SLS_Results(Calculation<double>.Success(2), Calculation<Length>.Success(Length.Zero), 
                Calculation<Pressure>.Success(Pressure.Zero),sigma_s732)
            : new SLS_Results(Calculation<double>.Success(2), UpperEdgeCalcs.SLSResults.x, UpperEdgeCalcs.SLSResults.sigma_cc,sigma_s732);
        SLS_Results sls_le = calculationSettings.RestraintType732 == RestraintType732.EndRestraint
            ? new SLS_Results(Calculation<double>.Success(2), Calculation<Length>.Success(Length.Zero),
                Calculation<Pressure>.Success(Pressure.Zero), sigma_s732)
            : new SLS_Results(Calculation<double>.Success(2), LowerEdgeCalcs.SLSResults.x,
                LowerEdgeCalcs.SLSResults.sigma_cc, sigma_s732);

        // Crack width is calculated only when the setting is on and the edge has bars; otherwise
        // it is zero. The opposite edge's reinforcement and the shrinkage result are passed along.
        wk_732_ue = calculationSettings.CalculateCrackWidth732 && reinforcementUpperEdge.Any()
            ? CrackWidthCalculator.GetCrackWidth(
                concreteSection.UpperEdgeTensionCalculations,
                reinforcementUpperEdge,
                concrete.ConcreteQuality.fctm,
                concrete.LongitudinalReinforcementQuality.Es,
                concrete.ConcreteQuality.Ecm,
                sls_ue,
                nationalAnnex,
                calculationSettings.Is732PureTension,
                reinforcementLowerEdge,
                calculationSettings.RestraintType732,
                calculationSettings.RestraintFactor732,
                shrinkage)
            : Calculation<Length>.Success(Length.Zero);

        wk_732_le = calculationSettings.CalculateCrackWidth732 && reinforcementLowerEdge.Any()
            ? CrackWidthCalculator.GetCrackWidth(
                concreteSection.LowerEdgeTensionCalculations,
                reinforcementLowerEdge,
                concrete.ConcreteQuality.fctm,
                concrete.LongitudinalReinforcementQuality.Es,
                concrete.ConcreteQuality.Ecm,
                sls_le,
                nationalAnnex,
                calculationSettings.Is732PureTension,
                reinforcementUpperEdge,
                calculationSettings.RestraintType732,
                calculationSettings.RestraintFactor732,
                shrinkage)
            : Calculation<Length>.Success(Length.Zero);

        //end:crackWidth
    }

    /// <summary>
    /// Position key of this section; left at its default when the section is null.
    /// </summary>
    public XKey XKey { get; }

    public IConcreteSection ConcreteSection { get; }

    public CrossSectionReinforcement ReinforcementUpperEdge { get; }

    public CrossSectionReinforcement ReinforcementLowerEdge { get; }

    /// <summary>
    /// Smallest SLS crack-width moment from the results, stored without clamping, unlike the moment
    /// used for UpperEdgeCalcs.
    /// </summary>
    public Torque Mmin_SLSCrackWidth_long { get; }
    
    public Torque Mmin_SLSCrackWidth_short { get; }
    
    public Torque Mmax_SLSCrackWidth_long { get; }
    
    public Torque Mmax_SLSCrackWidth_short { get; }
    
    /// <summary>
    /// Raw extremes of the ULS results before any reduction; the _Red values come in as constructor
    /// arguments.
    /// </summary>
    public Force VmaxULS { get; }
    
    public Force VminULS { get; }
    
    public Force VmaxAbsULS { get; }
    
    public Force VmaxAbsACC { get; }
    
    public Force VmaxULS_Red { get; }

    public Force VminULS_Red { get; }
    
    public Calculation<double> Creep { get; }
    
    public Calculation<double> Shrinkage { get; }
    public CalculationSettings CalculationSettings { get; }
    
    /// <summary>
    /// Copied from CalculationSettings.ConsiderAllSectionsCracked and passed to both edge
    /// calculations.
    /// </summary>
    public bool ConsiderSectionCracked { get; }
    
    public Force VmaxAbsULS_Red { get; }
    
    public Force VmaxAbsULS_Red_Design { get; }
    
    public Force VmaxAbsACC_Red_Design { get; }
    
    /// <summary>
    /// Rounded to three decimals in kNm, which is the value the edge-tension checks compare against
    /// zero.
    /// </summary>
    public Torque MmaxULS { get; }
    
    public Torque MminULS { get; }
    
    /// <summary>
    /// Not set by the constructor: it stays null unless given in an object initializer.
    /// </summary>
    public double? MomentRedistributionRatio_UpperEdge { get; init; }
    
    public double? MomentRedistributionRatio_LowerEdge { get; init; }
    
    /// <summary>
    /// Zero when the upper edge is not in tension, because the area and lever are both zero then.
    /// </summary>
    public Calculation<Torque> MRd_min9211_ue { get; }
    
    public Calculation<Torque> MRd_min9211_le { get; }
    
    /// <summary>
    /// Either the calculator result or a zero result carrying an explanatory note, never null once
    /// a section is given.
    /// </summary>
    public Calculation<Area> As_min732_ue { get; }
    
    public Calculation<Area> As_min732_le { get; }
    
    public Calculation<Area> As_min9211_ue { get; }
    
    public Calculation<Area> As_min9211_le { get; }
    
    public Calculation<Torque> MRd_min732_ue { get; }
    
    public Calculation<Torque> MRd_min732_le { get; }

    /// <summary>
    /// Zero when crack-width calculation is off or the upper edge has no reinforcement.
    /// </summary>
    public Calculation<Length> wk_732_ue { get; }

    public Calculation<Length> wk_732_le { get; }

    
    /// <summary>
    /// Null when the section is null; otherwise driven by the clamped largest sagging SLS moment.
    /// </summary>
    public LongReinfCalc LowerEdgeCalcs { get; }
    
    public LongReinfCalc UpperEdgeCalcs { get; }
    
    public ShearReinforcementGroup ShearReinforcementGroup{get;}

    /// <summary>
    /// Uses the ULS concrete partial factor; set to Error when the section is null.
    /// </summary>
    public ShearReinforcementResult ShearCalcsULS { get; }
    public ShearReinforcementResult ShearCalcsACC { get; }
    
    /// <summary>
    /// Holds the governing edge's SLS calculation, with curvatures negated when the upper edge
    /// governs.
    /// </summary>
    public SLS_CrossSectionCalculation SLSCalculations { get; }
    
    /// <summary>
    /// Total longitudinal area divided by gross section area, as a fraction, e.g. 1600 mm² over
    /// 0.15 m² gives about 0.0107.
    /// </summary>
    public double ReinforcementPercentage { get; }

    /// <summary>
    /// Identifies the section by its XKey only, e.g. for lists or debugging.
    /// </summary>
    public override string ToString()
    {
        return $"DesignSection x={XKey}";
    }
}
