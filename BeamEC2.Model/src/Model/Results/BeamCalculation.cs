/*
 * Runs a linear elastic analysis of a continuous beam and turns it into per-section design data.
 * One set of stiffness elements feeds up to three result sets: unredistributed results, ULS
 * results with support moment factors when redistribution applies, and results with point loads
 * near supports scaled down when the 6226 setting is on. Each span is then split into shear
 * reinforcement zones, which drive the result coordinates and the shear envelope splines. Moment
 * envelope splines are built next, shifted when bars are shortened, and all of these must exist
 * before GetDesignSection runs, so DesignSections is built last. A singular stiffness matrix or an
 * invalid element yields error results with empty lists.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Result;
using BeamEC2.Model.CodeCheck;
using BeamEC2.StructuralAnalysis;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using UnitsNet;

namespace BeamEC2.Model.Model.Results;

public class BeamCalculation
{
   /// <summary>
   /// Builds an instance that holds only the validation message as error results and has empty
   /// coordinate, section and zone lists; no analysis is run.
   /// </summary>
   public static BeamCalculation Error(ValidationResult validation)
   {
      return new BeamCalculation(validation);
   }

   public BeamCalculation(BeamModel beam)
   {
      _beam = beam;

      try
      {
         var elements = beam.Spans.Select(span =>
            new Element(
                  beam.Nodes[span.LeftSupport],
                  beam.Nodes[span.RightSupport],
                  beam.ConcreteMaterial.ConcreteQuality.Ecm.NewtonsPerSquareMeter * beam.GetSectionForSpan(span).SecondMomentOfArea.MetersToTheFourth,
                  span.LeftEndConnectionRigidityRatio,
                  span.RightEndConnectionRigidityRatio)
         ).ToList();

         // The null support moment factors make this the unredistributed result set, which is used
         // for SLS crack width results and for combinations that are neither ULS nor accidental.
         ModelResults = new BeamModelResults(
            new LinearElasticCalculation(elements),
            beam.Supports,
            beam.LoadCases,
            beam.LoadCombinations,
            beam.Nodes,
            null);

         // ULS model results — with moment redistribution if 9.2.3 applies.
         var spans = beam.Spans.ToList();
         // When redistribution does not apply, UltimateModelResults reuses the ModelResults
         // instance; IsMomentRedistributed compares these two objects, so sharing it is what makes
         // that property false.
         var redistributionFactors = SupportMomentRedistribution.IsRedistributed(spans)
            ? SupportMomentRedistribution.EffectiveFactors(spans)
            : null;

         UltimateModelResults = redistributionFactors is null
            ? ModelResults
            : new BeamModelResults(
               new LinearElasticCalculation(elements),
               beam.Supports,
               beam.LoadCases,
               beam.LoadCombinations,
               beam.Nodes,
               supportMomentFactors: redistributionFactors);

         // 6226
         if (!beam.CalculationSettings.IsShearReduction6226Enabled)
         {
            // Without the 6226 reduction, shear results come straight from the ULS result set.
            _modelResultsWithReducedPointLoads = UltimateModelResults;
         }
         else
         {
            // A separate analysis in which each point load is scaled by its reduction factor and
            // every other load is kept, using the same redistribution factors as the ULS set.
            _modelResultsWithReducedPointLoads = new BeamModelResults(
               new LinearElasticCalculation(elements),
               beam.Supports,
               beam.LoadCases.Select(lc =>
               {
                  var reducedPointLoads = lc.Loads.Select(load =>
                  {
                     if (load is not PointLoad pointLoad)
                        return load;

                     var reductionFactor = getPointLoadReductionFactor(pointLoad);

                     return pointLoad.UpdateWith(amplitude: reductionFactor * pointLoad.Amplitude);
                  }).ToList();

                  return lc.UpdateWith(loads: reducedPointLoads);
               }).ToList(),
               beam.LoadCombinations,
               beam.Nodes,
               supportMomentFactors: redistributionFactors);
         }

         // Zones are ordered by start so the shear envelope dictionaries and the zone lookups in
         // GetDesignSection see them from left to right.
         ShearReinforcementZones = GetZones(beam).OrderBy(x => x.X0).ToList();

         var results = new ResultCoordinates(beam, ShearReinforcementZones);

         // With shortened bars the moment envelopes are shifted, and the shifted points are added
         // as extra coordinates; ShiftMomentsWithRespectToShearForce also sets both moment
         // splines.
         if (_beam.HasShortenedBars)
         {
            var allCoordinates = results.AllCoordinates;
            var momentCoordinates = ShiftMomentsWithRespectToShearForce(allCoordinates,
               (_beam.ShearReinforcementOption?.ReinforcementGroups.Any() ?? false));
            ResultCoordinates = results.AddExtraCoordinates(momentCoordinates);
         }
         else
         {
            // Appending SectionalResult.Empty keeps Max defined when there are no ULS
            // combinations.
            // The Left and Right keys at a support share one x; the spline takes one of them, as a
            // zero-length segment would interpolate to NaN there.
            var maxMults = results.DesignSectionCoordinates.DistinctBy(x => x.X_Rounded).ToDictionary(
               x => x,
               x => beam.UlsCombinations
                  .Select(uls => UltimateModelResults.GetSectionalResult(x, uls))
                  .Append(SectionalResult.Empty)
                  .Max(res => res.Mmax)
            );

            // Mmin is negated before taking the maximum, so this keeps the most negative Mmin as a
            // positive value; it is negated back when the spline is built. Example: Mmin of -40
            // and -25 kNm gives 40, stored in the spline as -40.
            var minMults = results.DesignSectionCoordinates.DistinctBy(x => x.X_Rounded).ToDictionary(
               x => x, 
               x => beam.UlsCombinations
                  .Select(uls => UltimateModelResults.GetSectionalResult(x, uls))
                  .Append(SectionalResult.Empty)
                  .Max(res => -res.Mmin)
               );

            ResultCoordinates = results;

            // InterpolateSorted expects ascending x, so the keys are passed in the order of
            // DesignSectionCoordinates.
            _MmaxInterpolation = LinearSpline.InterpolateSorted(
               maxMults.Keys.Select(x => x.X_Rounded.Meters).ToArray(),
               maxMults.Values.Select(x => x.KilonewtonMeters).ToArray());
            _MminInterpolation = LinearSpline.InterpolateSorted(
               minMults.Keys.Select(x => x.X_Rounded.Meters).ToArray(),
               minMults.Values.Select(x => -x.KilonewtonMeters).ToArray());
         }

         // calculate Vmax envelope:
         (_VmaxInterpolationULS, _VminInterpolationULS) = GetVmaxInterpolation(_beam.UlsCombinations);
         (_VmaxInterpolationACC, _VminInterpolationACC) = GetVmaxInterpolation(_beam.AccCombinations);

         // Redistribution ratios are computed only when the ULS set differs from the
         // unredistributed one; otherwise the empty default dictionary stays in place.
         if (IsMomentRedistributed)
         {
            _momentRedistributionRatios = MomentRedistributionRatios.AtReducedSections(_beam, ResultCoordinates.DesignSectionCoordinates, ModelResults, UltimateModelResults);
         }

         // This runs last because GetDesignSection reads the zones, the moment and shear splines
         // and the redistribution ratios set above.
         DesignSections = ResultCoordinates.DesignSectionCoordinates
            .Select(GetDesignSection)
            .ToList();
      }
      catch (Exception e) when (e is SingularStiffnessMatrixException or InvalidElementException)
      {
         // Only these two exception types are caught; any other exception leaves the constructor.
         // The spline fields stay unset here.
         ModelResults = BeamModelResults.Error(e.Message);
         UltimateModelResults = ModelResults;
         ResultCoordinates = BeamEC2.Model.ResultCoordinates.Empty;
         DesignSections = new List<ConcreteDesignSection>();
         _modelResultsWithReducedPointLoads = ModelResults;
         ShearReinforcementZones = new List<ShearReinforcementZone>();
      }

      // Starts at 1 and keeps the smallest reduction found over all support faces, so the support
      // face nearest the load decides.
      double getPointLoadReductionFactor(PointLoad pointLoad)
      {
         var factor = 1d;
         foreach (var support in beam.Supports)
         {
            // Left faces are used only if they lie at or after the start of the beam, and right
            // faces only if they lie at or before its end.
            var left = XKey.Left(support.X0);
            if (left >= new XKey(Length.Zero, SectionSide.Right))
               factor = Math.Min(factor, reductionAt(left));

            var right = XKey.Right(support.X1);
            if (right <= new XKey(beam.Length, SectionSide.Right))
               factor = Math.Min(factor, reductionAt(right));
         }

         return factor;

         double reductionAt(XKey x)
         {
            var dmin = _beam.dmin(x);
            var distance = MathHelper.Abs(pointLoad.X_Global - x.X);
            // The factor is half the distance to the face divided by dmin, kept between 0.25 and
            // 1. Example: dmin 0.4 m, load 0.2 m from the face gives 0.25; at 0.6 m it gives 0.75;
            // from 0.8 m on it gives 1.
            return Math.Clamp(0.5 * distance / dmin, 0.25, 1d);
         }
      }
   }

   /// <summary>
   /// Leaves _beam and the reduced point load results unset.
   /// </summary>
   private BeamCalculation(ValidationResult validation)
   {
      ModelResults = BeamModelResults.Error(validation.ValidationMessage);
      UltimateModelResults = ModelResults;
      ResultCoordinates = BeamEC2.Model.ResultCoordinates.Empty;
      DesignSections = new List<ConcreteDesignSection>();
      ShearReinforcementZones = new List<ShearReinforcementZone>();
   }

   public BeamModelResults ModelResults { get; }
   public BeamModelResults UltimateModelResults { get; }
   /// <summary>
   /// A combination that matches a ULS or accidental combination by Id gets the ULS result set; any
   /// other, a null combination, or an error instance without a beam gets ModelResults.
   /// </summary>
   public BeamModelResults GetModelResults(ILoadCaseCombination loadCaseCombination) =>
      (_beam?.UlsCombinations.Any(x => x.Id == loadCaseCombination?.Id) ?? false) ||
      (_beam?.AccCombinations.Any(x => x.Id == loadCaseCombination?.Id) ?? false)
         ? UltimateModelResults : ModelResults;

   /// <summary>True if any support moment was redistributed for at least one span.</summary>
   public bool IsMomentRedistributed => UltimateModelResults != ModelResults;

   public bool IsRedistributed(ILoadCaseCombination loadCaseCombination) =>
      GetModelResults(loadCaseCombination) != ModelResults;

   private readonly BeamModel _beam;
   private readonly BeamModelResults _modelResultsWithReducedPointLoads;
   /// <summary>
   /// Starts empty so GetValueOrDefault returns a default ratio for every section when no
   /// redistribution is computed.
   /// </summary>
   private readonly IReadOnlyDictionary<XKey, MomentRedistributionRatio> _momentRedistributionRatios = new Dictionary<XKey, MomentRedistributionRatio>();

   /// <summary>
   /// Two repositories, one for ULS and accidental results and one for SLS results, since each is
   /// queried with a different result set.
   /// </summary>
   private readonly ResultsRepository _results = new();
   private readonly ResultsRepository _ultimateResults = new();

   public readonly LinearSpline _VmaxInterpolationULS;
   public readonly LinearSpline _VminInterpolationULS;
   public readonly LinearSpline _VmaxInterpolationACC;
   public readonly LinearSpline _VminInterpolationACC;
   /// <summary>
   /// Nullable because these are set either in the constructor's unshifted branch or in
   /// ShiftMomentsWithRespectToShearForce.
   /// </summary>
   private LinearSpline? _MmaxInterpolation;
   private LinearSpline? _MminInterpolation;

   public List<ShearReinforcementZone> ShearReinforcementZones { get; }

   /// <summary>
   /// Result coordinates used for calculating resulting moments and shear forces. 
   /// </summary>
   public ResultCoordinates ResultCoordinates { get; }
   public List<ConcreteDesignSection> DesignSections { get; }

   /// <summary>
   /// Each support's reaction comes from the result set that GetModelResults picks for the
   /// combination.
   /// </summary>
   public IReadOnlyList<ReactionResult> GetReactionResults(ILoadCaseCombination selectedResult)
   {
      return _beam.Supports
         .Select(sup => GetModelResults(selectedResult).GetReactionResult(sup, selectedResult))
         .ToList();
   }

   /// <summary>
   /// Each span is cut at point loads lying strictly inside it and at the left face of its right
   /// support. Each piece, starting at the right face of the left support or at the previous point
   /// load, is filled with zones of one strut projection, working inward from both ends until the
   /// two fronts meet. The rest in the middle becomes one or two zones.
   /// </summary>
   private IEnumerable<ShearReinforcementZone> GetZones(BeamModel beam)
   {
      foreach (var span in beam.Spans)
      {
         var xKeys = beam.PointLoads
            .Select(x => x.X_Global)
            .Where(x => x.IsWithinExclusive(span.X0, span.X1))
            .Distinct()
            .Append(span.RightSupport.X0)
            .OrderBy(x => x)
            .ToList();

         var x0 = span.LeftSupport.X1;
         for (var i = 0; i < xKeys.Count; i++)
         {
            var x = xKeys[i];
            var start = x0;
            var end = x;

            // Example with a constant projection of 1.125 m on a 0 to 4 m piece: xa1 = min(2,
            // 1.125) and xa2 = max(2, 2.875), giving zones 0 to 1.125 and 2.875 to 4. The next
            // fronts are 2.25 and 1.75, which overlap, so the loop stops and the 1.125 to 2.875
            // rest is split at 2.0.
            var xa1 = MathHelper.Min((x + x0) / 2, Precision.Round((start + strutProjection(start)).Millimeters, 0).Millimeters());
            var xa2 = MathHelper.Max((x + x0) / 2, end - Precision.Round(strutProjection(end).Millimeters, 0).Millimeters());

            var xa = xa2 - xa1;

            // Adds one zone at each end, then moves each front inward by one more projection,
            // rounded to whole millimetres.
            while (xa > Length.Zero)
            {
               yield return new ShearReinforcementZone(start, xa1);
               yield return new ShearReinforcementZone(xa2, end);

               start = xa1;
               xa1 = Precision.Round((start + strutProjection(start)).Millimeters, 0).Millimeters();
               end = xa2;
               xa2 = Precision.Round((end - strutProjection(end)).Millimeters, 0).Millimeters();
               xa = xa2 - xa1;
            }

            var s = end - start;
            // The rest is kept as one zone only if both fronts overshoot it by more than its own
            // length; otherwise it is split in half.
            if (xa1 - start > s && end - xa2 > s)
            {
               yield return new ShearReinforcementZone(start, end);
            }
            else
            {
               var xMid = (start + end) / 2;
               yield return new ShearReinforcementZone(start, xMid);
               yield return new ShearReinforcementZone(xMid, end);
            }

            // The next piece starts at this point load.
            x0 = x;
         }
      }

      // Strut projection is 0.9 · dmin · cotθ, with dmin taken at the middle of the section at x.
      Length strutProjection(Length x) =>
         0.9 * _beam.dmin(new XKey(x, SectionSide.Middle)) * beam.ConcreteMaterial.CotTheta;
   }

   #region static moment adjustment

   /// <summary>
   /// Shifts the ULS Mmax and Mmin curves along the beam, builds both moment splines from the
   /// shifted points and returns their x keys. The shift is the effective height of the tension
   /// edge reinforcement. With shear reinforcement groups it is 0.9 · d · (cotθ − 1) / 2 instead.
   /// Example: d = 0.5 m and cotθ = 2.5 give 0.3375 m.
   /// </summary>
   private List<XKey> ShiftMomentsWithRespectToShearForce(
      IReadOnlyList<XKey> allCoordinates,
      bool requiresShearReinf)
   {
      // Mmax∕Mlower
      var MmaxCoords = MomentCurveShifter.ShiftMomentCurve(
         allCoordinates, _beam.UlsCombinations, UltimateModelResults,
         x => x.Mmax,
         xKey =>
         {
            var h = _beam.GetLowerEdgeReinforcement(xKey).EffectiveHeight.Result;

            if (!requiresShearReinf) return h;

            return 0.9 * h * (_beam.ConcreteMaterial.CotTheta - 1) / 2.0;
         });

      // Mmin∕Mupper
      var MminCoords = MomentCurveShifter.ShiftMomentCurve(
         allCoordinates, _beam.UlsCombinations, UltimateModelResults,
         x => -x.Mmin,
         xKey =>
         {
            var h = _beam.GetUpperEdgeReinforcement(xKey).EffectiveHeight.Result;

            if (!requiresShearReinf) return h;

            return 0.9 * h * (_beam.ConcreteMaterial.CotTheta - 1) / 2.0;
         });

      // One point per x, as for the unshifted curves: a zero-length segment would interpolate to
      // NaN.
      var MmaxPoints = MmaxCoords.DistinctBy(x => x.Key.X_Rounded).ToList();
      // The values are the negated Mmin used for shifting, so they are negated back when the
      // spline is built.
      var MminPoints = MminCoords.DistinctBy(x => x.Key.X_Rounded).ToList();
      _MmaxInterpolation = LinearSpline.InterpolateSorted(
         MmaxPoints.Select(x => x.Key.X_Rounded.Meters).ToArray(),
         MmaxPoints.Select(x => x.Value.KilonewtonMeters).ToArray());
      _MminInterpolation = LinearSpline.InterpolateSorted(
         MminPoints.Select(x => x.Key.X_Rounded.Meters).ToArray(),
         MminPoints.Select(x => -x.Value.KilonewtonMeters).ToArray());

      // The union of both shifted key sets becomes extra result coordinates, so design sections
      // also exist at the shifted points.
      return MmaxCoords.Keys.Concat(MminCoords.Keys).Distinct().ToList();
   }

   #endregion


   /// <summary>
   /// Collects for one section the shear envelope over ULS and accidental combinations, the
   /// reinforcement at both edges, the stored results per combination group, the interpolated
   /// moment envelopes and the redistribution ratios.
   /// </summary>
   public ConcreteDesignSection GetDesignSection(XKey xKey)
   {
      var shearResultsULS = _beam.UlsCombinations
         .Select(uls => GetSectionalResultsWithReducedShearForce(xKey, uls))
         .ToList();

      // Across all ULS combinations, the largest Vmax and the smallest Vmin.
      var ulsMax_Vmax = shearResultsULS.DefaultIfEmpty().Max(x => x.Vmax);
      var ulsMin_Vmax = shearResultsULS.DefaultIfEmpty().Min(x => x.Vmin);

      var shearResultsACC = _beam.AccCombinations
         .Select(acc => GetSectionalResultsWithReducedShearForce(xKey, acc))
         .ToList();

      var accMax_Vmax = shearResultsACC.DefaultIfEmpty().Max(x => x.Vmax);
      var accMin_Vmax = shearResultsACC.DefaultIfEmpty().Min(x => x.Vmin);

      var rebarTop = _beam.GetUpperEdgeReinforcement(xKey);
      var rebarBottom = _beam.GetLowerEdgeReinforcement(xKey);

      // Shear envelope values from the zones are passed only for sections inside a zone; other
      // sections get zero for these four arguments.
      bool isSupportSection = ShearReinforcementZones.Any(zone => xKey.IsWithin(zone.X0, zone.X1));

      // Sections without a computed ratio get the default MomentRedistributionRatio.
      var redistRatio = _momentRedistributionRatios.GetValueOrDefault(xKey);

      return new ConcreteDesignSection(xKey, 
         _beam.GetSectionAtX(xKey),
         _beam.ConcreteMaterial,
         // reinforcement:
         rebarTop,
         rebarBottom,
         _beam.ShearReinforcementOption?.GetReinforcementGroup(xKey),
         // results:
         _ultimateResults.GetResults(UltimateModelResults, xKey, _beam.UlsCombinations),
         _ultimateResults.GetResults(UltimateModelResults, xKey, _beam.AccCombinations),
         _results.GetResults(ModelResults, xKey, _beam.SlsCombinationsCrackWidth),
         _MmaxInterpolation.Interpolate(xKey.X_Rounded.Meters).KilonewtonMeters(),
         _MminInterpolation.Interpolate(xKey.X_Rounded.Meters).KilonewtonMeters(),
         // Results for shear: only minimum/maximum ones are used
         ulsMax_Vmax,
         ulsMin_Vmax,
         // Shear envelope per settings and section position:
         isSupportSection
            ? _beam.CalculationSettings.IsShearReduction6235Enabled ? _VmaxInterpolationULS.Interpolate(xKey.X_Rounded.Meters).Newtons() : ulsMax_Vmax
            : Force.Zero,
         isSupportSection
            ? _beam.CalculationSettings.IsShearReduction6235Enabled ? _VminInterpolationULS.Interpolate(xKey.X_Rounded.Meters).Newtons() : ulsMin_Vmax
            : Force.Zero,
         isSupportSection
            ? _beam.CalculationSettings.IsShearReduction6235Enabled ? _VmaxInterpolationACC.Interpolate(xKey.X_Rounded.Meters).Newtons() : accMax_Vmax
            : Force.Zero,
         isSupportSection
            ? _beam.CalculationSettings.IsShearReduction6235Enabled ? _VminInterpolationACC.Interpolate(xKey.X_Rounded.Meters).Newtons() : accMin_Vmax
            : Force.Zero,
         _beam.Creep,
         _beam.Shrinkage,
         _beam.CalculationSettings,
         _beam.ConcreteMaterial.NationalAnnex)
      {
         MomentRedistributionRatio_UpperEdge = redistRatio.UpperEdge,
         MomentRedistributionRatio_LowerEdge = redistRatio.LowerEdge,
      };
   }

   /// <summary>Gets ULS internal forces and moments at external side-face and/or maximum design shear force</summary>
   public SectionalResult GetSectionalResultsWithReducedShearForce(XKey x, ILoadCaseCombination uls)
   {
      // Shear comes from the results with reduced point loads. Within dmin of a support face, and
      // only when the beam has no point loads and 6218 is requested, Vmax and Vmin are capped by
      // their values at the section dmin from that face. The moments, rotations and deflections
      // are kept as they are.
      var dmin = _beam.dmin(x);

      var section = _modelResultsWithReducedPointLoads.GetSectionalResult(x, uls);

      // Only apply VEd reduction if there are no point loads
      if (_beam.PointLoads.Any() || !_beam.CalculationSettings.IsShearReduction6218Requested)
         return section;

      foreach (var support in _beam.Supports)
      {
         // The first support whose left face zone or right face zone contains x decides the
         // result.
         if (x.IsWithin(support.X0 - dmin, support.X))
         {
            var sectionAtSide =
               _modelResultsWithReducedPointLoads.GetSectionalResult(new XKey(support.X0 - dmin, SectionSide.Right),
                  uls);
            return new SectionalResult(
               MathHelper.Min(section.Vmax, sectionAtSide.Vmax),
               MathHelper.Max(section.Vmin, sectionAtSide.Vmin),
               section.MmaxPermanent, section.MminPermanent,
               section.MmaxVariable, section.MminVariable,
               section.Theta_max, section.Theta_min,
               section.ymax, section.ymin);
         }

         if (x.IsWithin(support.X, support.X1 + dmin))
         {
            var sectionAtSide =
               _modelResultsWithReducedPointLoads.GetSectionalResult(new XKey(support.X1 + dmin, SectionSide.Right), uls);
            return new SectionalResult(
               MathHelper.Min(section.Vmax, sectionAtSide.Vmax),
               MathHelper.Max(section.Vmin, sectionAtSide.Vmin),
               section.MmaxPermanent, section.MminPermanent,
               section.MmaxVariable, section.MminVariable,
               section.Theta_max, section.Theta_min,
               section.ymax, section.ymin);
         }
      }

      return section;
   }

   /// <summary>
   /// Determines interpolation splines giving the envelope of the maximum/minimum shear force over the shear reinforcement zones.  
   /// </summary>
   private (LinearSpline Vmax, LinearSpline Vmin) GetVmaxInterpolation(IReadOnlyCollection<ILoadCaseCombination> combinations)
   {
      // For each zone, shear is enveloped over all combinations at its start, right side, and its
      // end, left side. The smaller Vmax and the larger Vmin of the two ends are assigned to both
      // ends, so the spline is constant within each zone.
      var Vmax = new SortedDictionary<XKey, Force>();
      var Vmin = new SortedDictionary<XKey, Force>();

      foreach (var zone in ShearReinforcementZones)
      {
         var x0 = XKey.Right(zone.X0);
         var x1 = XKey.Left(zone.X1);

         var resultsAtSupport0 = combinations.Select(uls => GetSectionalResultsWithReducedShearForce(x0, uls)).ToList();
         var resultsAtSupport1 = combinations.Select(uls => GetSectionalResultsWithReducedShearForce(x1, uls)).ToList();
         var maxV_x0 = resultsAtSupport0.DefaultIfEmpty().Max(x => x.Vmax);
         var maxV_x0_2 = resultsAtSupport1.DefaultIfEmpty().Max(x => x.Vmax);
         var minV_x0 = resultsAtSupport0.DefaultIfEmpty().Min(x => x.Vmin);
         var minV_x0_2 = resultsAtSupport1.DefaultIfEmpty().Min(x => x.Vmin);

         Force VmaxAtZone = MathHelper.Min(maxV_x0, maxV_x0_2);
         Force VminAtZone = MathHelper.Max(minV_x0, minV_x0_2);

         Vmax[x0] = VmaxAtZone;
         Vmax[x1] = VmaxAtZone;

         Vmin[x0] = VminAtZone;
         Vmin[x1] = VminAtZone;
      }

      // SortedDictionary orders the keys by XKey, giving InterpolateSorted its ascending x values.
      var VmaxLinspline = LinearSpline.InterpolateSorted(
         Vmax.Keys.Select(x => x.X_Rounded.Meters).ToArray(),
         Vmax.Values.Select(x => x.Newtons).ToArray());
      var VminLinspline = LinearSpline.InterpolateSorted(
         Vmin.Keys.Select(x => x.X_Rounded.Meters).ToArray(),
         Vmin.Values.Select(x => x.Newtons).ToArray());

      return (VmaxLinspline, VminLinspline);
   }
}
