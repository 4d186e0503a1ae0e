using BeamEC2.Core.Design;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using FluentResults;
using System;
using System.Linq;
using UnitsNet;

namespace BeamEC2.Model.CodeCheck;

/// <summary>
/// Holds no fields; every design call keeps its state in locals and rebuilds the reinforcement from
/// an empty layout.
/// </summary>
public static class LongReinfDesignEngine
{
    /// <summary>
    /// Flags so a combined ULS and SLS check can report both failures at once as ULS |
    /// SLS_CrackWidth, value 3, which the final switch in Design tests with HasFlag.
    /// </summary>
    [Flags]
    private enum DesignFailureReason
    {
        None = 0,
        ULS = 1,
        SLS_CrackWidth = 2
    }

    /// <summary>
    /// IsYielding guards every growth loop in Design: layers and bars are added only while the
    /// result is invalid and still yielding, so a non-yielding result ends the search.
    /// </summary>
    private record struct DesignResult(bool IsValid, bool IsYielding, DesignFailureReason FailureReason = DesignFailureReason.None);

    /// <summary>
    /// Combined ULS + SLS design: find the minimum reinforcement that satisfies
    /// both ULS moment capacity and SLS crack width.
    /// </summary>
    public static Result<CrossSectionReinforcement> DesignULSandSLS(
        Torque M_ULS,
        Torque M_long,
        Torque M_short,
        double desiredUtilizationRatio,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        ReinforcementLayoutParameters reinforcementLayoutParameters,
        IConcreteQuality concreteQuality,
        IReinforcementQuality reinforcementQuality,
        INationalAnnex nationalAnnex,
        Calculation<double> phi_creep,
        Calculation<double> shrinkage,
        Length w_max,
        double crackSafetyFactor,
        Length sideCover,
        Length shearDiameter,
        bool isSlabStripSection,
        Area As_min_732,
        bool considerShrinkageInStressCalcs,
        SourceCache<DesignCheck, string> designChecks,
        bool addMinimumReinforcementWithoutTension = false,
        CrossSectionReinforcement? oppositeReinforcement = null)
    {
        // A null opposite layout becomes Empty so GetSLSResult always receives a layout for the
        // other face.
        var slsOpposite = oppositeReinforcement ?? CrossSectionReinforcement.Empty;

        // Captures all inputs so Design only passes the candidate layout; it runs once per trial
        // layout, so its cost multiplies with the number of trials.
        DesignResult GetDesignResult(CrossSectionReinforcement reinforcement)
        {
            // Design values are derived here: fyd = fyk / gamma_s, fcd = fck / gamma_c and yield
            // strain eps_sy = fyd / Es; for example fyk 500 MPa and gamma_s 1.15 give fyd about
            // 434.8 MPa, and with Es 200 GPa eps_sy is about 0.00217.
            var uls = GetULSResult(
                M_ULS,
                reinforcementQuality.fyk / nationalAnnex.gamma_s,
                concreteQuality.fck / nationalAnnex.gamma_c,
                concreteQuality.fck,
                concreteQuality.eps_cu,
                reinforcementQuality.fyk / nationalAnnex.gamma_s / reinforcementQuality.Es,
                concreteSectionCalculations,
                reinforcement,
                desiredUtilizationRatio);

            var sls = GetSLSResult(
                M_long, M_short,
                concreteSectionCalculations, concreteQuality, reinforcementQuality,
                nationalAnnex, reinforcement, slsOpposite,
                crackSafetyFactor, phi_creep, shrinkage, w_max, desiredUtilizationRatio,
                considerShrinkageInStressCalcs);

            // Valid only when both checks pass; yielding comes from ULS alone because the SLS
            // result always reports yielding, and the failure bits are ORed so a double failure
            // keeps both flags.
            return new DesignResult(
                uls.IsValid && sls.IsValid,
                uls.IsYielding,
                uls.FailureReason | sls.FailureReason);
        }

        // M_ULS feeds Design's near-zero shortcut and the one-bar minimum rule, not only the
        // capacity check.
        return Design(M_ULS, GetDesignResult, concreteSectionCalculations, concreteQuality, reinforcementQuality, sideCover, shearDiameter, reinforcementLayoutParameters, isSlabStripSection, As_min_732, designChecks, addMinimumReinforcementWithoutTension);
    }
    
