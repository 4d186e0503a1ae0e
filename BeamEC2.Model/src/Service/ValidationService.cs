/*
 * Checks a beam model before design and reports either a hard failure or a list of warnings, some
 * of which carry a fix action. Validate first runs blocking checks on spans, cross section,
 * length, span continuity and support order, returning at the first failure with IsValid false.
 * After those pass, a chain of private checks appends non-blocking warnings to one shared list,
 * and the result is always valid with that list attached. Fix actions are closures that capture
 * the model and the offending items, and they reach other services through the injected factories
 * only when the fix is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Eurocode;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.Model.Service;

public class ValidationService(
    Func<LoadService> getLoadService,
    Func<CodeCheck.Eurocode.EurocodeCodeChecker> getEurocodeCodeChecker,
    Func<AutoLoadCombineService> getAutoLoadCombineService,
    Func<ReinforcementService> getReinforcementService)
{
    /// <summary>
    /// The load service and code checker factories are rejected when null at construction; the
    /// other two factories are stored as given and are called only inside fix actions.
    /// </summary>
    private readonly Func<LoadService>                          _getLoadService                = getLoadService              ?? throw new ArgumentNullException(nameof(getLoadService));
    private readonly Func<CodeCheck.Eurocode.EurocodeCodeChecker> _getEurocodeCodeChecker      = getEurocodeCodeChecker      ?? throw new ArgumentNullException(nameof(getEurocodeCodeChecker));
    private readonly Func<AutoLoadCombineService>               _getAutoLoadCombineService     = getAutoLoadCombineService;
    private readonly Func<ReinforcementService>                 _getReinforcementService       = getReinforcementService;

    public ValidationResult Validate(BeamModel model)
    {
        // This one object is returned for every hard failure; a successful run builds a new
        // ValidationResult instead.
        var missingReinforcementInfo = new ValidationResult();
        var warnings                 = new List<ValidationWarning>();
        if (model.Spans.Count == 0)
        {
            missingReinforcementInfo.IsValid           = false;
            missingReinforcementInfo.ValidationMessage = "There are no spans.";
            return missingReinforcementInfo;
        }

        if (model.CrossSection == null)
        {
            missingReinforcementInfo.IsValid           = false;
            missingReinforcementInfo.ValidationMessage = "No Cross Section assigned.";
            return missingReinforcementInfo;
        }

        // Hard upper limit of 1000 m on the whole beam length, compared as a UnitsNet quantity so
        // the unit of model.Length does not matter.
        if (model.Length > 1000.0.Meters())
        {
            missingReinforcementInfo.IsValid           = false;
            missingReinforcementInfo.ValidationMessage = "Beam length is too long";
            return missingReinforcementInfo;
        }

        // Pairs each span with the next one and compares the shared support with ==. With a single
        // span the zipped sequence is empty and All returns true, so the check passes.
        var isEqual = model.Spans
            .Zip(model.Spans.Skip(1), (s1, s2) =>
                s1.RightSupport == s2.LeftSupport)
            .All(isEqual => isEqual);

        if (!isEqual)
        {
            missingReinforcementInfo.IsValid           = false;
            missingReinforcementInfo.ValidationMessage = "RightSupport and LeftSupport does not match for all spans.";
            return missingReinforcementInfo;
        }
        
        // Requires strictly increasing support X, so two supports at the same position fail: for X
        // = 0, 5, 5 the pair (5, 5) gives false and the model is rejected.
        var isAnyNotIncreasing = model.Supports
            .Select(x => x.X)
            .Zip(model.Supports.Skip(1).Select(x => x.X), (x0, x1) => x0 < x1)
            .Any(isIncreasing => !isIncreasing);

        if (isAnyNotIncreasing)
        {
            missingReinforcementInfo.IsValid           = false;
            missingReinforcementInfo.ValidationMessage = "Support X-coordinates must be monotonically increasing.";
            return missingReinforcementInfo;
        }

        
        // Shear groups outside [0, Length] only add a warning; both ends are checked inclusively,
        // so a group ending exactly at the beam end is accepted.
        if (model.ShearReinforcementOption != null)
        {
            if (model.ShearReinforcementOption.ReinforcementGroups
                    .Any(rg => 
                        !rg.X0.IsWithinInclusive(Length.Zero, model.Length)
                        || !rg.X1.IsWithinInclusive(Length.Zero, model.Length))
                )
            {
                warnings.Add(new ValidationWarning("Beam has Shear Reinforcement outside of the beam length."));
            }
        }

        // From here on no check returns early from Validate; every later problem is reported as a
        // warning.
        ValidateTimoshenkoTheory(model, warnings);

        if (model.CrossSection is SlabStripSection slabStrip)
        {
            // The 200 mm slab thickness rule applies only when the cross section is a slab strip
            // and at least one shear reinforcement group exists; span height overrides are not
            // considered here.
            if (model.ShearReinforcementOption?.ReinforcementGroups.Any() == true)
            {
                if (slabStrip.Height.Millimeters < 200.0)
                {
                    warnings.Add(new ValidationWarning("EN 1992-1-1, section 9.3.2(1) is not fulfilled - the slab has shear reinforcement and a thickness less than 200 mm."));
                }
            }
        }

        ValidateReinforcement(model,         warnings);
        ValidateDistributedLoads(model,      warnings);
        ValidateSLSCombinations(model,       warnings);
        ValidateMaxVct(model,                warnings);
        ValidateConcreteClass(model,         warnings);

        return new ValidationResult(true, "Validation OK.", warnings);
    }

    /// <summary>
    /// Flags spans whose effective span is short relative to their height, producing one warning
    /// that lists every such span by its 1-based number.
    /// </summary>
    private static void ValidateTimoshenkoTheory(BeamModel model, List<ValidationWarning> warnings)
    { 
        int spanNum = 1;
        var shortSpans = new List<int>();
        foreach (var span in model.Spans)
        {
            var isFirstSpan = spanNum == 1;
            var isLastSpan = spanNum == model.Spans.Count;
            bool hasCantileverLeft = isFirstSpan && span.LeftSupport.SupportType == SupportType.Free;
            bool hasCantileverRight = isLastSpan && span.RightSupport.SupportType == SupportType.Free;
            
            // A free left support on the first span or a free right support on the last span marks
            // a cantilever end span, which is skipped; spanNum must still advance so later numbers
            // stay correct.
            if (hasCantileverLeft || hasCantileverRight)
            { 
                spanNum++;
                continue;
            }

            // Effective span is the span length minus half of each support width. Example: a 3.0 m
            // span with two 0.2 m supports gives 2.8 m; with a 1.0 m beam height and factor 3 the
            // limit is 3.0 m, so the span is flagged.
            var effectiveSpan = span.Length - 0.5 * span.LeftSupport.Width - 0.5 * span.RightSupport.Width;
            var isaSlab = model.CrossSection is SlabStripSection 
                ? 5
                : 3;
            
            // A per-span height override takes precedence over the cross section height.
            UnitsNet.Length height = span.HeightOverride ?? model.CrossSection.Height;
            if (effectiveSpan < isaSlab * height)
            {
                shortSpans.Add(spanNum);
            }

            spanNum++;
        }

        if (shortSpans.Count != 0)
        {
            // The same span list yields a slab classification message for slab strips and a deep
            // beam message for all other sections.
            string message = model.CrossSection is SlabStripSection
                ? "Span " + string.Join(", ", shortSpans) + " of this beam is not considered a slab according to section 5.3.1(4) of EN 1992-1-1."
                : "Span " + string.Join(", ", shortSpans) + " of this beam should be calculated as a 'Deep Beam' with Timoshenko theory. Euler-Bernoulli beam theory might give inaccurate results. This program does currently not implement Timoshenko theory.";
            warnings.Add(new ValidationWarning(message));
        }
    }

    /// <summary>
    /// Warns when a B-type longitudinal group has a b dimension larger than the model's minimum
    /// height. If there is no longitudinal reinforcement option, the list is null and no warning is
    /// raised.
    /// </summary>
    private void ValidateReinforcement(BeamModel model, List<ValidationWarning> warnings)
    {
        var minHeight = model.MinHeight;
        var invalidReinforcement = model.LongitudinalReinforcementOption?
            .ReinforcementGroups
            .Where(x => x.ReinforcementType == ReinforcementType.B)
            .Where(x => x.b > minHeight)
            .ToList();

        if (invalidReinforcement?.Any() == true)
        {
            var invalidReinforcementMessage = "The following B-reinforcement has larger b-dimension than Cross Section height: ";
            invalidReinforcementMessage += string.Join(", ", invalidReinforcement.Select(x => $"B{x.TagNumber}"));

            // The fix replaces each offending group in turn on the same option, so all
            // replacements accumulate before the single update is sent to the reinforcement
            // service.
            warnings.Add(new ValidationWarning(invalidReinforcementMessage, () =>
            {
                var updated = model.LongitudinalReinforcementOption;
                foreach (var reinf in invalidReinforcement)
                {
                    // New b is the minimum height captured at validation minus the upper and lower
                    // actual covers read when the fix runs; for example 500 mm with covers of 30
                    // mm and 35 mm gives 435 mm.
                    updated = updated!.ReplaceReinforcementGroup(
                        reinf.UpdateWith(b: minHeight - model.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualCover - model.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualCover));
                }
                _getReinforcementService().UpdateReinforcementOption(updated);
            }));
        }
    }

    /// <summary>
    /// Only loads in 'Variable, Free' load cases are inspected, and a distributed load counts only
    /// when a support lies strictly inside it; a load that starts or ends exactly on a support is
    /// not reported.
    /// </summary>
    private void ValidateDistributedLoads(BeamModel model, List<ValidationWarning> warnings)
    {
        var distributedLoadWarnings =
            model.LoadCases.Where(x => x.Duration == LoadCaseDuration.VariableFree)
                .SelectMany(lc => lc.Loads.OfType<DistributedLoadBase>().Select(dl => (lc, dl)))
                .Where(x =>
                    model.Supports.Any(sup => x.dl.X0_Global < sup.X && x.dl.X1_Global > sup.X))
                .ToList();

        if (distributedLoadWarnings.Count > 0)
        {
            var message =
                "Distributed loads in a 'Variable, Free' Load Case are spanning over multiple supports. Consider dividing it into separate loads to account for unfavorable loading position.";
            warnings.Add(new ValidationWarning(message, () =>
            {
                // This projection is lazy, so support positions are read from the model at the
                // time the fix runs.
                var supportXs = model.Supports.Select(x => x.X);
                foreach (var group in distributedLoadWarnings.GroupBy(x => x.lc))
                {
                    var lc = group.Key;
                    // Each flagged load is removed and replaced by its pieces split at the support
                    // coordinates, with lc reassigned so every edit builds on the previous one
                    // before the load case is refreshed once.
                    foreach (var (_, dl) in group)
                    {
                        var splitLoads = dl.SplitByXCoordinates(supportXs);
                        lc = lc.RemoveLoad(dl).AddLoad(splitLoads);
                    }

                    _getLoadService().RefreshLoadCase(lc);
                }
            }));
        }
    }

    private void ValidateSLSCombinations(BeamModel model, List<ValidationWarning> warnings)
    {
        // Looks up the design check keyed "7.3" from the current checker; a missing entry is
        // passed on as null, which suppresses the warning.
        var checks = _getEurocodeCodeChecker().DesignChecks;
        DynamicData.Kernel.Optional<Core.Design.DesignCheck> crackWidthCheck = checks.Lookup("7.3");

        if (ShouldWarnMissingSlsCombination(
                model.UlsCombinations.Count,
                crackWidthCheck.HasValue ? crackWidthCheck.Value : null,
                model.SlsCombinationsCrackWidth.Count))
        {
            var message = "No SLS combinations are selected for the serviceability checks. Click 'Fix' to add the Quasi-Permanent (6.16) combination.";
            warnings.Add(new ValidationWarning(message, () =>
            {
                // The fix only sets the request flag on the auto-combine service; no combination
                // is built here.
                _getAutoLoadCombineService().Is616Requested = true;
            }));
        }
    }

    /// <summary>
    /// The warning is raised only when ULS combinations exist, check 7.3 exists and is
    /// user-activated, and there are no SLS crack width combinations; failing any one condition
    /// returns false.
    /// </summary>
    internal static bool ShouldWarnMissingSlsCombination(
        int ulsCombinationCount,
        Core.Design.DesignCheck? crackWidthCheck73,
        int slsCrackWidthCombinationCount)
    {
        return ulsCombinationCount > 0
            && crackWidthCheck73 != null
            && crackWidthCheck73.UserActivated
            && slsCrackWidthCombinationCount == 0;
    }

    private static void ValidateMaxVct(BeamModel model, List<ValidationWarning> warnings)
    {
        // Both thresholds are looked up before the national annex test, so an unmapped exposure
        // class throws even when the model is not under EKS10.
        var max_vct_ekv_upper = GetMaxVctThreshold(model.ConcreteMaterial.ExposureClass_UpperEdge);
        var max_vct_ekv_lower = GetMaxVctThreshold(model.ConcreteMaterial.ExposureClass_LowerEdge);
        
        if (model.ConcreteMaterial.NationalAnnex is Core.Eurocode.NationalAnnex.SwedishNationalAnnexEKS10 && model.ConcreteMaterial.IsExposureClassEnforced)
        {
            // The single MaxVctEkv input is compared against each edge's limit. If the upper edge
            // fails, the method returns, so the lower edge is not reported in the same run.
            if (model.ConcreteMaterial.ExposureClassInputParameters.MaxVctEkv > max_vct_ekv_upper)
            {
                warnings.Add(new ValidationWarning($"The maximum allowed vct_ekv for {model.ConcreteMaterial.ExposureClass_UpperEdge} is {max_vct_ekv_upper:0.00} according to SS 13 70 03, Table 8a"));
                return;
            }
        }
        
        if (model.ConcreteMaterial.NationalAnnex is Core.Eurocode.NationalAnnex.SwedishNationalAnnexEKS10 && model.ConcreteMaterial.IsExposureClassEnforced)
        {
            if (model.ConcreteMaterial.ExposureClassInputParameters.MaxVctEkv > max_vct_ekv_lower)
            {
                warnings.Add(new ValidationWarning($"The maximum allowed vct_ekv for {model.ConcreteMaterial.ExposureClass_LowerEdge} is {max_vct_ekv_lower:0.00} according to SS 13 70 03, Table 8a"));
            }
        }
    }

    /// <summary>
    /// X0 maps to positive infinity, so a finite input can never exceed it and no warning is
    /// produced for that class. Any exposure class not listed throws ArgumentOutOfRangeException.
    /// </summary>
    private static double GetMaxVctThreshold(Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass exposure)
    {
        return exposure switch
        {
            ConcreteExposureClass.X0 => double.PositiveInfinity,
            ConcreteExposureClass.XC1 => 0.9,
            ConcreteExposureClass.XC2 => 0.6,
            ConcreteExposureClass.XC3 => 0.55,
            ConcreteExposureClass.XC4 => 0.55,
            ConcreteExposureClass.XS1 => 0.45,
            ConcreteExposureClass.XS2 => 0.45,
            ConcreteExposureClass.XS3 => 0.40,
            ConcreteExposureClass.XD1 => 0.45,
            ConcreteExposureClass.XD2 => 0.45,
            ConcreteExposureClass.XD3 => 0.40,
            _ => throw new ArgumentOutOfRangeException(nameof(exposure))
        };
    }

    /// <summary>
    /// Unlike the vct check, this applies under any national annex whenever exposure classes are
    /// enforced. As with the vct check, an upper edge warning returns before the lower edge is
    /// tested.
    /// </summary>
    private static void ValidateConcreteClass(BeamModel model, List<ValidationWarning> warnings)
    {
        var min_concreteClass_upper = GetMinConcreteClass(model.ConcreteMaterial.ExposureClass_UpperEdge);
        var min_concreteClass_lower = GetMinConcreteClass(model.ConcreteMaterial.ExposureClass_LowerEdge);
        
        if (model.ConcreteMaterial.IsExposureClassEnforced)
        {
            // The characteristic strength in MPa is compared with the tabulated minimum; for
            // example XC3 requires 30, so fck = 25 MPa produces a warning naming C30/37.
            if (model.ConcreteMaterial.ConcreteQuality.fck.Megapascals < min_concreteClass_upper.min)
            {
                warnings.Add(new ValidationWarning($"The minimum recommended concrete class for {model.ConcreteMaterial.ExposureClass_UpperEdge} is {min_concreteClass_upper.concreteClass} according to SS 13 70 03, Table 8a"));
                return;
            }
        }
        
        if (model.ConcreteMaterial.IsExposureClassEnforced)
        {
            if (model.ConcreteMaterial.ConcreteQuality.fck.Megapascals < min_concreteClass_lower.min)
            {
                warnings.Add(new ValidationWarning($"The minimum recommended concrete class for {model.ConcreteMaterial.ExposureClass_LowerEdge} is {min_concreteClass_lower.concreteClass} according to SS 13 70 03, Table 8a"));
            }
        }
    }
    
    /// <summary>
    /// Returns the minimum characteristic cylinder strength in MPa together with the class label it
    /// is the first number of; unlisted exposure classes throw.
    /// </summary>
    private static (int min, string concreteClass) GetMinConcreteClass(Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass exposure)
    {
        return exposure switch
        {
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.X0 => (12, "C12/15"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XC1 => (20, "C20/25"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XC2 => (25, "C25/30"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XC3 => (30, "C30/37"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XC4 => (30, "C30/37"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XS1 => (30, "C30/37"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XS2 => (35, "C35/45"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XS3 => (35, "C35/45"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XD1 => (30, "C30/37"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XD2 => (30, "C30/37"),
            Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass.XD3 => (35, "C35/45"),
            _ => throw new ArgumentOutOfRangeException(nameof(exposure))
        };
    }
}
