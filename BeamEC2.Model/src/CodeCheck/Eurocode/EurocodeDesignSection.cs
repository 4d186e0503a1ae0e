/*
 * Evaluates one beam cross-section against Eurocode 2 checks and turns each result into a
 * utilization ratio η with LaTeX report lines. The constructor reads the section's edge
 * calculations (moment resistance, crack width, stresses, shear, reinforcement layout) and the
 * beam's material and settings, then derives every ratio and stores it in a read-only Calculation
 * property. Only after all ratios exist does it enumerate CheckULS, CheckSLS and CheckDetailing,
 * which read those properties and wrap them as DesignCheck records with clause references. Many
 * failed inputs become errors valued at infinity, so they win any maximum taken over ratios.
 * Static helpers build the shear, moment-redistribution, cover and combined-area calculations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Eurocode;
using BeamEC2.Utilities;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Model.CodeCheck.Eurocode;

/// <summary>
/// Holds the utilization ratios and grouped design checks for one design section. Except for
/// CoverDesignCheck, every value is fixed once the constructor returns.
/// </summary>
public class EurocodeDesignSection
{
    /// <summary>
    /// All work happens here, in a fixed order: the edge ratios, then the governing ratios per
    /// topic, then the overall maximum and the spacing ratios, and last the check lists. The check
    /// lists must come last because the iterator methods read the properties assigned above them.
    /// </summary>
    public EurocodeDesignSection(ConcreteDesignSection ds, BeamModel beam)
    {
        DesignSection = ds;

        // xKey supplies the "Section at x" header line that is prepended to almost every report
        // below, and also the location printed in error messages.
        var xKey = ds.XKey;

        #region Moment Resistance

        // The upper edge resists the hogging moment (MminULS) and the lower edge the sagging
        // moment (MmaxULS). Each MRd is a Calculation that may have failed.
        var upperEdgeMrd = ds.UpperEdgeCalcs.MRd;
        var lowerEdgeMrd = ds.LowerEdgeCalcs.MRd;

        #endregion Moment Resistance

        #region Crack Width

        // Crack widths per edge. A failed wk is not treated as infinite: it becomes a zero ratio,
        // or an error valued at 0 when the edge is cracked.
        var upperEdgeWk = ds.UpperEdgeCalcs.wk;
        var lowerEdgeWk = ds.LowerEdgeCalcs.wk;

        #endregion Crack Width

        #region Input

        // gm_conc is read from fck. It is the divisor in the 7.2(2) limit of 0.6·fck. fcm feeds
        // the 3.1.3(2) limit of 0.4·fcm, and fyk the reinforcement stress ratio.
        var gm_conc = beam.ConcreteMaterial.ConcreteQuality.fck;
        var fcm = beam.ConcreteMaterial.ConcreteQuality.fcm;

        var fyk = beam.ConcreteMaterial.LongitudinalReinforcementQuality.fyk;

        // MaximumCrackWidth is nullable per edge. When it has no value, the crack width ratio
        // becomes 0 with a note instead of a division.
        var maxCrackWidth_upper = beam.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth;
        var maxCrackWidth_lower = beam.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth;

        #endregion Input

        #region UtilizationRatio Moment

        // Upper-edge moment ratio. MminULS is negated so that a hogging moment gives a positive
        // ratio, e.g. MminULS = −120 kNm and MRd = 150 kNm give η = 0.8. If MRd failed, the result
        // is an error valued at infinity whose message names the section location.
        var _eta1 =
            upperEdgeMrd.WasSuccessful
                ? Calculation<double>.Success(
                    -ds.MminULS / upperEdgeMrd.Result, $"\\eta",
                    $"\\frac{{ -M{"min,ULS".Sub()} }}{{ {upperEdgeMrd.Symbol} }}",
                    $@"\frac{{ {(-ds.MminULS).KilonewtonMeters.RoundToDisplayStringLatex(0, 1)} }}{{ {upperEdgeMrd.ResStr} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        upperEdgeMrd.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                            xKey.X.ToUnitValue(0, 1, ""), ""))
                            .ToList()
                    ])
                : Calculation<double>.Error(double.PositiveInfinity,
                    $"Section at x = {xKey.X.ToUnitValue(0, 1, "").ToText(true)}: {upperEdgeMrd.ErrorMessage}");
        // Lower-edge moment ratio MmaxULS / MRd, for example 90 kNm / 120 kNm = 0.75. A failed MRd
        // gives the same kind of infinite error as the upper edge.
        var _eta2 =
            lowerEdgeMrd.WasSuccessful
                ? Calculation<double>.Success(
                    ds.MmaxULS / lowerEdgeMrd.Result, $"\\eta",
                    $"\\frac{{ M{"max,ULS".Sub()} }}{{ {lowerEdgeMrd.Symbol} }}",
                    $@"\frac{{ {ds.MmaxULS.KilonewtonMeters.RoundToDisplayStringLatex(0, 1)} }}{{ {lowerEdgeMrd.ResStr} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        lowerEdgeMrd.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                            xKey.X.ToUnitValue(0, 1, ""), ""))
                            .ToList()
                    ])
                : Calculation<double>.Error(double.PositiveInfinity,
                    $"Section at x = {xKey.X.ToUnitValue(0, 1, "").ToText(true)}: {lowerEdgeMrd.ErrorMessage}");

        // When both edges succeed, the larger ratio governs, and a tie picks the lower edge.
        // Otherwise the result is an infinite error carrying the upper edge's message if the upper
        // edge failed, and the lower edge's message if not.
        UtilizationRatio_Moment = _eta1.WasSuccessful && _eta2.WasSuccessful
            ? (_eta1.Result > _eta2.Result ? _eta1 : _eta2)
            : Calculation<double>.Error(double.PositiveInfinity,
                _eta1.WasSuccessful ? _eta2.ErrorMessage : _eta1.ErrorMessage);

        #endregion UtilizationRatio Moment

        #region UtilizationRatio Shear

        // The ULS and accidental shear ratios are built by the same helper. A failed resistance
        // comes back as an error valued at infinity, as a failed moment resistance does.
        var etaULS = GetEta(ds.VmaxAbsULS, ds.VmaxAbsULS_Red_Design, ds.ShearCalcsULS, xKey);
        // Uses the same GetEta path as the ULS ratio, with the accidental shear forces and
        // resistances.
        var etaACC = GetEta(ds.VmaxAbsACC, ds.VmaxAbsACC_Red_Design, ds.ShearCalcsACC, xKey);

        // The accidental ratio is taken only when it compares greater, so a tie keeps the ULS
        // ratio.
        UtilizationRatio_ShearForce = etaACC > etaULS ? etaACC : etaULS;

        #endregion UtilizationRatio Shear

        #region UtilizationRatio CrackWidth

        // An edge counts as cracked here only when its crack width calculation failed and the SLS
        // IsCracked indicator is greater than 1. Both conditions must hold.
        var upperEdgeIsCracked = (!upperEdgeWk.WasSuccessful &&
                                  ds.UpperEdgeCalcs.SLSCalculations.IsCracked > 1);
        var lowerEdgeIsCracked = (!lowerEdgeWk.WasSuccessful &&
                                  ds.LowerEdgeCalcs.SLSCalculations.IsCracked > 1);

        // Upper-edge crack ratio has three cases. If wk succeeded and no limit exists, the ratio
        // is 0 with an explanatory note. If wk succeeded and a limit exists, η = wk / wmax, e.g.
        // 0.25 mm / 0.30 mm ≈ 0.83. If wk failed, the ratio is 0 and carries wk's error message
        // and equations.
        var eta1 =
            upperEdgeWk.WasSuccessful
                ? (!maxCrackWidth_upper.HasValue
                    ? Calculation<double>.Custom(0.0,
                        upperEdgeWk.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                            xKey.X.ToUnitValue(0, 1, ""), "")).ToList(),
                        "\\eta",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        "No crack-width limit is defined for this exposure class.")
                    : Calculation<double>.Success(
                        upperEdgeWk.Result / maxCrackWidth_upper.Value, $"\\eta",
                        $"\\frac{{ {upperEdgeWk.Symbol} }}{{ w{"max".Sub()} }}",
                        $@"\frac{{ {upperEdgeWk.ResStr} }}{{ {maxCrackWidth_upper.Value.ToUnitValue(2, 0, "").ToLaTeX(false)} }}",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        [
                            upperEdgeWk.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                                xKey.X.ToUnitValue(0, 1, ""), ""))
                                .ToList()
                        ]))
                : Calculation<double>.Custom(0.0, upperEdgeWk.LatexEquationLines, "\\eta",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""), upperEdgeWk.ErrorMessage);
        // Same three cases for the lower edge, using its own exposure-class limit.
        var eta2 =
            lowerEdgeWk.WasSuccessful
                ? (!maxCrackWidth_lower.HasValue
                    ? Calculation<double>.Custom(0.0,
                        lowerEdgeWk.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                            xKey.X.ToUnitValue(0, 1, ""), "")).ToList(),
                        "\\eta",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        "No crack-width limit is defined for this exposure class.")
                    : Calculation<double>.Success(
                        lowerEdgeWk.Result / maxCrackWidth_lower.Value, $"\\eta",
                        $"\\frac{{ {lowerEdgeWk.Symbol} }}{{ w{"max".Sub()} }}",
                        $@"\frac{{ {lowerEdgeWk.ResStr} }}{{ {maxCrackWidth_lower.Value.ToUnitValue(2, 0, "").ToLaTeX(false)} }}",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        [
                            lowerEdgeWk.LatexEquationLines.Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                                xKey.X.ToUnitValue(0, 1, ""), "")).ToList()
                        ]))
                : Calculation<double>.Custom(0.0, lowerEdgeWk.LatexEquationLines, "\\eta",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""), lowerEdgeWk.ErrorMessage);


        // A cracked edge overrides both ratios with an error valued at 0, and the message names
        // the upper edge, the lower edge or both. Otherwise the larger edge ratio governs, and a
        // tie picks the lower edge.
        UtilizationRatio_CrackWidth = upperEdgeIsCracked || lowerEdgeIsCracked
            ? Calculation<double>.Error(0,
                $"Section is cracked in {(upperEdgeIsCracked && lowerEdgeIsCracked ? "upper and lower" : (upperEdgeIsCracked ? "upper" : "lower"))} edge and has no reinforcement.")
            : eta1.Result > eta2.Result
                ? eta1
                : eta2;

        #endregion UtilizationRatio CrackWidth

        #region UtilizationRatio CompressiveZone

        // The two limits on x/d that CompressiveZoneCondition can select.
        const double k1 = 0.617;
        const double k0 = 0.45;

        // Any enum value other than the two listed throws NotImplementedException while the
        // section is being built.
        var k = ds.CalculationSettings.CompressiveZoneCondition switch
        {
            CompressiveZoneCondition._045 => k0,
            CompressiveZoneCondition._0617 => k1,
            _ => throw new NotImplementedException()
        };

        // η = x / d / k per edge. For example, x = 90 mm and d = 200 mm with k = 0.45 give 0.45 /
        // 0.45 = 1.0. The Result values are used directly, without checking WasSuccessful.
        var etaUpper = ds.UpperEdgeCalcs.x_ULS.Result / ds.UpperEdgeCalcs.d.Result / k;
        var etaLower = ds.LowerEdgeCalcs.x_ULS.Result / ds.LowerEdgeCalcs.d.Result / k;

        // The edge with the larger η is reported, and a tie picks the lower edge. The report lists
        // the x_ULS equations first, then the d equations, under the section header.
        UtilizationRatio_CompressiveZone = etaUpper > etaLower
            ? Calculation<double>.Success(
                etaUpper, $"\\eta",
                $"\\frac{{ {ds.UpperEdgeCalcs.x_ULS.Symbol} }}{{ {ds.UpperEdgeCalcs.d.Symbol} }} \\cdot \\frac{{ 1 }}{{ {k.RoundToDisplayStringLatex(2, 0)} }}",
                $@"\frac{{ {ds.UpperEdgeCalcs.x_ULS.ResStr} }}{{ {ds.UpperEdgeCalcs.d.ResStr} }} \cdot \frac{{ 1 }}{{ {k.RoundToDisplayStringLatex(2, 0)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    ds.UpperEdgeCalcs.x_ULS.LatexEquationLines
                        .Concat(ds.UpperEdgeCalcs.d.LatexEquationLines)
                        .Prepend(LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), ""))
                        .ToList()
                ])
            : Calculation<double>.Success(
                etaLower, $"\\eta",
                $"\\frac{{ {ds.LowerEdgeCalcs.x_ULS.Symbol} }}{{ {ds.LowerEdgeCalcs.d.Symbol} }} \\cdot \\frac{{ 1 }}{{ {k.RoundToDisplayStringLatex(2, 0)} }}",
                $@"\frac{{ {ds.LowerEdgeCalcs.x_ULS.ResStr} }}{{ {ds.LowerEdgeCalcs.d.ResStr} }} \cdot \frac{{ 1 }}{{ {k.RoundToDisplayStringLatex(2, 0)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    ds.LowerEdgeCalcs.x_ULS.LatexEquationLines
                        .Concat(ds.LowerEdgeCalcs.d.LatexEquationLines)
                        .Prepend(LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), ""))
                        .ToList()
                ]);

        #endregion UtilizationRatio CompressiveZone

        #region UtilizationRatio Moment Redistribution

        // Delegates to a static helper that combines both edges and handles sections with no
        // redistributed moment.
        UtilizationRatio_MomentRedistribution = GetUtilizationRatio_MomentRedistribution(ds, beam);

        #endregion UtilizationRatio Moment Redistribution

        #region UtilizationRatio Reinforcement Tension and Compression Stress

        // sigma_cc is the SLS concrete stress per edge. Both the 3.1.3(2) block and the 7.2(2)
        // block below use it.
        var nominalStressUpperEdge = ds.UpperEdgeCalcs.SLSResults.sigma_cc;
        var nominalStressLowerEdge = ds.LowerEdgeCalcs.SLSResults.sigma_cc;

        // The 3.1.3(2) ratio is computed only when the setting is enabled. It compares the edges
        // by stress and divides the larger stress by 0.4·fcm.
        if (ds.CalculationSettings.IsConcreteStressLimitation313Enabled)
        {
            // Example: 10 MPa / (0.4 · 38 MPa) = 10 / 15.2 ≈ 0.66. A tie between the edge stresses
            // picks the lower edge.
            UtilizationRatio_CompressiveStress313 = nominalStressUpperEdge.Result > nominalStressLowerEdge.Result
                ? Calculation<double>.Success(
                    nominalStressUpperEdge.Result / (0.4 * fcm), $"\\eta",
                    $"\\frac{{ {nominalStressUpperEdge.Symbol} }}{{ 0.4 \\cdot f{"cm".Sub()} }}",
                    $@"\frac{{ {nominalStressUpperEdge.ResStr} }}{{ 0.4 \cdot {fcm.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        nominalStressUpperEdge.LatexEquationLines.Prepend(
                            LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), "")).ToList()
                    ])
                : Calculation<double>.Success(
                    nominalStressLowerEdge.Result / (0.4 * fcm), $"\\eta",
                    $"\\frac{{ {nominalStressLowerEdge.Symbol} }}{{ 0.4 \\cdot f{"cm".Sub()} }}",
                    $@"\frac{{ {nominalStressLowerEdge.ResStr} }}{{ 0.4 \cdot {fcm.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        nominalStressLowerEdge.LatexEquationLines.Prepend(
                            LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), "")).ToList()
                    ]);
        }
        else
        {
            // A disabled check gets a plain 0.0 ratio, and CheckSLS then does not emit the
            // 3.1.3(2) check at all.
            UtilizationRatio_CompressiveStress313 = 0.0;
        }

        // With no SLS combinations marked for crack width, the 7.2(2) ratios below are 0 and carry
        // a note.
        var noLoadCombosMarked = (beam.SlsCombinationsCrackWidth.Count == 0);

        // Only the XD1–XD3 and XS1–XS3 exposure classes trigger the 7.2(2) stress limit on an
        // edge. Every other class yields a zero ratio with a note.
        var isCompression_upper = (beam.ConcreteMaterial.ExposureClass_UpperEdge is
                                       ConcreteExposureClass.XD1
                                       or ConcreteExposureClass.XD2
                                       or ConcreteExposureClass.XD3
                                       or ConcreteExposureClass.XS1
                                       or ConcreteExposureClass.XS2
                                       or ConcreteExposureClass.XS3);
        var isCompression_lower = (beam.ConcreteMaterial.ExposureClass_LowerEdge is
            ConcreteExposureClass.XD1
            or ConcreteExposureClass.XD2
            or ConcreteExposureClass.XD3
            or ConcreteExposureClass.XS1
            or ConcreteExposureClass.XS2
            or ConcreteExposureClass.XS3);

        // The absolute stress is used, so the sign convention of sigma_cc does not matter.
        // Example: |−15 MPa| / (0.6 · 30 MPa) = 15 / 18 ≈ 0.83.
        var eta3 =
            isCompression_upper
                ? (noLoadCombosMarked
                    ? Calculation<double>.Custom(0.0, $"\\eta",
                        x => x.ToUnitValue(2, 0, ""),
                        "No load combinations marked for SLS crack width calculation.")
                    : Calculation<double>.Success(
                        Math.Abs(nominalStressUpperEdge.Result.Megapascals) / (0.6 * gm_conc.Megapascals), $"\\eta",
                        $"\\frac{{ \\left| {nominalStressUpperEdge.Symbol} \\right| }}{{ 0.6 \\cdot f{"ck".Sub()} }}",
                        $@"\frac{{ \left| {nominalStressUpperEdge.ResStr} \right| }}{{ 0.6 \cdot {gm_conc.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        [
                            nominalStressUpperEdge.LatexEquationLines
                                .Prepend(LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), ""))
                                .ToList()
                        ]))
                : Calculation<double>.Custom(0.0, $"\\eta",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    "Not required for exposure classes other than XD, XF and XS.");
        // Lower-edge counterpart of eta3, driven by the lower edge's exposure class.
        var eta4 =
            isCompression_lower
                ? (noLoadCombosMarked
                    ? Calculation<double>.Custom(0.0, $"\\eta",
                        x => x.ToUnitValue(2, 0, ""),
                        "No load combinations marked for SLS crack width calculation.")
                    : Calculation<double>.Success(
                        Math.Abs(nominalStressLowerEdge.Result.Megapascals) / (0.6 * gm_conc.Megapascals), $"\\eta",
                        $"\\frac{{ \\left| {nominalStressLowerEdge.Symbol} \\right| }}{{ 0.6 \\cdot f{"ck".Sub()} }}",
                        $@"\frac{{ \left| {nominalStressLowerEdge.ResStr} \right| }}{{ 0.6 \cdot {gm_conc.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        [
                            nominalStressLowerEdge.LatexEquationLines
                                .Prepend(LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), ""))
                                .ToList()
                        ]))
                : Calculation<double>.Custom(0.0, $"\\eta",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    "Not required for exposure classes other than XD, XF and XS.");

        // The larger of the two 7.2(2) ratios governs, and a tie picks the lower edge.
        UtilizationRatio_CompressiveStress72 = eta3.Result > eta4.Result ? eta3 : eta4;

        // sigma_s is the SLS reinforcement stress per edge, compared against fyk below.
        var nominalReinfStressUpperEdge = ds.UpperEdgeCalcs.SLSResults.sigma_s;
        var nominalReinfStressLowerEdge = ds.LowerEdgeCalcs.SLSResults.sigma_s;

        // The edge with the higher steel stress is reported, with η = σs / fyk, e.g. 400 MPa / 500
        // MPa = 0.8. A tie picks the lower edge.
        UtilizationRatio_ReinforcementStress = nominalReinfStressUpperEdge.Result > nominalReinfStressLowerEdge.Result
            ? Calculation<double>.Success(
                nominalReinfStressUpperEdge.Result / fyk, $"\\eta",
                $"\\frac{{ {nominalReinfStressUpperEdge.Symbol} }}{{ f{"yk".Sub()} }}",
                $@"\frac{{ {nominalReinfStressUpperEdge.ResStr} }}{{ {fyk.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    nominalReinfStressUpperEdge.LatexEquationLines.Prepend(
                        LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), "")).ToList()
                ])
            : Calculation<double>.Success(
                nominalReinfStressLowerEdge.Result / fyk, $"\\eta",
                $"\\frac{{ {nominalReinfStressLowerEdge.Symbol} }}{{ f{"yk".Sub()} }}",
                $@"\frac{{ {nominalReinfStressLowerEdge.ResStr} }}{{ {fyk.Megapascals.RoundToDisplayStringLatex(1, 1)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    nominalReinfStressLowerEdge.LatexEquationLines.Prepend(
                        LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 1, ""), "")).ToList()
                ]);

        #endregion UtilizationRatio Reinforcement Tension and Compression Stress

        #region UtilizationRatio Max

        // Overall governing ratio across seven ratios, chosen by the largest Result. Infinite
        // errors therefore dominate. The moment-redistribution and bar-spacing ratios are not part
        // of this maximum.
        UtilizationRatio_Max = new[]
            {
                UtilizationRatio_Moment,
                UtilizationRatio_ShearForce,
                UtilizationRatio_CrackWidth,
                UtilizationRatio_CompressiveZone,
                UtilizationRatio_CompressiveStress313,
                UtilizationRatio_CompressiveStress72,
                UtilizationRatio_ReinforcementStress
            }
            .MaxBy(x => x.Result);

        #endregion UtilizationRatio Max

        #region UtilizationRatio Detailing

        // Layers are grouped by their distance to the edge. More than one group means layers sit
        // at different depths, and that condition gates the vertical spacing ratio below.
        var upperEdgeLayerGroups =
            ds.ReinforcementUpperEdge
                .ReinforcementLayers
                .GroupBy(x => x.DistanceToEdge)
                .ToList();
        var lowerEdgeLayerGroups =
            ds.ReinforcementLowerEdge
                .ReinforcementLayers
                .GroupBy(x => x.DistanceToEdge)
                .ToList();

        // A null MaxDiameter, as with an edge that has no bars, falls back to zero for the spacing
        // formulas.
        var deltaMaxUpperEdge = ds.ReinforcementUpperEdge.MaxDiameter ?? Length.Zero;
        var deltaMaxLowerEdge = ds.ReinforcementLowerEdge.MaxDiameter ?? Length.Zero;

        // wk holds chp82_k1_bar and wk_layers holds chp82_k1_layer. They are the k1 factors shown
        // in the per-bar and per-layer formulas, while k2 is added to the aggregate size.
        var wk = beam.ConcreteMaterial.NationalAnnex.chp82_k1_bar;
        var wk_layers = beam.ConcreteMaterial.NationalAnnex.chp82_k1_layer;
        var k2 = beam.ConcreteMaterial.NationalAnnex.chp82_k2;
        var aggregateSize = beam.ConcreteMaterial.AggregateSize;

        // Pairs each grouped layer with the next one and keeps the pair whose DistanceToEdge
        // difference is smallest, together with the largest bar diameter in each layer of that
        // pair. With fewer than two groups there is no pair and the result is null.
        var minHorizontalUpper = ds.ReinforcementUpperEdge.GroupedLayers.Count < 2
            ? null
            : ds.ReinforcementUpperEdge.GroupedLayers
                .Zip(ds.ReinforcementUpperEdge.GroupedLayers.Skip(1),
                    (cur, next) => new
                    {
                        spacing = next.DistanceToEdge - cur.DistanceToEdge,
                        diameter1 = cur.MaxDiameter, diameter2 = next.MaxDiameter
                    })
                .MinBy(x => x.spacing);

        // Without a closest pair, both diameters become zero, so the half-diameter deductions in
        // the layer formulas vanish.
        var diameter1_horizontalUpperEdge = minHorizontalUpper?.diameter1 ?? Length.Zero;
        var diameter2_horizontalUpperEdge = minHorizontalUpper?.diameter2 ?? Length.Zero;

        // Same closest-pair search for the lower edge's grouped layers.
        var minHorizontalLower = ds.ReinforcementLowerEdge.GroupedLayers.Count < 2
            ? null
            : ds.ReinforcementLowerEdge.GroupedLayers
                .Zip(ds.ReinforcementLowerEdge.GroupedLayers.Skip(1),
                    (cur, next) => new
                    {
                        spacing = next.DistanceToEdge - cur.DistanceToEdge,
                        diameter1 = cur.MaxDiameter, diameter2 = next.MaxDiameter
                    })
                .MinBy(x => x.spacing);

        var diameter1_horizontalLowerEdge = minHorizontalLower?.diameter1 ?? Length.Zero;
        var diameter2_horizontalLowerEdge = minHorizontalLower?.diameter2 ?? Length.Zero;

        // Required free gap between bars equals the required centre spacing minus the largest
        // diameter. For example, a required centre spacing of 36 mm with φ = 16 mm leaves 20 mm.
        var horizontalSpacingPerBar =
            ReinforcementLayoutParameters.GetRequiredBarCenterSpacing(deltaMaxUpperEdge, aggregateSize,
                beam.ConcreteMaterial.NationalAnnex) - deltaMaxUpperEdge;

        // This Calculation only documents the required free spacing for the report. It is not a
        // ratio.
        var UtilizationRatio_BarSpacing_UpperEdge_PerBar =
            Calculation<Length>.Success(
                horizontalSpacingPerBar,
                $"s{"bar,free,rqd".Sub()}",
                $"\\max \\left( k_1 \\cdot \\phi{"l".Sub()} ; d_g + k_2 ; 20 \\right)",
                $@"\max \left( {wk.RoundToDisplayStringLatex(1, 0)} \cdot {deltaMaxUpperEdge.ToUnitValue(0, 1, "").ToLaTeX(false)} ; {aggregateSize.ToUnitValue(0, 1, "").ToLaTeX(false)} + {k2.ToUnitValue(0, 1, "").ToLaTeX(false)} ; 20 \right)",
                x => x.ToUnitValue(1, 0, ""));

        // The actual minimum centre spacing comes as a Calculation. If it failed, the free spacing
        // below becomes an error valued at zero length that carries its message.
        var minSpacingUpperEdge = ds.ReinforcementUpperEdge.MinimumBarCenterSpacing;

        // Actual free spacing equals the minimum centre spacing minus the largest diameter, e.g.
        // 50 mm − 16 mm = 34 mm.
        var MinHorizontalSpacingUpperEdge = !minSpacingUpperEdge.WasSuccessful
            ? Calculation<Length>.Error(Length.Zero, minSpacingUpperEdge.ErrorMessage)
            : Calculation<Length>.Success(
                minSpacingUpperEdge.Result - (ds.ReinforcementUpperEdge.MaxDiameter ?? Length.Zero),
                $"s{"bar,free".Sub()}",
                $"{minSpacingUpperEdge.Symbol} - \\phi{"l".Sub()}",
                $@"{minSpacingUpperEdge.ResStr}
                        - {((ds.ReinforcementUpperEdge.MaxDiameter ?? Length.Zero)).Millimeters.ToUnitValue(0, 1, "").ToLaTeX(false)}",
                x => x.ToUnitValue(1, 0, ""),
                [minSpacingUpperEdge.LatexEquationLines]);

        // The ratio is required free spacing over actual free spacing, e.g. 20 / 34 ≈ 0.59. An
        // edge without bars gets 0 and a displayed 0/0 fraction instead of a division.
        var UtilizationRatio_BarSpacing_UpperEdge =
            ds.ReinforcementUpperEdge.NumberOfBars > 0
                ? (UtilizationRatio_BarSpacing_UpperEdge_PerBar.Result / MinHorizontalSpacingUpperEdge, $@"\frac{{ {UtilizationRatio_BarSpacing_UpperEdge_PerBar.ResStr} }}{{ {MinHorizontalSpacingUpperEdge.ResStr} }}")
                : (0.0, $@"\frac{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}");

        // A negative quotient, as when the actual free spacing comes out below zero, is reported
        // as infinity so that it exceeds any passing ratio.
        var etaBarSpacingUpperEdge = UtilizationRatio_BarSpacing_UpperEdge.Item1 < 0
            ? double.PositiveInfinity
            : UtilizationRatio_BarSpacing_UpperEdge.Item1;

        // Wraps the upper-edge horizontal ratio with a text heading, the section header, and the
        // equation lines for the required and actual spacing.
        var UtilizationRatio_BarSpacing_UpperEdge_result = Calculation<double>.Success(
            etaBarSpacingUpperEdge, $"\\eta",
            $"\\frac{{ s{"reinf.rqd".Sub()} }}{{ s{"reinf".Sub()} }}",
            UtilizationRatio_BarSpacing_UpperEdge.Item2,
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [[
                LatexEquationLine.Text("Distance between reinforcement bars (horizontal) in a layer in upper edge"),
                LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 0, ""), ""),
                ..UtilizationRatio_BarSpacing_UpperEdge_PerBar.LatexEquationLines,
                ..MinHorizontalSpacingUpperEdge.LatexEquationLines
            ]]);

        // Lower-edge counterpart of the required free spacing between bars, based on its own
        // largest diameter.
        var horizontalSpacingPerBar_LowerEdge =
            ReinforcementLayoutParameters.GetRequiredBarCenterSpacing(deltaMaxLowerEdge, aggregateSize,
                beam.ConcreteMaterial.NationalAnnex) - deltaMaxLowerEdge;

        var UtilizationRatio_BarSpacing_LowerEdge_PerBar =
            Calculation<Length>.Success(
                horizontalSpacingPerBar_LowerEdge,
                $"s{"bar,free,rqd".Sub()}",
                $"\\max \\left( k_1 \\cdot \\phi{"l".Sub()} ; d_g + k_2 ; 20 \\right)",
                $@"\max \left( {wk.RoundToDisplayStringLatex(1, 0)} \cdot {deltaMaxLowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)} ; {aggregateSize.ToUnitValue(0, 1, "").ToLaTeX(false)} + {k2.ToUnitValue(0, 1, "").ToLaTeX(false)} ; 20 \right)",
                x => x.ToUnitValue(1, 0, ""));

        // Lower-edge actual centre spacing. Its failure handling matches the upper edge.
        var minSpacingLowerEdge = ds.ReinforcementLowerEdge.MinimumBarCenterSpacing;

        var MinHorizontalSpacingLowerEdge = !minSpacingLowerEdge.WasSuccessful
            ? Calculation<Length>.Error(Length.Zero, minSpacingLowerEdge.ErrorMessage)
            : Calculation<Length>.Success(
                minSpacingLowerEdge.Result - (ds.ReinforcementLowerEdge.MaxDiameter ?? Length.Zero),
                $"s{"bar,free".Sub()}",
                $@"{minSpacingLowerEdge.Symbol}
                        - \phi{"l".Sub()}",
                $@"{minSpacingLowerEdge.ResStr}
                        - {(ds.ReinforcementLowerEdge.MaxDiameter ?? Length.Zero).Millimeters.ToUnitValue(0, 1, "").ToLaTeX(false)}",
                x => x.ToUnitValue(1, 0, ""),
                [minSpacingLowerEdge.LatexEquationLines]);

        // As for the upper edge, no bars gives a 0 ratio, and a negative ratio becomes infinity
        // below.
        var UtilizationRatio_BarSpacing_LowerEdge =
            ds.ReinforcementLowerEdge.NumberOfBars > 0
                ? (UtilizationRatio_BarSpacing_LowerEdge_PerBar.Result / MinHorizontalSpacingLowerEdge, $@"\frac{{ {UtilizationRatio_BarSpacing_LowerEdge_PerBar.ResStr} }}{{ {MinHorizontalSpacingLowerEdge.ResStr} }}")
                : (0.0, $@"\frac{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}");

        var etaBarSpacingLowerEdge = UtilizationRatio_BarSpacing_LowerEdge.Item1 < 0
            ? double.PositiveInfinity
            : UtilizationRatio_BarSpacing_LowerEdge.Item1;

        var UtilizationRatio_BarSpacing_LowerEdge_result = Calculation<double>.Success(
            etaBarSpacingLowerEdge, $"\\eta",
            $"\\frac{{ s{"reinf.rqd".Sub()} }}{{ s{"reinf".Sub()} }}",
            UtilizationRatio_BarSpacing_LowerEdge.Item2,
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [[
                LatexEquationLine.Text("Distance between reinforcement bars (horizontal) in a layer in lower edge"),
                LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(0, 0, ""), ""),
                ..UtilizationRatio_BarSpacing_LowerEdge_PerBar.LatexEquationLines,
                ..MinHorizontalSpacingLowerEdge.LatexEquationLines
            ]]);

        // The vertical requirement uses the larger diameter of the closest layer pair.
        var maxVerticalDiameter = diameter1_horizontalUpperEdge > diameter2_horizontalUpperEdge
            ? diameter1_horizontalUpperEdge
            : diameter2_horizontalUpperEdge;

        // Required free gap between layers equals the required layer centre spacing minus half of
        // each layer's diameter. Example: 40 mm − 10 mm − 8 mm = 22 mm for φ20 and φ16.
        var verticalSpacingPerBar =
            ReinforcementLayoutParameters.GetRequiredLayerCenterSpacing(maxVerticalDiameter, aggregateSize,
                beam.ConcreteMaterial.NationalAnnex) - (0.5 * diameter1_horizontalUpperEdge) -
            (0.5 * diameter2_horizontalUpperEdge);

        var UtilizationRatio_BarSpacing_UpperEdge_PerLayer =
            Calculation<Length>.Success(
                verticalSpacingPerBar,
                $"s{"layer,free,rqd".Sub()}",
                $"\\max \\left( k_1 \\cdot \\phi{"l".Sub()} ; d_g + k_2 ; 20 \\right) - \\frac{{\\phi{"1".Sub()}}}{{2}} - \\frac{{\\phi{"2".Sub()}}}{{2}}",
                $@"\max \left( {wk_layers.RoundToDisplayStringLatex(1, 0)} \cdot {maxVerticalDiameter.ToUnitValue(0, 1, "").ToLaTeX(false)} ; {aggregateSize.ToUnitValue(0, 1, "").ToLaTeX(false)} + {k2.ToUnitValue(0, 1, "").ToLaTeX(false)} ; 20 \right) - \frac{{{diameter1_horizontalUpperEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}} - \frac{{{diameter2_horizontalUpperEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}}",
                x => x.ToUnitValue(1, 0, ""));

        var minSpacingUpperEdgeVertical =
            ds.ReinforcementUpperEdge.MinimumLayerCenterSpacing;

        // Actual free gap between layers equals the minimum layer centre spacing minus the same
        // two half-diameters, so both sides of the ratio deduct alike.
        var MinVerticalSpacingUpperEdge = !minSpacingUpperEdgeVertical.WasSuccessful
            ? Calculation<Length>.Error(Length.Zero, minSpacingUpperEdgeVertical.ErrorMessage)
            : Calculation<Length>.Success(
                minSpacingUpperEdgeVertical.Result - (0.5 * diameter1_horizontalUpperEdge) -
                (0.5 * diameter2_horizontalUpperEdge),
                $"s{"layer,free".Sub()}",
                $@"{minSpacingUpperEdgeVertical.Symbol} - \frac{{\phi{"1".Sub()}}}{{2}} - \frac{{\phi{"2".Sub()}}}{{2}}",
                $@"{minSpacingUpperEdgeVertical.ResStr} - \frac{{{diameter1_horizontalUpperEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}} - \frac{{{diameter2_horizontalUpperEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}}",
                x => x.ToUnitValue(1, 0, ""),
                [minSpacingUpperEdgeVertical.LatexEquationLines]);

        // The ratio exists only when the upper edge has layers at more than one distance.
        // Otherwise it is 0 with a 0/0 display.
        var UtilizationRatio_BarSpacing_UpperLayers =
            upperEdgeLayerGroups.Count > 1
                ? (UtilizationRatio_BarSpacing_UpperEdge_PerLayer.Result / MinVerticalSpacingUpperEdge, $@"\frac{{ {UtilizationRatio_BarSpacing_UpperEdge_PerLayer.ResStr} }}{{ {MinVerticalSpacingUpperEdge.ResStr} }}")
                : (0.0, $@"\frac{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}");

        var etaBarSpacingUpperLayers = UtilizationRatio_BarSpacing_UpperLayers.Item1 < 0
            ? double.PositiveInfinity
            : UtilizationRatio_BarSpacing_UpperLayers.Item1;

        // Vertical upper-edge result, reported under its own heading with the required and actual
        // gap equations.
        var UtilizationRatio_BarSpacing_UpperEdge_vertical_result = Calculation<double>.Success(
            etaBarSpacingUpperLayers, $"\\eta",
            $"\\frac{{ s{"reinf.rqd".Sub()} }}{{ s{"reinf".Sub()} }}",
            UtilizationRatio_BarSpacing_UpperLayers.Item2,
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [[
                LatexEquationLine.Text("Distance between layers (vertical) of reinforcement in upper edge"),
                LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(1, 0, ""), ""),
                ..UtilizationRatio_BarSpacing_UpperEdge_PerLayer.LatexEquationLines,
                ..MinVerticalSpacingUpperEdge.LatexEquationLines
            ]]);

        // Lower-edge closest-pair diameters drive the lower vertical requirement in the same way.
        var maxVerticalDiameter_LowerEdge = diameter1_horizontalLowerEdge > diameter2_horizontalLowerEdge
            ? diameter1_horizontalLowerEdge
            : diameter2_horizontalLowerEdge;

        var verticalSpacingPerBar_LowerEdge =
            ReinforcementLayoutParameters.GetRequiredLayerCenterSpacing(maxVerticalDiameter_LowerEdge, aggregateSize,
                beam.ConcreteMaterial.NationalAnnex) - (0.5 * diameter1_horizontalLowerEdge) -
            (0.5 * diameter2_horizontalLowerEdge);

        var UtilizationRatio_BarSpacing_LowerEdge_PerLayer =
            Calculation<Length>.Success(
                verticalSpacingPerBar_LowerEdge,
                $"s{"layer,free,rqd".Sub()}",
                $"\\max \\left( k_1 \\cdot \\phi{"l".Sub()} ; d_g + k_2 ; 20 \\right) - \\frac{{\\phi{"1".Sub()}}}{{2}} - \\frac{{\\phi{"2".Sub()}}}{{2}}",
                $@"\max \left( {wk_layers.RoundToDisplayStringLatex(1, 0)} \cdot {maxVerticalDiameter_LowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)} ; {aggregateSize.ToUnitValue(0, 1, "").ToLaTeX(false)} + {k2.ToUnitValue(0, 1, "").ToLaTeX(false)} ; 20 \right) - \frac{{{diameter1_horizontalLowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}} - \frac{{{diameter2_horizontalLowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}}",
                x => x.ToUnitValue(1, 0, ""));

        var minSpacingLowerEdgeVertical =
            ds.ReinforcementLowerEdge.MinimumLayerCenterSpacing;

        var MinVerticalSpacingLowerEdge = !minSpacingLowerEdgeVertical.WasSuccessful
            ? Calculation<Length>.Error(Length.Zero, minSpacingLowerEdgeVertical.ErrorMessage)
            : Calculation<Length>.Success(
                minSpacingLowerEdgeVertical.Result - (0.5 * diameter1_horizontalLowerEdge) -
                (0.5 * diameter2_horizontalLowerEdge),
                $"s{"layer,free".Sub()}",
                $@"{minSpacingLowerEdgeVertical.Symbol} - \frac{{\phi{"1".Sub()}}}{{2}} - \frac{{\phi{"2".Sub()}}}{{2}}",
                $@"{minSpacingLowerEdgeVertical.ResStr} - \frac{{{diameter1_horizontalLowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}} - \frac{{{diameter2_horizontalLowerEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}}}{{2}}",
                x => x.ToUnitValue(1, 0, ""),
                [minSpacingLowerEdgeVertical.LatexEquationLines]);

        // The lower vertical ratio is gated by the lower edge's own layer-group count.
        var UtilizationRatio_BarSpacing_LowerLayers =
            lowerEdgeLayerGroups.Count > 1
                ? (UtilizationRatio_BarSpacing_LowerEdge_PerLayer.Result / MinVerticalSpacingLowerEdge, $@"\frac{{ {UtilizationRatio_BarSpacing_LowerEdge_PerLayer.ResStr} }}{{ {MinVerticalSpacingLowerEdge.ResStr} }}")
                : (0.0, $@"\frac{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}{{ {0.0.RoundToDisplayStringLatex(0, 1)} }}");

        var etaBarSpacingLowerLayers = UtilizationRatio_BarSpacing_LowerLayers.Item1 < 0
            ? double.PositiveInfinity
            : UtilizationRatio_BarSpacing_LowerLayers.Item1;

        var UtilizationRatio_BarSpacing_LowerEdge_vertical_result = Calculation<double>.Success(
            etaBarSpacingLowerLayers, $"\\eta",
            $"\\frac{{ s{"reinf.rqd".Sub()} }}{{ s{"reinf".Sub()} }}",
            UtilizationRatio_BarSpacing_LowerLayers.Item2,
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [[
                LatexEquationLine.Text("Distance between layers (vertical) of reinforcement in lower edge"),
                LatexEquationLine.Custom("\\text{Section at }x", xKey.X.ToUnitValue(1, 0, ""), ""),
                ..UtilizationRatio_BarSpacing_LowerEdge_PerLayer.LatexEquationLines,
                ..MinVerticalSpacingLowerEdge.LatexEquationLines
            ]]);

        // Largest of the two horizontal and two vertical spacing ratios. It feeds the 8.2
        // detailing check.
        UtilizationRatio_BarSpacing = new[]
            {
                UtilizationRatio_BarSpacing_UpperEdge_result,
                UtilizationRatio_BarSpacing_LowerEdge_result,
                UtilizationRatio_BarSpacing_UpperEdge_vertical_result,
                UtilizationRatio_BarSpacing_LowerEdge_vertical_result
            }
            .MaxBy(x => x.Result);

        #endregion UtilizationRatio Detailing

        #region Design Checks

        // CheckULS, CheckSLS and CheckDetailing are lazy iterators. AddRange runs them here, after
        // every ratio property is set. Running CheckDetailing is also what assigns
        // CoverDesignCheck.
        var uls_designChecks = new List<DesignCheck>();
        uls_designChecks.AddRange(CheckULS(beam));
        ULSDesignChecks = uls_designChecks.AsReadOnly();

        var sls_designChecks = new List<DesignCheck>();
        sls_designChecks.AddRange(CheckSLS(beam));
        SLSDesignChecks = sls_designChecks.AsReadOnly();

        var detail_designChecks = new List<DesignCheck>();
        detail_designChecks.AddRange(CheckDetailing(beam, ds));
        DetailingDesignChecks = detail_designChecks.AsReadOnly();

        #endregion Design Checks
    }

    /// <summary>
    /// The input section this object was built from. The check methods read its reinforcement,
    /// location and minimum-area values.
    /// </summary>
    public ConcreteDesignSection DesignSection { get; }

    /// <summary>
    /// Governing hogging or sagging moment ratio, or an infinite error when either MRd failed.
    /// </summary>
    public Calculation<double> UtilizationRatio_Moment { get; }

    /// <summary>
    /// Governing ULS or accidental shear ratio from GetEta.
    /// </summary>
    public Calculation<double> UtilizationRatio_ShearForce { get; }

    /// <summary>
    /// Governing crack width ratio, or an error valued at 0 when an edge is cracked.
    /// </summary>
    public Calculation<double> UtilizationRatio_CrackWidth { get; }

    /// <summary>
    /// x/d divided by the selected limit k, for whichever edge is higher.
    /// </summary>
    public Calculation<double> UtilizationRatio_CompressiveZone { get; }

    /// <summary>
    /// δmin/δ for the governing edge, or 0 when no moment is reduced at this section.
    /// </summary>
    public Calculation<double> UtilizationRatio_MomentRedistribution { get; }

    /// <summary>
    /// Ratio against 0.4·fcm (3.1.3(2)), or 0.0 when that limit is disabled in the settings.
    /// </summary>
    public Calculation<double> UtilizationRatio_CompressiveStress313 { get; }
    /// <summary>
    /// Ratio against 0.6·fck for XD and XS exposure classes (7.2(2)), otherwise 0.
    /// </summary>
    public Calculation<double> UtilizationRatio_CompressiveStress72 { get; }
    /// <summary>
    /// Ratio of the higher edge steel stress to fyk (7.2(5)).
    /// </summary>
    public Calculation<double> UtilizationRatio_ReinforcementStress { get; }

    /// <summary>
    /// Maximum of the seven strength and serviceability ratios, as assigned in the constructor.
    /// </summary>
    public Calculation<double> UtilizationRatio_Max { get; }

    /// <summary>
    /// Maximum of the four bar and layer spacing ratios.
    /// </summary>
    public Calculation<double> UtilizationRatio_BarSpacing { get; }

    public IReadOnlyCollection<DesignCheck> ULSDesignChecks { get; }

    public IReadOnlyCollection<DesignCheck> SLSDesignChecks { get; }

    public IReadOnlyCollection<DesignCheck> DetailingDesignChecks { get; }

    /// <summary>
    /// Has a private setter because it is assigned while CheckDetailing is enumerated, not directly
    /// in the constructor.
    /// </summary>
    public DesignCheck CoverDesignCheck { get; private set; }

    /// <summary>
    /// Yields the moment and shear checks every time. The compressive zone check is yielded only if
    /// either edge has reinforcement layers, and the redistribution check only when the spans are
    /// redistributed.
    /// </summary>
    private IEnumerable<DesignCheck> CheckULS(BeamModel beam)
    {
        // Applicable only when the beam has at least one ULS or accidental combination.
        yield return DesignCheck.Create("6.1", UtilizationRatio_Moment, "Moment Resistance",
            DesignCheckType.ULS, ExtraInfo: string.Empty,
            IsApplicable: beam.UlsCombinations.Count > 0 || beam.AccCombinations.Count > 0,
            UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
            LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge, LocationCoordinate: DesignSection.XKey);

        yield return DesignCheck.Create("6.2.1(5)", UtilizationRatio_ShearForce, "Shear Force Resistance",
            DesignCheckType.ULS, ExtraInfo: string.Empty,
            IsApplicable: beam.UlsCombinations.Count > 0 || beam.AccCombinations.Count > 0,
            UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
            LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge, LocationCoordinate: DesignSection.XKey);
        // A section with no layers on either edge skips the x/d check entirely rather than
        // reporting it.
        if (DesignSection.ReinforcementLowerEdge.ReinforcementLayers.Count != 0 ||
            DesignSection.ReinforcementUpperEdge.ReinforcementLayers.Count != 0)
        {
            yield return DesignCheck.Create("5.6.3(2)", UtilizationRatio_CompressiveZone, "Compressive Zone",
                DesignCheckType.ULS,
                ExtraInfo:
                "Note that the paragraph 5.6.3(2) relates to regions of plastic hinges when designing according to plastic analysis." +
                Environment.NewLine +
                "It is however often considered a good engineering practice to limit x/d in linear elastic analysis as well.",
                IsApplicable: true, UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
                LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge, LocationCoordinate: DesignSection.XKey);
        }

        // IsRedistributed receives the whole span list. When it returns false, no 5.5(4) check is
        // produced for this section.
        if (SupportMomentRedistribution.IsRedistributed(beam.Spans.ToList()))
        {
            yield return DesignCheck.Create("5.5(4)", UtilizationRatio_MomentRedistribution, "Moment Redistribution",
                DesignCheckType.ULS,
                ExtraInfo:
                "According to 5.5(4), moments may be redistributed without a rotation capacity check when the ratio δ of the redistributed to the elastic moment stays above a limit." +
                Environment.NewLine +
                "Checked at supports and at span peaks where the moment is reduced.",
                IsApplicable: beam.UlsCombinations.Count > 0 || beam.AccCombinations.Count > 0,
                UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
                LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge, LocationCoordinate: DesignSection.XKey);
        }
    }

    // EN 1992-1-1 5.5(4): without a rotation capacity check, the moment ratio δ of a
    // redistributed moment may not fall below a lower limit.
    private static Calculation<double> GetUtilizationRatio_MomentRedistribution(
        ConcreteDesignSection ds, BeamModel beam)
    {
        // Each edge's ratio may be null, which means that edge's moment is not redistributed here.
        var upperEdge = BuildMomentRedistributionCalculation(ds.MomentRedistributionRatio_UpperEdge,
            ds.UpperEdgeCalcs,
            ds, beam);
        var lowerEdge = BuildMomentRedistributionCalculation(ds.MomentRedistributionRatio_LowerEdge,
            ds.LowerEdgeCalcs,
            ds, beam);

        // Null edges are dropped. If none remain, a zero ratio with a note is used. Otherwise the
        // larger Result governs, so an infinite error from either edge wins.
        return new[] { upperEdge, lowerEdge }
            .Where(x => x != null)
            .DefaultIfEmpty(Calculation<double>.Custom(0.0, "\\eta", x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                "The moment is not reduced in this section."))
            .MaxBy(x => x.Result);
    }

    /// <summary>
    /// Checks adjacent span pairs where both spans have vertical reactions at both supports. Each
    /// such pair must have a length ratio within 0.5 to 2, e.g. 6 m and 10 m give 0.6. With no such
    /// pairs, All returns true.
    /// </summary>
    private static bool HasAdjacentSpanLengthsWithinFactorTwo(BeamModel beam)
    {
        var spanList = beam.Spans.ToList();
        // Zip with Skip(1) pairs every span with its right-hand neighbour, so n spans give n − 1
        // pairs.
        return spanList.Zip(spanList.Skip(1), (left, right) => (left, right))
            .Where(pair => IsEndSpan(pair.left) && IsEndSpan(pair.right))
            .All(pair => (pair.left.Length / pair.right.Length).IsWithin(0.5, 2));
    }

    /// <summary>
    /// True when both supports of the span carry a vertical reaction.
    /// </summary>
    internal static bool IsEndSpan(Span span) =>
        span.LeftSupport.CarriesVerticalReaction && span.RightSupport.CarriesVerticalReaction;

    /// <summary>
    /// Yields the concrete stress, reinforcement stress, crack width and minimum crack
    /// reinforcement checks. Each check's applicability depends on whether any SLS combination is
    /// marked for crack width.
    /// </summary>
    private IEnumerable<DesignCheck> CheckSLS(BeamModel beam)
    {
        // Mirrors the constructor: when the setting is off, the 3.1.3(2) check is not produced at
        // all.
        if (beam.CalculationSettings.IsConcreteStressLimitation313Enabled)
        {
            yield return DesignCheck.Create("3.1.3(2)", UtilizationRatio_CompressiveStress313, "Concrete Stress",
                DesignCheckType.SLS,
                "According to 3.1.3(2), the concrete stress should be limited in order to ensure elastic behavior.",
                null,
                DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
                beam.SlsCombinationsCrackWidth.Any());
        }

        yield return DesignCheck.Create("7.2(2)", UtilizationRatio_CompressiveStress72, "Concrete Stress",
            DesignCheckType.SLS,
            "According to 7.2(2), the concrete stress should be limited to avoid longitudinal cracks.",
            null,
            DesignSection.ReinforcementUpperEdge,
            DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
            beam.SlsCombinationsCrackWidth.Count > 0);

        // The steel stress check and the crack width check below are emitted only when either edge
        // has reinforcement layers.
        if (DesignSection.ReinforcementLowerEdge.ReinforcementLayers.Count != 0 ||
            DesignSection.ReinforcementUpperEdge.ReinforcementLayers.Count != 0)
        {
            yield return DesignCheck.Create("7.2(5)", UtilizationRatio_ReinforcementStress, "Reinforcement Stress",
                DesignCheckType.SLS,
                "According to 7.2(5), the reinforcement stress should be limited with respect to non-elastic strain and unacceptable cracking.",
                null,
                DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
                beam.SlsCombinationsCrackWidth.Count > 0);
        }

        if (DesignSection.ReinforcementLowerEdge.ReinforcementLayers.Count != 0 ||
            DesignSection.ReinforcementUpperEdge.ReinforcementLayers.Count != 0)
        {
            yield return DesignCheck.Create("7.3", UtilizationRatio_CrackWidth, "Crack Width",
                DesignCheckType.SLS, string.Empty,
                null,
                DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
                beam.SlsCombinationsCrackWidth.Count > 0);
        }

        // With this setting on, both edges compare their minimum area against the sum of the upper
        // and lower areas instead of their own area.
        var combineBars = beam.CalculationSettings.Is732PureTension;

        var reinfUpper = combineBars
            ? GetCombinedReinforcementAreaCalculation(DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge)
            : DesignSection.ReinforcementUpperEdge.Area;
        var reinfLower = combineBars
            ? GetCombinedReinforcementAreaCalculation(DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge)
            : DesignSection.ReinforcementLowerEdge.Area;

        // etaMin = As,min / As, e.g. 300 mm² / 400 mm² = 0.75. The area Result is used without
        // checking WasSuccessful.
        var etaMin1 = DesignSection.As_min732_ue / reinfUpper.Result;
        var etaMin2 = DesignSection.As_min732_le / reinfLower.Result;

        var maxCrackWidth_upper = beam.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth;
        var maxCrackWidth_lower = beam.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth;

        // Crack width ratio for 7.3.2. It is 0 unless a limit exists and wk_732 succeeded.
        // Example: 0.2 mm / 0.3 mm ≈ 0.67.
        var eta1d = maxCrackWidth_upper.HasValue && DesignSection.wk_732_ue.WasSuccessful
            ? DesignSection.wk_732_ue.Result / maxCrackWidth_upper.Value
            : 0;
        var eta2d = maxCrackWidth_lower.HasValue && DesignSection.wk_732_le.WasSuccessful
            ? DesignSection.wk_732_le.Result / maxCrackWidth_lower.Value
            : 0;

        // The edge ratio is the larger of the minimum-area ratio and the crack ratio, e.g.
        // max(0.75, 0.67) = 0.75.
        var eta1 = Math.Max(etaMin1, eta1d);
        var eta2 = Math.Max(etaMin2, eta2d);

        // Report for the minimum-area part: the As,min equations followed by the area line, under
        // the section header.
        var etaMinReinf1 = Calculation<double>.Success(
                etaMin1, $"\\eta{"min.reinf.".Sub()}",
                $"\\frac{{ {DesignSection.As_min732_ue.Symbol} }}{{ {reinfUpper.Symbol} }}",
                $@"\frac{{ {DesignSection.As_min732_ue.ResStr} }}{{ {reinfUpper.ResStr} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    DesignSection.As_min732_ue.LatexEquationLines.Append(reinfUpper.LatexEquationLine).Prepend(
                            LatexEquationLine.Custom("\\text{Section at }x",
                                DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""))
                        .ToList()
                ]
            );

        // Without a limit or a successful wk_732, the crack part is a zero ratio with empty
        // formulas.
        var etaMaxReinf1 = maxCrackWidth_upper.HasValue && DesignSection.wk_732_ue.WasSuccessful
            ? Calculation<double>.Success(
                eta1d, $"\\eta{"wk".Sub()}",
                $"\\frac{{ {DesignSection.wk_732_ue.Symbol} }}{{ w{"max".Sub()} }}",
                $@"\frac{{ {DesignSection.wk_732_ue.ResStr} }}{{ {maxCrackWidth_upper.Value.ToUnitValue(2, 0, "").ToLaTeX(false)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [DesignSection.wk_732_ue.LatexEquationLines])
            : Calculation<double>.Success(0.0, $"\\eta{"wk".Sub()}", "", "",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""));

        // When the 7.3.2 crack width calculation is disabled, only the minimum-area report is
        // shown. Otherwise the report shows the max of both parts, with blank spacer lines and a
        // heading. That heading names the steel stress unless the restraint is edge restraint.
        var wk1 = !beam.CalculationSettings.CalculateCrackWidth732
            ? etaMinReinf1
            : Calculation<double>.Success(
                eta1, $"\\eta",
                $"\\max \\left\\{{ {etaMinReinf1.Symbol} ; {etaMaxReinf1.Symbol} \\right\\}}",
                $@"\max \left\{{ {etaMinReinf1.ResStr} ; {etaMaxReinf1.ResStr} \right\}}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    [
                        ..etaMinReinf1.LatexEquationLines, LatexEquationLine.Text(""),
                        LatexEquationLine.Text(""),
                        LatexEquationLine.Text(""),
                        beam.CalculationSettings.RestraintType732 == RestraintType732.EdgeRestraint
                            ? LatexEquationLine.Text("Crack Width Calculation")
                            : LatexEquationLine.Custom(
                                $"\\text{{Crack Width Calculation for }}\\sigma{"s".Sub()}",
                                beam.CalculationSettings.ReinforcementStress732.ToUnitValue(1, 1, ""),
                                ""),
                        ..etaMaxReinf1.LatexEquationLines
                    ]
                ]);

        // Lower-edge minimum-area report, built like the upper one.
        var etaMinReinf2 = Calculation<double>.Success(
            etaMin2, $"\\eta{"min.reinf.".Sub()}",
            $"\\frac{{ {DesignSection.As_min732_le.Symbol} }}{{ {reinfLower.Symbol} }}",
            $@"\frac{{ {DesignSection.As_min732_le.ResStr} }}{{ {reinfLower.ResStr} }}",
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [
                DesignSection.As_min732_le.LatexEquationLines.Append(reinfLower.LatexEquationLine).Prepend(
                    LatexEquationLine.Custom("\\text{Section at }x", DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""))
                    .ToList()
            ]);

        // Lower-edge crack part, with the same fallback to a zero ratio.
        var etaMaxReinf2 = maxCrackWidth_lower.HasValue && DesignSection.wk_732_le.WasSuccessful
            ? Calculation<double>.Success(
                eta2d, $"\\eta{"cwk".Sub()}",
                $"\\frac{{ {DesignSection.wk_732_le.Symbol} }}{{ w{"max".Sub()} }}",
                $@"\frac{{ {DesignSection.wk_732_le.ResStr} }}{{ {maxCrackWidth_lower.Value.ToUnitValue(2, 0, "").ToLaTeX(false)} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [DesignSection.wk_732_le.LatexEquationLines])
            : Calculation<double>.Success(0.0, $"\\eta{"wk".Sub()}", "", "",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""));

        // Lower-edge report. It follows the same choice between the minimum-area report alone and
        // the combined max report.
        var wk2 = !beam.CalculationSettings.CalculateCrackWidth732
            ? etaMinReinf2
            : Calculation<double>.Success(
                eta2, $"\\eta",
                $"\\max \\left\\{{ {etaMinReinf2.Symbol} ; {etaMaxReinf2.Symbol} \\right\\}}",
                $@"\max \left\{{ {etaMinReinf2.ResStr} ; {etaMaxReinf2.ResStr} \right\}}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    [
                        ..etaMinReinf2.LatexEquationLines, LatexEquationLine.Text(""),
                        LatexEquationLine.Text(""),
                        LatexEquationLine.Text(""),
                        beam.CalculationSettings.RestraintType732 == RestraintType732.EdgeRestraint
                            ? LatexEquationLine.Text("Crack Width Calculation")
                            : LatexEquationLine.Custom(
                                $"\\text{{Crack Width Calculation for }}\\sigma{"s".Sub()}",
                                beam.CalculationSettings.ReinforcementStress732.ToUnitValue(1, 1, ""),
                                ""),
                        ..etaMaxReinf2.LatexEquationLines
                    ]
                ]);

        // A single 7.3.2 check is emitted for the edge with the larger ratio, and a tie picks the
        // lower edge. Its value is eta1 or eta2, paired with that edge's report lines.
        yield return eta1 > eta2
            ? DesignCheck.Create("7.3.2", Calculation<double>.FromEquations(eta1, wk1.LatexEquationLines),
                "Min. Crack Reinforcement", DesignCheckType.SLS,
                $"Minimum Longitudinal Reinforcement for Crack Control{Environment.NewLine}The steel stress should be reduced to a value where the crack width is acceptable.",
                null,
                DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
                beam.SlsCombinationsCrackWidth.Count > 0)
            : DesignCheck.Create("7.3.2", Calculation<double>.FromEquations(eta2, wk2.LatexEquationLines),
                "Min. Crack Reinforcement", DesignCheckType.SLS,
                $"Minimum Longitudinal Reinforcement for Crack Control{Environment.NewLine}The steel stress should be reduced to a value where the crack width is acceptable.",
                null,
                DesignSection.ReinforcementUpperEdge,
                DesignSection.ReinforcementLowerEdge, DesignSection.XKey,
                beam.SlsCombinationsCrackWidth.Count > 0);
    }

    /// <summary>
    /// Yields the cover and spacing checks and the minimum longitudinal reinforcement check. It
    /// then yields either the minimum shear reinforcement check (non-slab sections) or the slab
    /// spacing check (slab strips).
    /// </summary>
    private IEnumerable<DesignCheck> CheckDetailing(BeamModel beam, ConcreteDesignSection designSection)
    {
        // The assignment inside yield return stores the cover check on the object as the iterator
        // runs.
        yield return CoverDesignCheck = GetConcreteCoverDesignCheck(beam, designSection);

        // Uses the largest of the four spacing ratios computed in the constructor.
        yield return DesignCheck.Create("8.2", UtilizationRatio_BarSpacing, "Longitudinal Reinforcement Spacing",
            DesignCheckType.Detailing,
            ExtraInfo: string.Empty,
            IsApplicable: true, UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
            LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge,
            LocationCoordinate: DesignSection.XKey);

        var etaMinimumReinforcement1 = DesignSection.As_min9211_ue / DesignSection.ReinforcementUpperEdge.Area.Result;
        var etaMinimumReinforcement2 = DesignSection.As_min9211_le / DesignSection.ReinforcementLowerEdge.Area.Result;


        // Reports the edge with the larger ratio, and a tie picks the lower edge. The report lists
        // the provided area equations, then the As,min equations.
        yield return etaMinimumReinforcement1 > etaMinimumReinforcement2
            ? DesignCheck.Create("9.2.1.1", Calculation<double>.Success(
                    etaMinimumReinforcement1, $"\\eta",
                    $"\\frac{{ {DesignSection.As_min9211_ue.Symbol} }}{{ {DesignSection.ReinforcementUpperEdge.Area.Symbol} }}",
                    $@"\frac{{ {DesignSection.As_min9211_ue.ResStr} }}{{ {DesignSection.ReinforcementUpperEdge.Area.ResStr} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        DesignSection.ReinforcementUpperEdge.Area.LatexEquationLines
                            .Concat(DesignSection.As_min9211_ue.LatexEquationLines)
                            .Prepend(LatexEquationLine.Custom("\\text{Section at }x",
                                DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""))
                            .ToList()
                    ]), "Min. Reinforcement", DesignCheckType.Detailing,
                ExtraInfo: string.Empty,
                IsApplicable: true, UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
                LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge,
                LocationCoordinate: DesignSection.XKey)
            : DesignCheck.Create("9.2.1.1", Calculation<double>.Success(
                    etaMinimumReinforcement2, $"\\eta",
                    $"\\frac{{ {DesignSection.As_min9211_le.Symbol} }}{{ {DesignSection.ReinforcementLowerEdge.Area.Symbol} }}",
                    $@"\frac{{ {DesignSection.As_min9211_le.ResStr} }}{{ {DesignSection.ReinforcementLowerEdge.Area.ResStr} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                        DesignSection.ReinforcementLowerEdge.Area.LatexEquationLines
                            .Concat(DesignSection.As_min9211_le.LatexEquationLines).Prepend(
                                LatexEquationLine.Custom("\\text{Section at }x",
                                    DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""))
                            .ToList()
                    ]), "Min. Reinforcement", DesignCheckType.Detailing,
                ExtraInfo: string.Empty,
                IsApplicable: true, UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
                LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge,
                LocationCoordinate: DesignSection.XKey);

        // Slab strips do not get the minimum shear reinforcement check.
        if (beam.CrossSection is not SlabStripSection)
        {
            var rhoWUls = DesignSection.ShearCalcsULS.Rho_w;
            // With ρw = 0, the ratio is 0 if ρw,min is also 0 and infinity otherwise, so missing
            // stirrups fail whenever a minimum applies.
            var etaShearUls = rhoWUls.Result > 0
                ? DesignSection.ShearCalcsULS.Rho_w_min.Result / rhoWUls.Result
                : DesignSection.ShearCalcsULS.Rho_w_min.Result == 0 ? 0 : double.PositiveInfinity;
            // The accidental ratio uses the same rule with the accidental shear results.
            var rhoWAcc = DesignSection.ShearCalcsACC.Rho_w;
            var etaShearAcc = rhoWAcc.Result > 0
                ? DesignSection.ShearCalcsACC.Rho_w_min.Result / rhoWAcc.Result
                : DesignSection.ShearCalcsACC.Rho_w_min.Result == 0 ? 0 : double.PositiveInfinity;

            // The case with the higher ratio supplies the report, and a tie keeps ULS.
            var shearCalcs = etaShearUls >= etaShearAcc ? DesignSection.ShearCalcsULS : DesignSection.ShearCalcsACC;

            // If ρw,min failed for the chosen case, no 9.2.2(5) check is yielded for this section.
            if (shearCalcs.Rho_w_min.WasSuccessful)
            {
                var rhoW = shearCalcs.Rho_w;
                var rhoWValue = rhoW.Result;
                // Recomputes the ratio for the chosen case with the same zero-ρw rule.
                var etaShear = rhoWValue > 0
                    ? shearCalcs.Rho_w_min.Result / rhoWValue
                    : shearCalcs.Rho_w_min.Result == 0 ? 0 : double.PositiveInfinity;

                // Both ratios are shown in per mille, e.g. 0.0009 becomes 0.9 ‰. With ρw = 0 the
                // denominator is shown as a literal 0.
                var shearResStr = rhoWValue > 0
                    ? $@"\frac{{ {(shearCalcs.Rho_w_min.Result * 1000).ToUnitValue(1, 2, "").ToLaTeX(false)} \text{{‰}} }}{{ {(rhoWValue * 1000).ToUnitValue(1, 2, "").ToLaTeX(false)} \text{{‰}} }}"
                    : $"\\frac{{ {shearCalcs.Rho_w_min.ResStr} }}{{ 0 }}";

                yield return DesignCheck.Create("9.2.2(5)", Calculation<double>.Success(
                        etaShear, $"\\eta",
                        $"\\frac{{ {shearCalcs.Rho_w_min.Symbol} }}{{ \\rho{"w".Sub()} }}",
                        shearResStr,
                        x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                        [
                            [
                                LatexEquationLine.Custom("\\text{Section at }x",
                                    DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""),
                                ..rhoW.LatexEquationLines,
                                ..shearCalcs.Rho_w_min.LatexEquationLines
                            ]
                        ]),
                    "Min. Shear Reinforcement",
                    DesignCheckType.Detailing,
                    $@"Minimum shear reinforcement according to EC2 9.2.2(5){Environment.NewLine}Required even when VEd ≤ VRd,c to ensure ductile failure mode.",
                    IsApplicable: true,
                    UpperEdgeReinforcement: DesignSection.ReinforcementUpperEdge,
                    LowerEdgeReinforcement: DesignSection.ReinforcementLowerEdge,
                    LocationCoordinate: DesignSection.XKey);
            }
        }

        // Slab strips get a maximum bar spacing check instead of the shear minimum.
        if (beam.CrossSection is SlabStripSection slabStripSection)
        {
            // s,max = min(2h, 250 mm). For h = 200 mm this gives min(400, 250) = 250 mm.
            var spacing = MathHelper.Min(2 * slabStripSection.Height, 250.Millimeters());

            // Takes the largest actual bar spacing over the grouped layers of both edges. An edge
            // with no groups contributes a default (zero) length.
            var maxHorizontalSpacingForce_lower = UnitMath.Max(
                DesignSection.ReinforcementLowerEdge
                    .GroupedLayers
                    .Select(x => x.ActualBarSpacing.Result)
                    .DefaultIfEmpty().Max(),
                DesignSection.ReinforcementUpperEdge
                    .GroupedLayers
                    .Select(x => x.ActualBarSpacing.Result)
                    .DefaultIfEmpty().Max());

            // η = s / s,max, e.g. 200 / 250 = 0.8. The check is created with no edge reinforcement
            // attached, only the location.
            yield return DesignCheck.Create("9.3.1.1(3)",
                Calculation<double>.Success(maxHorizontalSpacingForce_lower / spacing,
                    $"\\eta",
                    $"\\frac{{ s }}{{ s{"max,slabs".Sub()} }}",
                    $@"\frac{{ {maxHorizontalSpacingForce_lower.ToUnitValue(0, 1, "").ToLaTeX(false)} }}{{ {spacing.ToUnitValue(0, 1, "").ToLaTeX(false)} }}",
                    x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                    [
                    [
                        LatexEquationLine.Custom("\\text{Section at }x",
                            DesignSection.XKey.X.ToUnitValue(0, 1, ""), ""),
                        new LatexEquationLine("s",
                            maxHorizontalSpacingForce_lower.ToUnitValue(0, 1, ""), "", "", ""),
                        new LatexEquationLine(
                            $"s{"max,slabs".Sub()}",
                            spacing.ToUnitValue(0, 1, ""),
                            "\\min(2h;\\, 250\\,\\text{mm})",
                            $"\\min(2 \\cdot {slabStripSection.Height.ToUnitValue(0, 1, "").ToLaTeX(false)};\\, 250)",
                            "")
                    ]
                    ]),
                "Longitudinal Reinforcement Spacing, Slabs", DesignCheckType.Detailing,
                string.Empty, true, null, null, DesignSection.XKey);
        }
    }

    /// <summary>
    /// Builds the 4.4.1 cover check from the per-edge cover ratios.
    /// </summary>
    private static DesignCheck GetConcreteCoverDesignCheck(BeamModel model, ConcreteDesignSection designSection)
    {
        var c = model.ConcreteMaterial;

        // The upper edge uses ExposureClass_UpperEdgeOrShared, while the lower edge below uses
        // ExposureClass_LowerEdge.
        var upper = ConcreteCoverCheck.ForEdge(
            c.NationalAnnex,
            designSection.ReinforcementUpperEdge,
            c.AggregateSize,
            c.ExposureClass_UpperEdgeOrShared,
            c.ExposureClassInputParameters,
            "Upper Edge");

        var lower = ConcreteCoverCheck.ForEdge(
            c.NationalAnnex,
            designSection.ReinforcementLowerEdge,
            c.AggregateSize,
            c.ExposureClass_LowerEdge,
            c.ExposureClassInputParameters,
            "Lower Edge");

        // ForEdge may return null for an edge. The nulls are dropped and the larger ratio is kept,
        // and if neither edge has a result, a zero ratio with a note is used.
        var maxEta =
            new[] { upper, lower }
                .Where(x => x != null)
                .MaxBy(x => x.Result)
            ?? Calculation<double>.Custom(0.0, "\\eta",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                "No longitudinal reinforcement in this section.");

        // Prepend a header line with the section location.
        var reporting =
            Calculation<double>.FromEquations(
                maxEta.Result,
                maxEta.LatexEquationLines.Prepend(
                    LatexEquationLine.Custom("\\text{Section at }x",
                        designSection.XKey.X.ToUnitValue(0, 1, ""), "")).ToList()
            );

        // Always applicable. The reported value is that of the governing edge.
        return DesignCheck.Create("4.4.1", reporting, "Concrete Cover", DesignCheckType.Detailing,
            ExtraInfo: string.Empty,
            IsApplicable: true,
            UpperEdgeReinforcement: designSection.ReinforcementUpperEdge,
            LowerEdgeReinforcement: designSection.ReinforcementLowerEdge,
            LocationCoordinate: designSection.XKey);
    }

    /// <summary>
    /// Sum of both edge areas, shown as the two reinforcement strings joined with a plus sign.
    /// </summary>
    private static Calculation<UnitsNet.Area> GetCombinedReinforcementAreaCalculation(
        CrossSectionReinforcement upperEdge, CrossSectionReinforcement lowerEdge)
    {
        // Each ϕ is replaced by a closing brace, \phi and a new \text{ opening. When the string
        // sits inside \text{...}, this switches from text to the math symbol and back.
        return Calculation<UnitsNet.Area>.Custom(upperEdge.Area + lowerEdge.Area, $"A{"sl".Sub()}",
            x => x.ToUnitValue(0, 1, ""),
            $@"({upperEdge.ReinforcementString} + {lowerEdge.ReinforcementString})".Replace("ϕ", "}\\phi\\text{"));
    }

    /// <summary>
    /// Shear ratio for one load case. It compares the reduced design shear over the larger of VRd
    /// and VRd,c with the unreduced shear over VRd,max, and reports whichever is larger.
    /// </summary>
    private static Calculation<double> GetEta(UnitsNet.Force VmaxAbs, UnitsNet.Force VmaxAbs_Red_Design,
        ShearReinforcementResult shearCalcs, XKey xKey)
    {
        var vRd = shearCalcs.VRd;
        var vRdC = shearCalcs.VRd_c;
        var vRdMax = shearCalcs.VRd_max;

        // Example: VEd,red = 150 kN with VRd = 200 kN and VRd,c = 120 kN gives 150 / 200 = 0.75.
        var v1 = VmaxAbs_Red_Design / MathHelper.Max(vRd.Result, vRdC.Result);

        // Example: VEd = 180 kN with VRd,max = 600 kN gives 0.3. In that case v1 governs.
        var v2 = VmaxAbs / vRdMax.Result;

        // The comparison uses the Result values before any WasSuccessful check, so failed
        // resistances still decide which branch is taken. A tie goes to the VRd,max branch.
        if (v1 > v2)
        {
            // A failed resistance is returned as an error valued at infinity, reporting VRd's
            // message first and VRd,c's otherwise.
            if (!vRd.WasSuccessful || !vRdC.WasSuccessful)
            {
                return Calculation<double>.Error(double.PositiveInfinity, vRd.WasSuccessful ? vRdC.ErrorMessage : vRd.ErrorMessage);
            }

            // The report shows VRd's equations, even when VRd,c was the larger denominator.
            return Calculation<double>.Success(
                v1, $"\\eta",
                $"\\frac{{ V{"Ed,Red".Sub()} }}{{ {vRd.Symbol} }}",
                $@"\frac{{ {VmaxAbs_Red_Design.Kilonewtons.RoundToDisplayStringLatex(0, 1)} }}{{ {vRd.ResStr} }}",
                x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
                [
                    vRd.LatexEquationLines
                        .Prepend(LatexEquationLine.Custom
                        (
                            "\\text{Section at }x",
                            xKey.X.ToUnitValue(0, 1, ""), ""
                        )).ToList()
                ]);
        }

        // The VRd,max branch also returns failures valued at infinity.
        if (!vRdMax.WasSuccessful)
        {
            return Calculation<double>.Error(double.PositiveInfinity, vRdMax.ErrorMessage);
        }

        // Crushing branch: VEd over VRd,max with VRd,max's equations.
        return Calculation<double>.Success(
            v2, $"\\eta",
            $"\\frac{{ V{"Ed".Sub()} }}{{ {vRdMax.Symbol} }}",
            $@"\frac{{ {VmaxAbs.Kilonewtons.RoundToDisplayStringLatex(0, 1)} }}{{ {vRdMax.ResStr} }}",
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [
                vRdMax.LatexEquationLines
                    .Prepend(LatexEquationLine.Custom(
                        "\\text{Section at }x",
                        xKey.X.ToUnitValue(0, 1, ""), ""
                    )).ToList()
            ]);
    }

    /// <summary>
    /// Ratio δmin / δ for one edge. It returns null when the edge has no redistribution ratio. Each
    /// unmet precondition returns an infinite error in turn: a non-positive δ, a missing ductility
    /// class, adjacent spans outside a factor of two, or a failed x or d.
    /// </summary>
    private static Calculation<double> BuildMomentRedistributionCalculation(
        double? redistributionRatio, LongReinfCalc edgeCalcs, ConcreteDesignSection ds, BeamModel beam)
    {
        if (redistributionRatio is not { } ratio)
        {
            return null;
        }

        // δ ≤ 0 means the redistributed moment is zero or reversed, and the division below would
        // be meaningless.
        if (ratio <= 0)
        {
            return Calculation<double>.Error(double.PositiveInfinity,
                $"Section at x = {ds.XKey.X.ToUnitValue(0, 1, "").ToText(true)}: the redistribution removes the whole span moment, which 5.5(4) does not allow.\nLower the Support Moment percentage at the supports of this span.");
        }

        var reinforcement = beam.ConcreteMaterial.LongitudinalReinforcementQuality;

        // The ductility class selects the floor value below. Without a class, the check cannot
        // proceed.
        if (beam.ConcreteMaterial.LongitudinalReinforcementDuctilityClass is not { } ductility)
        {
            return Calculation<double>.Error(double.PositiveInfinity,
                $"Reinforcement {reinforcement.Name} has no ductility class A, B or C (EN 1992-1-1, Annex C), which 5.5(4) requires.\nSelect its Ductility Class under Material, or check the rotation capacity according to 5.6.3 instead.");
        }

        // Checked per edge, so both edges report the same message when the spans fail this test.
        if (!HasAdjacentSpanLengthsWithinFactorTwo(beam))
        {
            return Calculation<double>.Error(double.PositiveInfinity,
                "Two adjacent spans differ in length by more than a factor of 2, so 5.5(4) does not apply.\nCheck the rotation capacity according to 5.6.3 instead.");
        }

        // x_ULS and d form the x/d term of δmin.
        var actualRatioRefFromSpanBottom = edgeCalcs.x_ULS;
        var edgeD = edgeCalcs.d;

        if (!actualRatioRefFromSpanBottom.WasSuccessful || !edgeD.WasSuccessful)
        {
            return Calculation<double>.Error(double.PositiveInfinity,
                $"Section at x = {ds.XKey.X.ToUnitValue(0, 1, "").ToText(true)}: {(edgeD.WasSuccessful ? actualRatioRefFromSpanBottom.ErrorMessage : edgeD.ErrorMessage)}");
        }

        var nationalAnnex = beam.ConcreteMaterial.NationalAnnex;
        var concrete = beam.ConcreteMaterial.ConcreteQuality;

        double a;
        double b;
        string idA;
        string idB;

        // fck ≤ 50 MPa uses the k1/k2 pair, and higher strengths use k3/k4. The second factor of
        // each pair depends on εcu.
        if (concrete.fck <= 50.Megapascals())
        {
            a = nationalAnnex.chp55_k_1;
            b = nationalAnnex.chp55_k_2(concrete.eps_cu);
            idA = "1";
            idB = "2";
        }
        else
        {
            a = nationalAnnex.chp55_k_3;
            b = nationalAnnex.chp55_k_4(concrete.eps_cu);
            idA = "3";
            idB = "4";
        }

        // Class A reinforcement uses the k6 floor, and class B or C uses k5.
        var (deltaFloor, idFloor) = ductility != DuctilityClass.A
            ? (nationalAnnex.chp55_k_5, "5")
            : (nationalAnnex.chp55_k_6, "6");

        // δmin = max(a + b · x/d, floor). Example: a = 0.44, b = 1.25 and x/d = 0.2 give 0.69,
        // which a floor of 0.7 raises to 0.7.
        var deltaMin = Math.Max(a + b * (actualRatioRefFromSpanBottom.Result / edgeD.Result), deltaFloor);

        // The report lists δ, the x and d equations, and each k factor. The floor line also names
        // the reinforcement and its ductility class, marked user-defined when the quality itself
        // has no class.
        var deltaMinCalc = Calculation<double>.Success(
            deltaMin, $"\\delta{"min".Sub()}",
            $"\\max \\left( k{idA.Sub()} + k{idB.Sub()} \\cdot \\frac{{ {actualRatioRefFromSpanBottom.Symbol} }}{{ {edgeD.Symbol} }} ; k{idFloor.Sub()} \\right)",
            $@"\max \left( {a.RoundToDisplayStringLatex(2, 0)} + {b.RoundToDisplayStringLatex(2, 2)} \cdot \frac{{ {actualRatioRefFromSpanBottom.ResStr} }}{{ {edgeD.ResStr} }} ; {deltaFloor.RoundToDisplayStringLatex(2, 0)} \right)",
            x => x.ToUnitValue(2, 1, ""),
            [
                [
                    LatexEquationLine.Custom(
                        "\\text{Section at }x",
                        ds.XKey.X.ToUnitValue(0, 1, ""), ""
                    ),
                    LatexEquationLine.Custom("\\delta", ratio.ToUnitValue(2, 1, ""),
                        "Redistributed moment / elastic moment"),
                    ..actualRatioRefFromSpanBottom.LatexEquationLines,
                    ..edgeD.LatexEquationLines,
                    LatexEquationLine.Custom($"k{idA.Sub()}", a.ToUnitValue(2, 0, ""), ""),
                    LatexEquationLine.Custom($"k{idB.Sub()}", b.ToUnitValue(2, 2, ""), ""),
                    LatexEquationLine.Custom($"k{idFloor.Sub()}", deltaFloor.ToUnitValue(2, 0, ""),
                        $"{reinforcement.Name}, ductility class {ductility}{(reinforcement.DuctilityClass is null ? " (user-defined)" : "")}")
                ]
            ]);

        // η = δmin / δ. With δmin = 0.7 and δ = 0.8, η = 0.875, so it exceeds 1 once δ drops below
        // δmin.
        return Calculation<double>.Success(
            deltaMinCalc.Result / ratio, $"\\eta",
            $@"\frac{{ {deltaMinCalc.Symbol} }}{{ \delta }}",
            $@"\frac{{ {deltaMinCalc.ResStr} }}{{ {ratio.RoundToDisplayStringLatex(2, 1)} }}",
            x => (x * 100).ToUnitValue("\\%", 0, 1, ""),
            [
                deltaMinCalc.LatexEquationLines
            ]);
    }
}