    /// <summary>
    /// ULS only design: find minimum reinforcement that satisfies ULS moment capacity.
    /// Uses M_ULS as the design moment for both reinforcement sizing and the 9.2.1.1 check.
    /// </summary>
    public static Result<CrossSectionReinforcement> DesignULS(
        double desiredUtilizationRatio,
        Torque M_ULS,
        Area As_min_732,
        Length shearDiameter,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        ReinforcementLayoutParameters reinforcementLayoutParameters,
        IConcreteQuality concreteQuality,
        IReinforcementQuality reinforcementQuality,
        INationalAnnex nationalAnnex,
        Length sideCover,
        bool isSlabStripSection,
        SourceCache<DesignCheck, string> designChecks,
        bool addMinimumReinforcementWithoutTension = false)
    {
        // A negative moment throws instead of returning a failed Result, so callers must pass the
        // moment's magnitude.
        if (M_ULS < Torque.Zero)
            throw new ArgumentOutOfRangeException(nameof(M_ULS), "Moment must be non-negative.");

        DesignResult GetDesignResult(CrossSectionReinforcement reinforcement)
        {
            return GetULSResult(M_ULS,
                reinforcementQuality.fyk / nationalAnnex.gamma_s,
                concreteQuality.fck / nationalAnnex.gamma_c,
                concreteQuality.fck,
                concreteQuality.eps_cu,
                reinforcementQuality.fyk / nationalAnnex.gamma_s / reinforcementQuality.Es,
                concreteSectionCalculations,
                reinforcement,
                desiredUtilizationRatio);
        }

        return Design(M_ULS, GetDesignResult, concreteSectionCalculations, concreteQuality, reinforcementQuality, sideCover, shearDiameter, reinforcementLayoutParameters, isSlabStripSection, As_min_732, designChecks, addMinimumReinforcementWithoutTension);
    }

    /// <summary>
    /// SLS only design: find minimum reinforcement that satisfies SLS crack width.
    /// Uses max(M_long, M_short) for initial sizing.
    /// </summary>
    public static Result<CrossSectionReinforcement> DesignSLS(
        double desiredUtilizationRatio,
        Torque M_long,
        Torque M_short,
        Area As_min_732,
        Length shearDiameter,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        ReinforcementLayoutParameters reinforcementLayoutParameters,
        IConcreteQuality concreteQuality,
        IReinforcementQuality reinforcementQuality,
        INationalAnnex nationalAnnex,
        double crackSafetyFactor,
        Length w_max,
        Calculation<double> phi_creep,
        Calculation<double> shrinkage,
        Length sideCover,
        bool isSlabStripSection,
        bool considerShrinkageInStressCalcs,
        SourceCache<DesignCheck, string> designChecks,
        bool addMinimumReinforcementWithoutTension = false,
        CrossSectionReinforcement? oppositeReinforcement = null)
    {
        var slsOpposite = oppositeReinforcement ?? CrossSectionReinforcement.Empty;

        DesignResult GetDesignResult(CrossSectionReinforcement reinforcement)
        {
            return GetSLSResult(M_long, M_short,
                concreteSectionCalculations, concreteQuality, reinforcementQuality,
                nationalAnnex, reinforcement, slsOpposite,
                crackSafetyFactor, phi_creep, shrinkage, w_max, desiredUtilizationRatio,
                considerShrinkageInStressCalcs);
        }

        // For SLS-only, use max(M_long, M_short) for adding initial layers
        var M_design = MathHelper.Max(M_long, M_short);
        // In Design this value only drives the zero-moment shortcut and the minimum bar count; the
        // crack check itself still evaluates both moments.
        return Design(M_design, GetDesignResult, concreteSectionCalculations, concreteQuality, reinforcementQuality, sideCover, shearDiameter, reinforcementLayoutParameters, isSlabStripSection, As_min_732, designChecks, addMinimumReinforcementWithoutTension);
    }

    private static DesignResult GetULSResult(
        Torque M_ULS, Pressure fyd, Pressure fcd, Pressure fck, double eps_cu, double eps_sy,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        CrossSectionReinforcement reinforcement, double desiredUtilizationRatio)
    {
        // A moment of 0.1 N·m or less counts as zero and passes without calling Get_MRd; reporting
        // yielding keeps Design's loop guards satisfied, and on an empty layout it also avoids the
        // Max over zero layers below.
        if (M_ULS.Abs() <= 0.1.NewtonMeters())
        {
            return new DesignResult(IsValid: true, IsYielding: true);
        }

        // Get_MRd returns the resisting moment with the neutral axis depth x; x may not exceed
        // Height minus the largest DistanceToEdge, so Height 500 mm with layers 50 mm and 100 mm
        // from the edge allows x up to 400 mm.
        var (MRd, neutralAxisDepth) = concreteSectionCalculations.Get_MRd(reinforcement, fyd, fcd, fck);

        var conditionSizingBarLayer =
            neutralAxisDepth <= concreteSectionCalculations.Height -
            reinforcement.ReinforcementLayers.Max(x => x.DistanceToEdge);

        //EN 1992 - 5.10.4 eq.5.23 check
        bool isULSValid = M_ULS / MRd <= desiredUtilizationRatio;

        // Both conditions must hold, so a neutral axis beyond the innermost layer also counts as
        // non-yielding and stops further growth as over-reinforced.
        bool isYielding = IsYielding(reinforcement.EffectiveHeight, neutralAxisDepth, eps_cu, eps_sy) && conditionSizingBarLayer;

        return new DesignResult(isULSValid, isYielding, isULSValid ? DesignFailureReason.None : DesignFailureReason.ULS);
    }

