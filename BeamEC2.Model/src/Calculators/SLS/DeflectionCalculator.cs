/*
 * Computes a beam's serviceability deflection line over the result coordinates by combining
 * sectional curvatures and stiffnesses from cross-section calculations. GetDeflection picks a
 * route based on whether the linear elastic model is statically determinate. On the determinate
 * route, each coordinate's curvature is integrated twice with the trapezoidal rule, starting from
 * a start slope that Get_thetaA chooses to match the first span's end conditions. On the
 * indeterminate route, GetModelResults can rebuild a finite-element model whose element
 * stiffnesses are updated in a loop from section results. Rotations and displacements are then
 * blended between an uncracked and a cracked model using the zeta factor. GetResults is the step
 * both routes share: it turns the moment envelope at one coordinate into edge calculations, a
 * signed curvature and a stiffness.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Result;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Model;
using BeamEC2.Model.Model.Results;
using BeamEC2.StructuralAnalysis;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using JetBrains.Annotations;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;
using SLS_CrossSectionCalculation = BeamEC2.Core.Domain.Geometry.CrossSection.SLS_CrossSectionCalculation;

namespace BeamEC2.Model.Calculators.SLS
{

    /// <summary>
    /// Holds no state: every method works only on its arguments, so calls can be made in any order.
    /// </summary>
    [PublicAPI]
    public static class DeflectionCalculator
    {
        /// <summary>
        /// Failure message returned when the result coordinates contain no design sections, checked
        /// before any calculation starts.
        /// </summary>
        private const string NoDesignSections = "The beam has no design sections to evaluate.";

        /// <summary>
        /// Failure message returned when the combination list passed in, or taken from the beam, is
        /// empty.
        /// </summary>
        private const string NoDeflectionCombination = "No load combination is set to be checked for deflection.";


        /// <summary>
        /// Entry point. When combinations is null, the beam's SlsCombinationsDeflection list is
        /// used. calculateWithNonlinearCracking is only passed on for statically indeterminate
        /// beams; the determinate route always uses the existing model results.
        /// </summary>
        public static DeflectionData GetDeflection(
            BeamModel beam,
            BeamCalculation calculation,
            bool includeTensionStiffening,
            bool calculateWithNonlinearCracking = true,
            bool calculateUncracked = false,
            IReadOnlyCollection<ILoadCaseCombination>? combinations = null)
        {
            // The indeterminate route blends uncracked and cracked models. The determinate route
            // only needs the existing moments, because they do not depend on stiffness.
            if (!calculation.ModelResults._linearElasticCalculation.IsStaticallyDeterminate)
            {
                return GetDeflection_StaticallyIndeterminate(
                    beam,
                    calculation,
                    combinations ?? beam.SlsCombinationsDeflection,
                    calculateWithNonlinearCracking,
                    includeTensionStiffening,
                    calculateUncracked);
            }

            return GetDeflection_StaticallyDeterminate(
                    beam,
                    calculation,
                    combinations ?? beam.SlsCombinationsDeflection,
                    includeTensionStiffening,
                    calculateUncracked);
        }

        /// <summary>
        /// Integrates curvatures from the existing model results directly and needs no model
        /// rebuild or iteration.
        /// </summary>
        private static DeflectionData GetDeflection_StaticallyDeterminate(
            BeamModel beam,
            BeamCalculation calculation,
            IReadOnlyCollection<ILoadCaseCombination> combinations,
            bool includeTensionStiffening,
            bool calculateUncracked)
        {
            var xCoordinates = calculation.ResultCoordinates.AllCoordinates;

            // Only the design-section list is checked for emptiness; integration itself runs over
            // AllCoordinates.
            if (calculation.ResultCoordinates.DesignSectionCoordinates.Count == 0)
            {
                return DeflectionData.Failed(NoDesignSections);
            }

            if (combinations.Count == 0)
            {
                return DeflectionData.Failed(NoDeflectionCombination);
            }


            Func<SLS_CrossSectionCalculation, double> getCurv =
                calculateUncracked
                    ? (x) => x.Curvature_load_I + x.Curvature_shrinkage_I
                    : includeTensionStiffening
                        ? (x) => (double)x.Curvature_inclTensedConc
                        : (x) => (double)x.Curvature_exclTensedConc;

            // With calculateWithNonlinearCracking set to false, GetModelResults returns
            // calculation.ModelResults as it is and leaves failureReason null.
            var modelResults =
                GetModelResults(beam, calculation, combinations, xCoordinates, false, beam.CalculationSettings.ConsiderAllSectionsCracked, beam.CalculationSettings.ConsiderShrinkageInStressCalculations, calculateUncracked, out var failureReason);

            if (modelResults == null)
            {
                return DeflectionData.Failed(failureReason);
            }

            // One DeflectionCalculation per XKey. ToDictionary throws if two coordinates share a
            // key, so coordinates at the same X must differ by section side.
            var calculations_uncracked = xCoordinates
                                    .Select((x) => GetResults(
                                        beam,
                                        combinations,
                                        getCurv,
                                        x,
                                        modelResults,
                                        beam.CalculationSettings.ConsiderAllSectionsCracked,
                                        beam.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                        calculateUncracked
                                    ))
                                    .ToDictionary(tpl => tpl.x, tpl => tpl);

            // theta_A is the slope at firstX, the start of the first vertically supported span.
            // Integration proceeds from there in both directions.
            var (theta_A, firstX) = Get_thetaA(beam, xCoordinates, calculations_uncracked);
            return GetDeflections(theta_A, firstX, calculations_uncracked);
        }

        /// <summary>
        /// Builds an uncracked model and, unless only uncracked results are requested, a cracked
        /// model. It returns a zeta-weighted mix of their rotations and displacements, not
        /// integrated curvatures.
        /// </summary>
        public static DeflectionData GetDeflection_StaticallyIndeterminate(
            BeamModel beam,
            BeamCalculation calculation,
            IReadOnlyCollection<ILoadCaseCombination> combinations,
            bool calculateWithNonlinearCracking,
            bool includeTensionStiffening,
            bool calculateUncracked)
        {
            var xCoordinates = calculation.ResultCoordinates.AllCoordinates;

            if (calculation.ResultCoordinates.DesignSectionCoordinates.Count == 0)
            {
                return DeflectionData.Failed(NoDesignSections);
            }

            if (combinations.Count == 0)
            {
                return DeflectionData.Failed(NoDeflectionCombination);
            }

            Func<SLS_CrossSectionCalculation, double> getCurv =
                calculateUncracked
                    ? (x) => x.Curvature_load_I + x.Curvature_shrinkage_I
                    : includeTensionStiffening
                        ? (x) => (double)x.Curvature_inclTensedConc
                        : (x) => (double)x.Curvature_exclTensedConc;

            // The uncracked model: nothing is forced cracked (calculateAllCracked false) and all
            // sections are forced uncracked (calculateAllUncracked true). If nonlinear cracking is
            // off, this and the cracked model below are both calculation.ModelResults.
            var modelResults_uncracked = GetModelResults(
                                                beam,
                                                calculation,
                                                combinations,
                                                xCoordinates,
                                                calculateWithNonlinearCracking,
                                                false,
                                                beam.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                                true,
                                                out var failureReason);

            if (modelResults_uncracked == null)
            {
                return DeflectionData.Failed(failureReason);
            }

            // Section calculations from the uncracked model. They supply the edge calculations
            // returned when nonlinear cracking is off, and the curvatures for any uncracked-only
            // fallback.
            var calculations_uncracked = xCoordinates
                                    .Select(x => GetResults(
                                        beam,
                                        combinations,
                                        getCurv,
                                        x,
                                        modelResults_uncracked,
                                        beam.CalculationSettings.ConsiderAllSectionsCracked,
                                        beam.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                        true))
                                    .ToDictionary(tpl => tpl.x, tpl => tpl);
            // No cracked model is built here; the result comes from integrating the uncracked
            // curvatures, as on the determinate route.
            if (calculateUncracked)
            {
                return BuildUncrackedOnlyResults(beam, xCoordinates, calculations_uncracked);
            }

            // The cracked model: every section is forced cracked while its element stiffnesses are
            // updated.
            var modelResults_cracked = GetModelResults(
                                                beam,
                                                calculation,
                                                combinations,
                                                xCoordinates,
                                                calculateWithNonlinearCracking,
                                                true,
                                                beam.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                                false,
                                                out var crackedFailureReason);

            if (modelResults_cracked == null)
            {
                // The cracked model can fail, for example when a section has no tension
                // reinforcement. That failure is tolerated only if every coordinate has IsCracked
                // at most 1 on both edges; then the uncracked integration is returned instead of
                // an error.
                if (calculations_uncracked.Values.All(c => c.upperCalc.SLSCalculations.IsCracked <= 1 && c.lowerCalc.SLSCalculations.IsCracked <= 1))
                {
                    return BuildUncrackedOnlyResults(beam, xCoordinates, calculations_uncracked);
                }

                return DeflectionData.Failed(crackedFailureReason);
            }

            var calculations_cracked = xCoordinates
                                    .Select(x => GetResults(
                                        beam,
                                        combinations,
                                        getCurv,
                                        x,
                                        modelResults_cracked,
                                        true,
                                        beam.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                        false))
                                    .ToDictionary(tpl => tpl.x, tpl => tpl);

            // For each coordinate, lists one sectional result per combination from each model, so
            // the envelopes below can take maxima and minima across combinations.
            var results_uncracked = xCoordinates.ToDictionary(
                                        xKey => xKey,
                                        xKey => combinations.Select(sls => modelResults_uncracked.GetSectionalResult(xKey, sls)).ToList());
            var results_cracked = xCoordinates.ToDictionary(
                                        xKey => xKey,
                                        xKey => combinations.Select(sls => modelResults_cracked.GetSectionalResult(xKey, sls)).ToList());

            var deflectionResults = xCoordinates
                                .ToDictionary(x => x,
                                    x =>
                                    {
                                        // The moment envelope used for the output and for choosing
                                        // the edge comes from the cracked section calculations.
                                        var M_max = calculations_cracked[x].M_max;
                                        var M_min = calculations_cracked[x].M_min;
                                        // Without tension stiffening, zeta is 1 and the cracked
                                        // model alone is used. With it, zeta comes from the edge
                                        // in tension under the larger moment. For example, M_max
                                        // 50 kNm and M_min −80 kNm give 50 > 80 false, so the
                                        // upper edge's zeta is used.
                                        var zeta = calculateUncracked
                                            ? 0.0
                                            : !includeTensionStiffening
                                                ? 1.0
                                                : M_max > -M_min
                                                    ? calculations_cracked[x].lowerCalc.SLSCalculations.zeta.Result
                                                    : calculations_cracked[x].upperCalc.SLSCalculations.zeta.Result;

                                        // Envelope across combinations: the largest Theta_max and
                                        // the smallest Theta_min in each model.
                                        var thetaMax_cr = results_cracked[x].Max(ds => ds.Theta_max);
                                        var thetaMin_cr = results_cracked[x].Min(ec => ec.Theta_min);
                                        var thetaMax_uncr = results_uncracked[x].Max(ex => ex.Theta_max);
                                        var thetaMin_uncr = results_uncracked[x].Min(fi => fi.Theta_min);
                                        // Linear blend by zeta. For example, zeta 0.4 with an
                                        // uncracked rotation of 2 mrad and a cracked rotation of 5
                                        // mrad gives 0.6·2 + 0.4·5 = 3.2 mrad.
                                        var thetaMax = ((1 - zeta) * thetaMax_uncr) + (zeta * thetaMax_cr);
                                        var thetaMin = ((1 - zeta) * thetaMin_uncr) + (zeta * thetaMin_cr);

                                        // Displacements use the same envelope and the same zeta
                                        // blend as the rotations.
                                        var ymax_cracked = results_cracked[x].Max(id => id.ymax);
                                        var ymin_cracked = results_cracked[x].Min(@if => @if.ymin);
                                        var ymax_uncracked = results_uncracked[x].Max(@in => @in.ymax);
                                        var ymin_uncracked = results_uncracked[x].Min(@is => @is.ymin);
                                        var ymax = (1 - zeta) * ymax_uncracked + zeta * ymax_cracked;
                                        var ymin = (1 - zeta) * ymin_uncracked + zeta * ymin_cracked;

                                        return new DeflectionResult(M_max, M_min, thetaMax, thetaMin, ymax, ymin);
                                     });

            // Return results
            Dictionary<XKey, LongReinfCalc> calcUpperEdge;
            // The returned edge calculations come from the cracked-model section results when
            // nonlinear cracking is on, otherwise from the uncracked ones. The lower edge below
            // follows the same rule.
            if (!calculateWithNonlinearCracking)
            {
                calcUpperEdge = calculations_uncracked.ToDictionary(x => x.Key, x => x.Value.upperCalc);
            }
            else
            {
                calcUpperEdge = calculations_cracked.ToDictionary(x => x.Key, x => x.Value.upperCalc);
            }

            var calcLowerEdge = calculateWithNonlinearCracking
                                    ? calculations_cracked.ToDictionary(x => x.Key, x => x.Value.lowerCalc)
                                    : calculations_uncracked.ToDictionary(x => x.Key, x => x.Value.lowerCalc);

            // Unlike the integration routes, these results are keyed in xCoordinates order in a
            // plain dictionary, not a SortedDictionary.
            return new DeflectionData(calcUpperEdge, calcLowerEdge, deflectionResults);
        }

        /// <summary>
        /// Applies the same start-slope search and curvature integration as the determinate route
        /// to the given calculations.
        /// </summary>
        private static DeflectionData BuildUncrackedOnlyResults(
            BeamModel beam,
            IReadOnlyCollection<XKey> xCoordinates,
            Dictionary<XKey, DeflectionCalculation> calculations_uncracked)
        {
            var (theta_A, firstX) = Get_thetaA(beam, xCoordinates, calculations_uncracked);
            return GetDeflections(theta_A, firstX, calculations_uncracked);
        }

        /// <summary>
        /// Takes the moment envelope over all combinations at x and runs one cracking calculation
        /// per edge. It returns the signed governing curvature and the effective stiffness
        /// Ecm·I/(1+creep) of the governing edge.
        /// </summary>
        private static DeflectionCalculation GetResults(
            BeamModel beam,
            IReadOnlyCollection<ILoadCaseCombination> combinations,
            Func<SLS_CrossSectionCalculation, double> getCurv,
            XKey x,
            BeamModelResults modelResults,
            bool considerSectionCracked,
            bool considerShrinkageInStressCalcs,
            bool considerSectionUncracked)
        {
            // GetSectionalResult is asked for every combination at x, so the model results must
            // contain each combination.
            var results = combinations.Select((sls) => modelResults.GetSectionalResult(x, sls)).ToList();
            var M_max = results.Max(res => res.Mmax);
            var M_min = results.Min(res => res.Mmin);

            // Each edge calculation receives its own edge's reinforcement as the tension layer and
            // the opposite edge's reinforcement as the second layer.
            var upperCrossSectionReinforcement = beam.GetUpperEdgeReinforcement(x);

            var lowerCrossSectionReinforcement = beam.GetLowerEdgeReinforcement(x);

            // initialize calc objects
            var calcUpperEdge = new LongReinfCalc(
                              UnitMath.Max(Torque.Zero, -M_min),
                              Torque.Zero,
                              beam.CrossSection.UpperEdgeTensionCalculations,
                              upperCrossSectionReinforcement,
                              lowerCrossSectionReinforcement,
                              beam.Creep,
                              beam.Shrinkage,
                              beam.ConcreteMaterial,
                              beam.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.CrackSafetyFactor,
                              considerSectionCracked,
                              considerShrinkageInStressCalcs,
                              considerSectionUncracked);
            // Mirror of the upper-edge call, using the lower edge's tension calculations and the
            // lower edge's exposure-class crack safety factor.
            var calcLowerEdge = new LongReinfCalc(
                              UnitMath.Max(Torque.Zero, M_max),
                              Torque.Zero,
                              beam.CrossSection.LowerEdgeTensionCalculations,
                              lowerCrossSectionReinforcement,
                              upperCrossSectionReinforcement,
                              beam.Creep,
                              beam.Shrinkage,
                              beam.ConcreteMaterial,
                              beam.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor,
                              considerSectionCracked,
                              considerShrinkageInStressCalcs,
                              considerSectionUncracked);


            // The edge with the larger moment magnitude governs: the lower edge gives positive
            // curvature, the upper edge negative. Equal magnitudes such as 40 and −40 fall to the
            // upper edge. When M_max equals M_min, the sign of that moment picks the edge; if both
            // are zero, the larger edge curvature is taken.
            var curvature = M_max.KilonewtonMeters.AlmostEqual(M_min.KilonewtonMeters)
                                ? M_max.KilonewtonMeters.AlmostEqual(0)
                                    ? Math.Max(getCurv(calcUpperEdge.SLSCalculations), getCurv(calcLowerEdge.SLSCalculations))
                                    : M_max > Torque.Zero ? getCurv(calcLowerEdge.SLSCalculations) : -getCurv(calcUpperEdge.SLSCalculations)
                                : M_max > -M_min
                                    ? getCurv(calcLowerEdge.SLSCalculations)
                                    : -getCurv(calcUpperEdge.SLSCalculations);

            // Despite its name, this holds the second moment of area I_y in m⁴. It is chosen from
            // the same edge as the curvature, and the larger value is used when both moments are
            // zero.
            var EI = M_max.KilonewtonMeters.AlmostEqual(M_min.KilonewtonMeters)
                                ? M_max.KilonewtonMeters.AlmostEqual(0)
                                    ? Math.Max(calcUpperEdge.SLSCalculations.I_y.Result.MetersToTheFourth, calcLowerEdge.SLSCalculations.I_y.Result.MetersToTheFourth)
                                    : M_max > Torque.Zero ? calcLowerEdge.SLSCalculations.I_y.Result.MetersToTheFourth : calcUpperEdge.SLSCalculations.I_y.Result.MetersToTheFourth
                                : M_max > -M_min
                                    ? calcLowerEdge.SLSCalculations.I_y.Result.MetersToTheFourth
                                    : calcUpperEdge.SLSCalculations.I_y.Result.MetersToTheFourth;

            // Applies the effective modulus Ecm/(1+creep) in N/m² to I_y. For example, Ecm 33 GPa,
            // I_y 0.002 m⁴ and creep 2 give 33e9·0.002/3 = 22e6 N·m². This value is stored in the
            // record's EI field.
            var inertia_uncracked = beam.ConcreteMaterial.ConcreteQuality.Ecm.NewtonsPerSquareMeter * EI / (1 + beam.Creep.Result);

            return new(x, calcUpperEdge, calcLowerEdge, curvature, M_max, M_min, inertia_uncracked);
        }

        /// <summary>
        /// Returns the existing model results unless nonlinear cracking is on. In that case it
        /// meshes the beam into elements between result coordinates and supports, then repeatedly
        /// rebuilds a linear model with element stiffnesses taken from section results at element
        /// midpoints. failureReason is set only when null is returned.
        /// </summary>
        private static BeamModelResults? GetModelResults(
                                        BeamModel beam,
                                        BeamCalculation calculation,
                                        IReadOnlyCollection<ILoadCaseCombination> combinations,
                                        IReadOnlyCollection<XKey> xCoordinates,
                                        bool calculateWithNonlinearCracking,
                                        bool calculateAllCracked,
                                        bool considerShrinkageInStressCalcs,
                                        bool calculateAllUncracked, out string failureReason)
        {
            failureReason = null;
            if (!calculateWithNonlinearCracking)
            {
                return calculation.ModelResults;
            }

            var isFirstSpan = true;
            // Left and right entries at one X collapse to one position. Each span's first and last
            // coordinates are dropped and replaced by support positions. Only the first group
            // enumerated gets its left support; every group adds its right support, so shared
            // supports appear once.
            var nodePositions = xCoordinates.
                    DistinctBy(x => new XKey(x.X, SectionSide.Left)).
                    GroupBy(x => beam.GetSpan(x)).
                    SelectMany(spanGroup =>
                    {
                        var items = spanGroup.Skip(1).SkipLast(1).Select(xKey => ((Length)xKey.X, (Support)null)).ToList();

                        // Add start support, if it is the first span
                        if (isFirstSpan)
                        {
                            items.Insert(0, (spanGroup.Key.LeftSupport.X, spanGroup.Key.LeftSupport));
                            isFirstSpan = false;
                        }

                        // Add end support
                        items.Add((spanGroup.Key.RightSupport.X, spanGroup.Key.RightSupport));
                        return items;
                    }).OrderBy(n => n.Item1).ToList();

            // Positions closer than the minimum distance are merged, keeping a support where there is one.
            var nextCoordinates =
                            new List<(Length, Support)>();
            // Merge tolerance for node positions.
            var distanceBetweenNodesMinimumInAnyCase = 0.001.Millimeters();

            foreach (var (x, support) in nodePositions)
            {
                if (nextCoordinates.Count > 0)
                {
                    // A position within the tolerance of the last kept one is dropped. If it
                    // carries a support and the kept one does not, it takes that entry's place.
                    // For example, a plain point at 5.0000000 m and a support at 5.0000005 m leave
                    // only the support.
                    if (x - nextCoordinates[^1].Item1 < distanceBetweenNodesMinimumInAnyCase)
                    {
                        if (support is not null && nextCoordinates[^1].Item2 is null)
                        {
                            // Keeping the support's own X matters later: elements find their span
                            // ends by exact equality with support X.
                            nextCoordinates[^1] = (x, support);
                        }
                        continue;
                    }
                }

                nextCoordinates.Add((x, support));
            }

            // At least two nodes are needed to form one element.
            if (nextCoordinates.Count < 2)
            {
                failureReason = "The beam could not be divided into elements. Check the span lengths and support positions.";
                return null;
            }

            // Each node takes two consecutive degree-of-freedom indices, translation then
            // rotation, so node k gets 2k and 2k+1. This relies on ToList running the lambda once
            // per node in order.
            var indx = 0;

            var nodes = nextCoordinates.Select(n =>
            {
                // no support here
                if (n.Item2 is null)
                {
                    // A node without a support is free in both directions with zero spring
                    // stiffness.
                    return new Node(
                        n.Item1,
                        new TranslationalDegreeOfFreedom(indx++, IsFree: true, ForcePerLength.Zero),
                        new RotationalDegreeOfFreedom(indx++, IsFree: true, RotationalStiffness.Zero));
                }

                // Here the translational stiffness is used for the vertical spring type degree of freedom
                return new Node(
                        n.Item1,
                        new TranslationalDegreeOfFreedom(indx++, n.Item2.IsVerticalDofFree, n.Item2.TranslationalStiffness),
                        new RotationalDegreeOfFreedom(indx++, n.Item2.IsRotationalDofFree, n.Item2.RotationalStiffness));
            }).ToList();

            // Create initial uncracked results
            var calcs = nodes.SkipLast(1).Zip(nodes.Skip(1), (leftNode, rightNode) =>
            {
                // Each element's stiffness is evaluated at its midpoint, using the left section
                // side. For example, nodes at 2 m and 3 m give 2.5 m.
                var xCoord = new XKey(0.5 * (leftNode.X + rightNode.X), SectionSide.Left);
                // The starting stiffnesses come from moments in the existing linear elastic
                // results. The curvature function is irrelevant because only the seventh tuple
                // item is used.
                var (_, _, _, _, _, _, EI) = GetResults(beam,
                    combinations,
                    _ => 0.0, //dummy function, we do not care for the final curvature, only EI
                    xCoord,
                    calculation.ModelResults,
                    calculateAllCracked,
                    considerShrinkageInStressCalcs,
                    calculateAllUncracked);
                return (leftNode, rightNode, xCoord, EI, 0.0);
            }).ToList();

            var previous_calcs = calcs;

            // Check EI values are OK.
            var infiniteOrNan = calcs.Any(x => EI_Invalid(x.Item4));
            // Starting at MaxValue ensures the loop runs at least once.
            var differencePrevious = double.MaxValue;

            if (infiniteOrNan)
            {
                // Failing before iterating means no model is ever built from a zero, negative or
                // non-numeric stiffness.
                failureReason = "A section along the beam has no usable bending stiffness. " +
                                "The usual cause is a cracked section with no reinforcement " +
                                "on its tension edge.";
                return null;
            }

            var numIterations = 0;
            BeamModelResults? crackedResults = null;
            // Only LoadComb entries are passed as linear combinations. Load cases are the direct
            // LoadCase entries plus those inside the combinations, deduplicated by Id. Entries of
            // any other combination type add nothing to the rebuilt model.
            var linearLoadCombs = combinations.OfType<LoadComb>().ToList();
            var loadCases = combinations.OfType<LoadCase>()
                                                    .Concat(linearLoadCombs.SelectMany(lc => lc.LoadFactorPairs.Select(x => x.LoadCase)))
                                                    .DistinctBy(x => x.Id)
                                                    .ToList();
            // start the iteration. 
            while (differencePrevious > 0.01)
            {
                // At most 12 models are built. If the cap is reached, the last model is returned
                // even though it has not converged.
                if (++numIterations > 12)
                {
                    break;
                }

                // An invalid stiffness from the previous update stops the loop, and the model
                // built from the earlier valid stiffnesses is returned. The first pass cannot stop
                // here because of the earlier check.
                if (calcs.Any(x => EI_Invalid(x.Item4)))
                {
                    break;
                }

                // get cracked results
                // An element ending at a span end takes that span's end connection; inner joints are rigid.
                List<Element> elements = calcs.Select(elem => new Element(elem.Item1, elem.Item2, elem.Item4,
                    beam.Spans.FirstOrDefault(span => span.LeftSupport.X == elem.Item1.X)?.LeftEndConnectionRigidityRatio ?? 1.0,
                    beam.Spans.FirstOrDefault(span => span.RightSupport.X == elem.Item2.X)?.RightEndConnectionRigidityRatio ?? 1.0)).ToList();

                // Rebuilds the linear elastic solution with the current element stiffnesses, the
                // beam's supports and nodes, and the collected load cases and combinations.
                crackedResults = new BeamModelResults(new LinearElasticCalculation(elements), beam.Supports, loadCases, linearLoadCombs, beam.Nodes, null);

                // find new inertias
                previous_calcs = calcs;
                // New stiffness per element, taken from the moments of the model just built at the
                // same midpoint.
                calcs = calcs.Select(elem =>
                                {
                                    var (_, _, _, _, _, _, EI) = GetResults(beam,
                                            combinations,
                                            _ => 0.0, //dummy function, we do not care for the final curvature, only EI
                                            elem.Item3,
                                            crackedResults,
                                            calculateAllCracked,
                                            considerShrinkageInStressCalcs,
                                            calculateAllUncracked);
                                    return (elem.Item1, elem.Item2, elem.Item3, EI, 0.0);
                                }).ToList();

                // Mean of |new/old − 1| over all elements. Old stiffnesses have passed the
                // positivity check, so the division is defined.
                differencePrevious = calcs.Zip(previous_calcs,
                    (newSec, oldSec) => Math.Abs((newSec.Item4 / oldSec.Item4) - 1)).Average();
            }

            return crackedResults;
        }


        /// <summary>
        /// Finds the slope at the start of the first span whose left support is the first
        /// vertically supported node, falling back to the first node. That start X is returned with
        /// it. If no span matches, firstX is the beam length and the slope is 0.
        /// </summary>
        private static (double, Length) Get_thetaA(BeamModel beam, IReadOnlyCollection<XKey> xCoordinates, Dictionary<XKey, DeflectionCalculation> calculations)
        {
            var xCoordinateGroupsAtSpans = xCoordinates.GroupBy(x => beam.GetSpan(x)).ToList();

            var firstFixedSupport = beam.Nodes.Values.FirstOrDefault(IsVerticallySupported)
                        ?? beam.Nodes.Values.First();

            // Counts the spans before the matching span so they can be skipped.
            var indexOfFittingGroup = xCoordinateGroupsAtSpans.TakeWhile(
                grp => !ReferenceEquals(beam.Nodes[grp.Key.LeftSupport], firstFixedSupport)).Count();

            var xCoordinatesToCalculate = xCoordinateGroupsAtSpans
                    .Skip(indexOfFittingGroup)
                    .ToList();

            // do not look for the first x coordinate, but the first value of an group. It could be 
            // a remaining x equal to beam length
            var firstX = xCoordinatesToCalculate.FirstOrDefault()?.Key.X0 ?? beam.Length;

            var theta_A = 0.0;
            if (xCoordinatesToCalculate.Any())
            {
                var group = xCoordinatesToCalculate.First();
                var span = group.Key;
                // InterpolateSorted expects ascending x. Coordinates sharing an X on both section
                // sides are reduced to the first one.
                var xCoords = group.DistinctBy(x => x.X.Meters).ToList();

                // A start that is rotationally restrained has zero slope.
                if (beam.Nodes[span.LeftSupport].RotationalDof.IsFree is false)
                {
                    theta_A = 0.0;
                }
                // fixed end itself
                else if (beam.Nodes[span.RightSupport].RotationalDof.IsFree is false)
                {
                    // With a restrained rotation at the right end, the end slope θA − ∫κ dx must
                    // be zero, so θA is the integral of the curvature over the span.
                    var spanLength = span.Length.Meters;
                    var x0 = span.X0.Meters;
                    var xValues = xCoords.Select(x => x.X.Meters - x0).ToArray();
                    var curvatureValues = xCoords.Select(x => calculations[x].curvature).ToArray();
                    var interpolation = LinearSpline.InterpolateSorted(xValues, curvatureValues);

                    theta_A = interpolation.Integrate(0, spanLength);
                }
                else if (IsVerticallySupported(beam.Nodes[span.RightSupport]))
                {
                    // With a vertically supported right end, the end displacement θA·L − ∫κ(x)(L −
                    // x) dx must be zero. For example, uniform κ = 0.001 over L = 4 m gives
                    // 0.001·8 / 4 = 0.002 rad.
                    var spanLength = span.Length.Meters;
                    var x0 = span.X0.Meters;
                    var xValues = xCoords.Select(x => x.X.Meters - x0).ToArray();
                    var curvatureValues = xCoords.Select(x => calculations[x].curvature * (spanLength - (x.X.Meters - x0))).ToArray();
                    var interpolation = LinearSpline.InterpolateSorted(xValues, curvatureValues);

                    theta_A = interpolation.Integrate(0, spanLength) / spanLength;
                }
                else
                {
                    // Neither right-end condition holds, so θA is searched for numerically to
                    // bring the displacement at every later vertically supported support to zero.
                    theta_A = -0.0021;

                    var fixedSupports = beam.Supports.Skip(1).Where(sup => IsVerticallySupported(beam.Nodes[sup])).Select(sup => XKey.Left(sup.X)).ToList();

                    // Error is the signed support displacement with the largest magnitude, in
                    // millimetres. For example, ymax 3 mm and ymin −5 mm give −5. It is 0 when
                    // there are no such supports.
                    double GetError(DeflectionData results)
                    {
                        var maxDeflection = fixedSupports.Any() ? fixedSupports.Max(sup => results.DeflectionResults[sup].ymax.Millimeters) : 0;
                        var minDeflection = fixedSupports.Any() ? fixedSupports.Min(sup => results.DeflectionResults[sup].ymin.Millimeters) : 0;
                        return maxDeflection > -minDeflection ? maxDeflection : minDeflection;
                    }

                    var error = GetError(GetDeflections(theta_A, firstX, calculations));

                    // Tolerance of 0.001 mm on the support displacement.
                    if (error.AlmostEqual(0, 0.001) is false)
                    {
                        // Two trial slopes 0.01 rad on either side of the first guess give three
                        // error/slope pairs to interpolate.
                        var lowerTheta_A = theta_A + 0.01;
                        var upperTheta_A = theta_A - 0.01;
                        var errorForLowerTheta_A = GetError(GetDeflections(lowerTheta_A, firstX, calculations));
                        var errorForUpperTheta_A = GetError(GetDeflections(upperTheta_A, firstX, calculations));

                        var dArccX_values = new List<double>() { error, errorForLowerTheta_A, errorForUpperTheta_A };
                        var theta_A_values = new List<double>() { theta_A, lowerTheta_A, upperTheta_A };
                        var numberOfRuns = 0;
                        // Each pass fits a piecewise linear map from error to slope through every
                        // pair tried so far and reads the slope at zero error. The search stops
                        // within tolerance or after 20 passes.
                        while (!error.AlmostEqual(0, 0.001) && numberOfRuns++ < 20)
                        {
                            theta_A = LinearSpline.Interpolate(dArccX_values, theta_A_values).Interpolate(0);
                            error = GetError(GetDeflections(theta_A, firstX, calculations));

                            // If the error changed by more than 1.95 times its new magnitude, the
                            // search stops and keeps the latest slope. For example, a last error
                            // of 2 mm and a new one of −0.5 mm differ by 2.5 > 0.975.
                            if ((error - dArccX_values.Last()).Abs() > 1.95 * error.Abs())
                            {
                                break;
                            }
                            dArccX_values.Add(error);
                            theta_A_values.Add(theta_A);
                        }
                    }
                }
            }

            return (theta_A, firstX);
        }

        /// <summary>
        /// Splits the calculations at firstX. Entries from firstX onward are integrated forward,
        /// and the entries before it are integrated backward in reverse order. Both passes start
        /// from θA with zero displacement, and the sorted dictionaries reorder the output by XKey.
        /// </summary>
        private static DeflectionData GetDeflections(double theta_A, Length firstX, Dictionary<XKey, DeflectionCalculation> calculations)
        {
            var loadedCalcs = calculations.SkipWhile(x => x.Key < firstX).Select(x => x.Value).ToList();
            var loadFreeCalcs = calculations.Values.Take(calculations.Count - loadedCalcs.Count).Reverse().ToList();

            var calcUpperEdge = new SortedDictionary<XKey, LongReinfCalc>();
            var calcLowerEdge = new SortedDictionary<XKey, LongReinfCalc>();
            var results = new SortedDictionary<XKey, DeflectionResult>();

            IntegrateCurvature(theta_A, loadedCalcs, calcUpperEdge, calcLowerEdge, results);
            IntegrateCurvature(theta_A, loadFreeCalcs, calcUpperEdge, calcLowerEdge, results);

            return new DeflectionData(calcUpperEdge, calcLowerEdge, results);
        }

        /// <summary>
        /// Trapezoidal double integration. The slope drops by the mean curvature times dx, and the
        /// displacement grows by the mean slope times dx. The first entry has dx 0, so it gets θA
        /// and zero displacement. For example, θ 0.002 and κ 0.001 at both ends with dx 0.5 m give
        /// θ 0.0015 and y 0.000875 m. Negative dx handles the backward pass.
        /// </summary>
        private static void IntegrateCurvature(
            double theta_A,
            List<DeflectionCalculation> calculations,
            SortedDictionary<XKey, LongReinfCalc> calcUpperEdge,
            SortedDictionary<XKey, LongReinfCalc> calcLowerEdge,
            SortedDictionary<XKey, DeflectionResult> results
        )
        {
            if (calculations.Any())
            {
                var theta = theta_A;
                var dy = 0.0;

                var previousX = calculations[0].x;
                var previousK = calculations[0].curvature;

                foreach (var (x, upperCalc, lowerCalc, curvature, M_max, M_min, EI) in calculations)
                {
                    var dx = (x.X - previousX.X).Meters;
                    var theta_new = theta - (0.5 * (curvature + previousK) * dx);
                    var dy_new = dy + (0.5 * (theta_new + theta) * dx);
                    // A single curvature line gives one slope and one displacement, so the maximum
                    // and minimum fields hold the same value, in milliradians and metres.
                    var result = new DeflectionResult(
                        M_max,
                        M_min,
                        thetamax: theta_new.Radians().ToUnit(AngleUnit.Milliradian),
                        thetamin: theta_new.Radians().ToUnit(AngleUnit.Milliradian),
                        ymax: dy_new.Meters().ToUnit(LengthUnit.Meter),
                        ymin: dy_new.Meters().ToUnit(LengthUnit.Meter));
                    // Add throws on a repeated key, so the forward and backward lists must not
                    // share a coordinate.
                    calcUpperEdge.Add(x, upperCalc);
                    calcLowerEdge.Add(x, lowerCalc);
                    results.Add(x, result);

                    previousX = x;
                    previousK = curvature;
                    theta = theta_new;
                    dy = dy_new;
                }
            }
        }

        /// <summary>
        /// Invalid when IsNumeric rejects the value or when it is zero or negative.
        /// </summary>
        internal static bool EI_Invalid(double EI)
        {
            return EI.IsNumeric() is false || EI <= 0;
        }

        internal static bool IsVerticallySupported(Node node)
        {
            // A node counts as vertically supported if its vertical degree of freedom is
            // restrained or its spring stiffness is nonzero.
            return node.VerticalDof.IsFree is false || node.VerticalDof.SpringStiffness.Value.AlmostEqual(0) is false;
        }

        /// <summary>
        /// Per-coordinate result of GetResults. The curvature is positive when the lower edge
        /// governs, and EI holds Ecm·I/(1+creep).
        /// </summary>
        private record struct DeflectionCalculation(
            XKey x,
            LongReinfCalc upperCalc,
            LongReinfCalc lowerCalc,
            double curvature,
            Torque M_max,
            Torque M_min,
            double EI
        );
    }
}