    /// <summary>
    /// Steel strain from a linear profile with eps_cu at the extreme fibre is eps_cu (d / x − 1);
    /// with eps_cu 0.0035 and d 450 mm, x 150 mm gives 0.007 (yielding for eps_sy 0.00217) while x
    /// 300 mm gives 0.00175 (not yielding).
    /// </summary>
    private static bool IsYielding(Length d, Length x, double eps_cu, double eps_sy) => (eps_cu * (d / x - 1)) >= eps_sy;

    private static DesignResult GetSLSResult(
        Torque M_long, Torque M_short,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        IConcreteQuality concreteQuality, IReinforcementQuality reinforcementQuality,
        INationalAnnex nationalAnnex,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement,
        double crackSafetyFactor,
        Calculation<double> phi_creep, Calculation<double> shrinkage, Length w_max, double desiredUtilizationRatio,
        bool considerShrinkageInStressCalcs)
    {
        // Both service moments at or below 0.1 N·m pass with no stress or crack calculation.
        if (M_long.Abs() <= 0.1.NewtonMeters() && M_short.Abs() <= 0.1.NewtonMeters())
        {
            return new DesignResult(IsValid: true, IsYielding: true);
        }

        // Normal forces are zero, so only the short-term and long-term moments load the section;
        // the opposite layout takes part in the stress calculation here.
        var sls_result = concreteSectionCalculations.CalculateSLS(
            Force.Zero, Force.Zero,
            M_short, M_long,
            reinforcement, oppositeReinforcement,
            concreteQuality, reinforcementQuality,
            phi_creep, shrinkage, nationalAnnex,
            crackSafetyFactor,
            considerSectionCracked: false,
            considerShrinkageInStressCalcs: considerShrinkageInStressCalcs,
            considerSectionUncracked: false);

        // Crack width is taken from the stresses in sls_result.Results; this call gets no opposite
        // layout and always uses end restraint.
        var wk = CrackWidthCalculator.GetCrackWidth(
            concreteSectionCalculations, reinforcement,
            concreteQuality.fctm, reinforcementQuality.Es, concreteQuality.Ecm,
            sls_result.Results, nationalAnnex,
            considerPureTension: false,
            oppositeReinforcement: null,
            restraintType: RestraintType732.EndRestraint);

        // Example: wk 0.25 mm against w_max 0.3 mm gives 0.83, which passes for a desired ratio of
        // 1.0 but fails for 0.8.
        bool isValid = wk / w_max <= desiredUtilizationRatio;
        // Always reports yielding, so an SLS-only failure never stops the growth loops; they keep
        // adding steel until the crack width passes.
        return new DesignResult(isValid, IsYielding: true, isValid ? DesignFailureReason.None : DesignFailureReason.SLS_CrackWidth);
    }

    /// <summary>
    /// Shared iterative design loop: add layers, check design, reduce bars, handle yielding
    /// </summary>
    private static Result<CrossSectionReinforcement> Design(
        Torque M_ULS,
        Func<CrossSectionReinforcement, DesignResult> getDesignResult,
        ConcreteSectionCalculationsBase concreteSectionCalculations,
        IConcreteQuality concreteQuality, IReinforcementQuality reinforcementQuality,
        Length sideCover, Length shearDiameter,
        ReinforcementLayoutParameters reinforcementLayoutParameters,
        bool isSlabStripSection, Area As_min_732,
        SourceCache<DesignCheck, string> designChecks,
        bool addMinimumReinforcementWithoutTension)
    {
        // Starts with no bars; slab strips get zero side cover, and the width at any height z is
        // read from ReinforcementWidth(z).Result.
        var reinforcement = new CrossSectionReinforcement(concreteSectionCalculations.Height,
            z => concreteSectionCalculations.ReinforcementWidth(z).Result,
            isSlabStripSection ? Length.Zero : sideCover, shearDiameter, isSlabStripSection);

        var reinforcementDiameter = reinforcementLayoutParameters.ReinforcementDiameter;
        var cover = reinforcementLayoutParameters.ActualCover;
        var barCenterSpacing = reinforcementLayoutParameters.ActualBarCenterSpacing;
        var layerCenterSpacing = reinforcementLayoutParameters.ActualLayerCenterSpacing;

        // The 7.3.2 minimum is dropped only when that check exists and is deactivated; a missing
        // entry keeps As_min_732.
        var m732 = designChecks.Lookup("7.3.2");
        var effective_As_min_732 = m732.HasValue && !m732.Value.IsActivated ? Area.Zero : As_min_732;

        // With no moment, no 7.3.2 minimum and no forced reinforcement, the bare section is tried
        // first and returned without bars if it passes; otherwise the layer loop runs as usual.
        if (!addMinimumReinforcementWithoutTension &&
                   M_ULS.Abs() <= 0.1.NewtonMeters() &&
                   effective_As_min_732.Abs() <= 0.1.SquareMillimeters())
        {
            var result = getDesignResult(reinforcement);
            if (result.IsValid)
                return Result.Ok(reinforcement);
        }

        DesignResult designResult;
        // Adds at least one full layer; the limit test follows the check, so a sixth layer fails
        // the design even if it would have passed.
        do
        {
            reinforcement = reinforcement.AddFullReinforcementLayer(reinforcementDiameter, cover, shearDiameter,
                barCenterSpacing, layerCenterSpacing);
            designResult = getDesignResult(reinforcement);

            if (reinforcement.ReinforcementLayers.Count > 5)
                return Result.Fail("Too many Reinforcement Layers are required. Try increasing the Reinforcement Diameter.");
        } while (!designResult.IsValid && designResult.IsYielding);

        var As_min = MathHelper.Max(MinLongitudinalReinforcementCalculator.GetMinimumLongitudinalReinforcement9211(concreteSectionCalculations, concreteQuality.fctm, reinforcementQuality.fyk, reinforcement, reinforcementLayoutParameters, isSlabStripSection).Item1.Result, effective_As_min_732);

        var rebarsRequired = As_min.Abs() > 0.1.SquareMillimeters();

        // No bars when no minimum area applies, one bar for a near-zero moment that is not forced,
        // a fractional count for slab strips, and a truncated count plus one otherwise; As_min 300
        // mm² with 16 mm bars (about 201 mm² each) gives 1.49, so a beam gets 2 bars and a slab
        // strip 1.49.
        var minBarNumber = !rebarsRequired ? 0d : (M_ULS.Abs() <= 0.1.NewtonMeters() && !addMinimumReinforcementWithoutTension) ? 1d : (isSlabStripSection) ? As_min / (Math.PI * reinforcementDiameter * reinforcementDiameter / 4) : (int)(As_min / (Math.PI * reinforcementDiameter * reinforcementDiameter / 4)) + 1;

        // Lifts a fractional slab-strip count below one, such as 0.6, up to one bar whenever any
        // area is required.
        minBarNumber = Math.Max(minBarNumber, rebarsRequired ? 1 : 0);

        // Twice the height, capped at 250 mm: height 100 mm gives 200 mm and height 200 mm gives
        // 250 mm.
        var maximumBarCenterSpacing = MathHelper.Min(2 * concreteSectionCalculations.Height, 250.Millimeters());

        // The layer-loop result only bounds the search; a layer is removed and minBarNumber bars
        // are placed at edge distance cover plus half a bar diameter.
        reinforcement = reinforcement.RemoveReinforcementLayer();
        reinforcement = reinforcement.AddReinforcementBar(minBarNumber, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + 0.5 * reinforcementDiameter);

        designResult = getDesignResult(reinforcement);

        // This loop has no upper bound of its own. It ends when getDesignResult returns a valid
        // result, or when the steel no longer yields, which ends the design as over-reinforced.
        while (!designResult.IsValid && designResult.IsYielding)
        {
            // Adds one whole bar per trial until the check passes or the steel stops yielding.
            reinforcement = reinforcement.AddReinforcementBar(1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
            designResult = getDesignResult(reinforcement);
        }

        // Leaving the loop invalid means the last trial was non-yielding, so the section is
        // reported as over-reinforced.
        if (!designResult.IsValid)
            return Result.Fail(
                "Cross section is overreinforced, reinforcement is not yielding in ULS. Try a larger cross section.");

        if (isSlabStripSection && designChecks.Lookup("9.3.1.1(3)") is { HasValue: true } && designChecks.Lookup("9.3.1.1(3)").Value.IsActivated)
        {
            while (reinforcement.MinimumBarCenterSpacing.Result > maximumBarCenterSpacing)
            {
                reinforcement = reinforcement.AddReinforcementBar(1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                designResult = getDesignResult(reinforcement);
                while (!designResult.IsValid)
                {
                    reinforcement = reinforcement.AddReinforcementBar(1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                    designResult = getDesignResult(reinforcement);
                }
            }
        }

        if (isSlabStripSection)
        {
            // First trim step: one bar is removed only if the remaining count stays above
            // minBarNumber, then 0.1 bar is added back until valid; for example 5 bars with a
            // minimum of 3.2 drop to 4 and grow to 4.1, 4.2 and so on if 4 fails.
            if (reinforcement.NumberOfBars > 1 && reinforcement.NumberOfBars - 1 > minBarNumber)
            {
                reinforcement = reinforcement.RemoveReinforcementBar(1);
                designResult = getDesignResult(reinforcement);
                while (!designResult.IsValid)
                {
                    reinforcement = reinforcement.AddReinforcementBar(0.1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                    designResult = getDesignResult(reinforcement);
                }

                // The spacing limit is enforced again at 0.1-bar resolution, since the trim may
                // have widened the spacing.
                if (isSlabStripSection && designChecks.Lookup("9.3.1.1(3)") is { HasValue: true } && designChecks.Lookup("9.3.1.1(3)").Value.IsActivated)
                {
                    while (reinforcement.MinimumBarCenterSpacing.Result > maximumBarCenterSpacing)
                    {
                        reinforcement = reinforcement.AddReinforcementBar(0.1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                        designResult = getDesignResult(reinforcement);
                        while (!designResult.IsValid)
                        {
                            reinforcement = reinforcement.AddReinforcementBar(0.1, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                            designResult = getDesignResult(reinforcement);
                        }
                    }
                }
            }

            // Second trim step at 0.1 with refill in 0.01 steps, so slab strip results are
            // resolved to hundredths of a bar.
            if (reinforcement.NumberOfBars > 0.1 && reinforcement.NumberOfBars - 0.1 > minBarNumber)
            {
                reinforcement = reinforcement.RemoveReinforcementBar(0.1);
                designResult = getDesignResult(reinforcement);
                while (!designResult.IsValid)
                {
                    reinforcement = reinforcement.AddReinforcementBar(0.01, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                    designResult = getDesignResult(reinforcement);
                }

                // The spacing limit is enforced once more at 0.01-bar resolution after the finer
                // trim.
                if (isSlabStripSection && designChecks.Lookup("9.3.1.1(3)") is { HasValue: true } && designChecks.Lookup("9.3.1.1(3)").Value.IsActivated)
                {
                    while (reinforcement.MinimumBarCenterSpacing.Result > maximumBarCenterSpacing)
                    {
                        reinforcement = reinforcement.AddReinforcementBar(0.01, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                        designResult = getDesignResult(reinforcement);
                        while (!designResult.IsValid)
                        {
                            reinforcement = reinforcement.AddReinforcementBar(0.01, reinforcementDiameter, barCenterSpacing, layerCenterSpacing, cover + (0.5 * reinforcementDiameter));
                            designResult = getDesignResult(reinforcement);
                        }
                    }
                }
            }
        }

        // Only a valid and yielding result succeeds; the combined-flag case must come before the
        // single-flag cases, because value 3 matches neither constant. A valid but non-yielding
        // result falls to the last arm and is reported as over-reinforced.
        return designResult switch
        {
            { IsValid: true, IsYielding: true } => Result.Ok(reinforcement),
            { IsValid: false, IsYielding: true } => designResult.FailureReason switch
            {
                var failure when
                    failure.HasFlag(DesignFailureReason.ULS) &&
                    failure.HasFlag(DesignFailureReason.SLS_CrackWidth) =>
                    Result.Fail("Could not satisfy both ULS moment capacity and SLS crack width requirements. Try a larger cross section."),
                DesignFailureReason.ULS =>
                    Result.Fail("ULS moment capacity insufficient. Try a larger cross section or higher concrete strength."),
                DesignFailureReason.SLS_CrackWidth =>
                    Result.Fail("SLS crack width requirement could not be met. Try more reinforcement or a wider cross section."),
                _ =>
                    Result.Fail("Could not design reinforcement. Try a larger cross section."),
            },
            _ => Result.Fail(
                "Cross section is overreinforced, reinforcement is not yielding in ULS. Try a larger cross section."),
        };
    }
}
