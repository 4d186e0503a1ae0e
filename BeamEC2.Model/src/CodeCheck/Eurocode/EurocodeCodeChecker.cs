/*
 * Builds the Eurocode design checks for a beam and publishes summary utilizations and warning
 * texts as reactive properties. Two streams write into one cache keyed by paragraph. Changes to
 * the model's design sections feed GenerateDesignChecks (ULS, SLS, detailing and support checks),
 * and deflection results feed the 7.4.1 deflection checks. Both streams go through
 * UpdateDesignChecks, which merges each new check with the stored one and keeps the user's
 * activation. The highest, average, ULS and SLS figures are derived from the activated checks in
 * the cache. Two warning strings are derived from the latest calculation, and toggling activation
 * of paragraph 7.3 requests revalidation.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators.SLS;
using BeamEC2.Model.Model.Results;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using MoreLinq;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using UnitsNet;
using UnitsNet.Units;
using System.Collections.Concurrent;

namespace BeamEC2.Model.CodeCheck.Eurocode;

public class EurocodeCodeChecker : ReactiveObject
{
    /// <summary>
    /// Keyed by Paragraph, so the cache holds at most one check per paragraph. A recomputed check
    /// for the same paragraph replaces the stored one instead of being added beside it.
    /// </summary>
    public SourceCache<DesignCheck, string> DesignChecks { get; } = new SourceCache<DesignCheck, string>(x => x.Paragraph);

    private readonly ModelService _modelService;
    private readonly DeflectionService _deflectionService;
    private readonly ValidationTriggerService _validationTriggerService;
    /// <summary>
    /// The two deflection checks, 7.4.1(4) and 7.4.1(5), share this prefix. UpdateDesignChecks uses
    /// it to keep deflection checks, which arrive on their own stream, apart from all other checks.
    /// </summary>
    private const string DeflectionParagraphPrefix = "7.4.1";


    /// <summary>
    /// The activated check with the largest result. With no activated checks, DefaultIfEmpty
    /// supplies a single null element, so this property becomes null.
    /// </summary>
    [ObservableAsProperty] public DesignCheck HighestUtilizationRatio => field;
    /// <summary>
    /// Averages the results of the activated checks. An empty set averages the single default to 0,
    /// and the value stays NaN until the cache first emits.
    /// </summary>
    [ObservableAsProperty] public double AverageUtilizationRatio => field;
    /// <summary>
    /// Largest result among activated ULS checks. It is 0 when there are none, because the null
    /// default falls through both null-coalescing steps.
    /// </summary>
    [ObservableAsProperty] public double UlsUtilization => field;
    [ObservableAsProperty] public double SlsUtilization => field;
    
    /// <summary>
    /// Rebuilt whenever the model's design sections change. It becomes empty if building the
    /// sections or their checks throws.
    /// </summary>
    [ObservableAsProperty] public IReadOnlyCollection<EurocodeDesignSection> EurocodeDesignSections => field;
    /// <summary>
    /// Empty string when no section lacks anchored reinforcement that an active
    /// minimum-reinforcement check requires.
    /// </summary>
    [ObservableAsProperty] public string AnchoredReinforcementWarning => field;
    [ObservableAsProperty] public string CrackedUnreinforcedWarning => field;

    /// <summary>
    /// Each service argument is optional. A missing one is taken from the Splat locator, and the
    /// null-forgiving operator assumes the locator has it registered.
    /// </summary>
    public EurocodeCodeChecker(ModelService? modelService = null,
        DeflectionService? deflectionService = null,
        ValidationTriggerService? validationTriggerService = null)
    {
        _modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        _deflectionService = deflectionService ?? Locator.Current.GetService<DeflectionService>()!;
        _validationTriggerService = validationTriggerService ?? Locator.Current.GetService<ValidationTriggerService>()!;

        // The tuple is used as follows. Item1 is the calculation result, Item2 and Item3 are the
        // deflection sets with and without tension stiffening, Item4 holds the per-section edge
        // calculations, and Item5 holds the instant deflections used for 7.4.1(5).
        _deflectionService.DeflectionsObservable
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Subscribe(
                deflectionData =>
                {
                    // The catch logs the failure and leaves the cache unchanged. The exception
                    // never reaches the subscription, so later deflection results are still
                    // processed.
                    try
                    {
                        BeamCalculationResult model = deflectionData.Item1;
                        BeamModel beam = model.Beam;

                        // Check for cracked sections without reinforcement
                        bool hasUnreinforcedCrackedSections = false;
                        // The cracked-section scan runs only when deflection combinations exist
                        // and the upper-edge map is not empty. A section counts when its edge has
                        // no reinforcement at that key and its IsCracked value is greater than 1.
                        if (beam.SlsCombinationsDeflection.Count > 0 && deflectionData.Item4.CalcUpperEdge.Any())
                        {
                            hasUnreinforcedCrackedSections =
                                deflectionData.Item4.CalcUpperEdge.Any(
                                    kvp => !beam.GetUpperEdgeReinforcement(kvp.Key).Any() && kvp.Value.SLSCalculations.IsCracked > 1
                                            ) ||
                                deflectionData.Item4.CalcLowerEdge.Any(
                                    kvp => !beam.GetLowerEdgeReinforcement(kvp.Key).Any() && kvp.Value.SLSCalculations.IsCracked > 1
                                        );
                        }

                        if (hasUnreinforcedCrackedSections)
                        {
                            // Generate error deflection checks
                            const string errorMessage = "Beam has cracked sections without reinforcement.";
                            // Only 7.4.1 paragraphs are passed here, so UpdateDesignChecks removes
                            // nothing else and simply replaces both deflection checks with
                            // infinite-utilization errors. The return skips the normal deflection
                            // evaluation.
                            UpdateDesignChecks(
                            [
                                DesignCheck.Create("7.4.1(4)", Calculation<double>.Error(double.PositiveInfinity, errorMessage), "Deflection, Total load",
                                    DesignCheckType.SLS, IsApplicable: beam.SlsCombinationsDeflection.Count != 0),
                                DesignCheck.Create("7.4.1(5)", Calculation<double>.Error(double.PositiveInfinity, errorMessage), "Deflection, After construction",
                                    DesignCheckType.SLS, IsApplicable: beam.SlsCombinationsDeflection.Count != 0),
                            ]);
                            return;
                        }

                        // Both checks use the deflection set chosen by the tension-stiffening
                        // setting. The instant set (Item5) is used unchanged either way.
                        var deflections = beam.CalculationSettings.IsTensionStiffeningEnabled 
                            ? deflectionData.Item2 
                            : deflectionData.Item3;

                        // ToList materialises the lazy iterator so error checks can be appended to
                        // the same list.
                        var designChecks = GenerateDeflectionDesignChecks(model, deflections.DeflectionResults, deflectionData.Item5.DeflectionResults).ToList();
                        // GenerateDeflectionDesignChecks yields nothing when the deflection map or
                        // the design section coordinates are empty. The two error checks then
                        // stand in. Any single 7.4.1 check present suppresses both errors.
                        if (beam.SlsCombinationsDeflection.Count > 0)
                        {
                            // Check if deflection design checks are missing (indicates deflection calculation failed)
                            var hasDeflectionChecks = designChecks.Any(x => x.Paragraph.StartsWith(DeflectionParagraphPrefix));
                            if (!hasDeflectionChecks)
                            {
                                // Generate error deflection checks
                                var errorMessage = string.IsNullOrEmpty(deflections.FailureReason) == false 
                                    ? $"Deflection could not be calculated. {deflections.FailureReason}"
                                    : "Deflection could not be calculated.";
                                designChecks.Add(DesignCheck.Create("7.4.1(4)", Calculation<double>.Error(double.PositiveInfinity, errorMessage), "Deflection, Total load",
                                    DesignCheckType.SLS, IsApplicable: beam.SlsCombinationsDeflection.Count != 0));
                                designChecks.Add(DesignCheck.Create("7.4.1(5)", Calculation<double>.Error(double.PositiveInfinity, errorMessage), "Deflection, After construction",
                                    DesignCheckType.SLS, IsApplicable: beam.SlsCombinationsDeflection.Count != 0));
                            }
                        }

                        UpdateDesignChecks(designChecks.ToArray());
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Deflection design checks failed: {Message}", ex.Message);
                    }
                }, 
                ex => Log.Error(ex, ex.Message));

        // The section checks are recomputed only when DesignSections emits. WithLatestFrom pairs
        // each emission with the current BeamModel, so a beam change alone does not rerun them.
        _modelService.WhenAnyValue(x => x.DesignSections)
            .WithLatestFrom(_modelService.WhenAnyValue(x => x.BeamModel))
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Select(x =>
            {
                var (sections, beam) = x;
                try
                {
                    // Each wrapper pairs a design section with the beam. The wrappers supply the
                    // per-section ULS, SLS and detailing checks that GenerateDesignChecks reduces
                    // to one check per paragraph.
                    var eurocodeDesignSections = sections.Select(ds => new EurocodeDesignSection(ds, beam)).ToList();
                    var designChecks = GenerateDesignChecks(eurocodeDesignSections, beam);
                    UpdateDesignChecks(designChecks);
                    
                    return eurocodeDesignSections;
                }
                catch 
                {
                    // Any exception clears the published sections but leaves the design check
                    // cache as it was.
                    return [];
                }
            })
            .ToPropertyEx(this, x => x.EurocodeDesignSections);
        
        // All four aggregates listen to the same cache and see only activated checks. Deactivating
        // a check therefore removes it from every summary value at once.
        DesignChecks
            .Connect()
            .Filter(x => x.IsActivated)
            .ToCollection()
            .Select(checks => checks.DefaultIfEmpty().MaxBy(x => x?.Check.Result ?? 0))
            .ToPropertyEx(this, x => x.HighestUtilizationRatio);
        DesignChecks
            .Connect()
            .Filter(x => x.IsActivated)
            .ToCollection()
            .Select(checks => checks.DefaultIfEmpty().Average(x => x?.Check.Result ?? 0))
            .ToPropertyEx(this, x => x.AverageUtilizationRatio, initialValue: double.NaN);
        DesignChecks
            .Connect()
            .Filter(x => x.IsActivated && x.DesignCheckType == DesignCheckType.ULS)
            .ToCollection()
            .Select(checks => checks.DefaultIfEmpty()
                .MaxBy(x => x?.Check.Result ?? 0)?.Check.Result ?? 0)
            .ToPropertyEx(this, x => x.UlsUtilization);
        // Same reduction as the ULS value, restricted to SLS checks. The deflection checks take
        // part here, because both are created with the SLS type.
        DesignChecks
            .Connect()
            .Filter(x => x.IsActivated && x.DesignCheckType == DesignCheckType.SLS)
            .ToCollection()
            .Select(checks => checks.DefaultIfEmpty()
                .MaxBy(x => x?.Check.Result ?? 0)?.Check.Result ?? 0)
            .ToPropertyEx(this, x => x.SlsUtilization);
            
        // Watches only the 7.3 entry. An update whose activation flag differs from the previous
        // value requests validation, while recomputed results with unchanged activation do not.
        DesignChecks
            .Connect()
            .Filter(designCheck => designCheck.Paragraph == "7.3")
            .Subscribe(changeSet =>
            {
                foreach (var change in changeSet)
                {
                    // Previous is filled in for Update changes, so reading its value is limited to
                    // that reason.
                    if (change.Reason == ChangeReason.Update &&
                        change.Current.IsActivated != change.Previous!.Value.IsActivated)
                    {
                        _validationTriggerService.TriggerValidation();
                        break; // Only need to trigger once per batch
                    }
                }
            });

        // --- Anchorage warnings ---
        var calculation = _modelService.WhenAnyValue(x => x.Calculation)
            .Where(calculation => calculation != null);

        calculation
            .CombineLatest(DesignChecks.Connect().ToCollection(), (calculation, checks) =>
            {
                BeamModel beam = calculation.Beam;
                List<ConcreteDesignSection> designSections = calculation.BeamCalculation.DesignSections;
                var reinfOption = beam.LongitudinalReinforcementOption;
                // There is no warning without a reinforcement option, or when every group has zero
                // bars.
                if (reinfOption == null || !reinfOption.ReinforcementGroups.Where(x => x.NumberOfBars > 0.0).Any())
                    return "";

                // Activation is read from the cache itself by paragraph. A paragraph missing from
                // the cache counts as inactive.
                var is9211Active = DesignChecks.Lookup("9.2.1.1").HasValue && DesignChecks.Lookup("9.2.1.1").Value.IsActivated;
                var is732Active = DesignChecks.Lookup("7.3.2").HasValue && DesignChecks.Lookup("7.3.2").Value.IsActivated;

                // A section is flagged when an active check asks for a positive minimum area on an
                // edge but the beam has no reinforcement on that edge at the section's key. For
                // example, active 7.3.2 with As_min732_le at 150 mm² and no lower bars at that key
                // raises the warning.
                bool anyAnchoredWarning = designSections.Any(ds =>
                {
                    var isUpperAnchoredReinfRequired =
                        (is9211Active && ds.As_min9211_ue.Result > Area.Zero) ||
                        (is732Active && ds.As_min732_ue.Result > Area.Zero);
                    var isLowerAnchoredReinfRequired =
                        (is9211Active && ds.As_min9211_le.Result > Area.Zero) ||
                        (is732Active && ds.As_min732_le.Result > Area.Zero);

                    var designSectionUpperReinf = beam.GetUpperEdgeReinforcement(ds.XKey);
                    var designSectionLowerReinf = beam.GetLowerEdgeReinforcement(ds.XKey);
                    return (isUpperAnchoredReinfRequired && !designSectionUpperReinf.Any()) ||
                           (isLowerAnchoredReinfRequired && !designSectionLowerReinf.Any());
                });

                if (!anyAnchoredWarning)
                    return "";

                return "Beam has Cross Sections without anchored reinforcement";
            })
            .ToPropertyEx(this, x => x.AnchoredReinforcementWarning);

        // Unlike the anchorage warning, this one depends only on the calculation, so activating or
        // deactivating checks does not change it.
        calculation
            .Select(calculation =>
            {
                BeamModel beam = calculation.Beam;
                List<ConcreteDesignSection> designSections = calculation.BeamCalculation.DesignSections;

                bool anyUnreinforcedCracked = designSections.Any(ds =>
                {
                    var designSectionUpperReinf = beam.GetUpperEdgeReinforcement(ds.XKey);
                    var designSectionLowerReinf = beam.GetLowerEdgeReinforcement(ds.XKey);
                    // This is the same unreinforced-and-cracked rule as the deflection stream,
                    // applied to the calculation's own design sections instead of the deflection
                    // edge maps.
                    return (!designSectionUpperReinf.Any() && ds.UpperEdgeCalcs.SLSCalculations.IsCracked > 1) ||
                           (!designSectionLowerReinf.Any() && ds.LowerEdgeCalcs.SLSCalculations.IsCracked > 1);
                });

                if (!anyUnreinforcedCracked)
                    return "";

                return "Beam has cracked sections without reinforcement";
            })
            .ToPropertyEx(this, x => x.CrackedUnreinforcedWarning);
    }

    /// <summary>
    /// Merges a newly computed design check into the existing cache entry, preserving
    /// the user's activation choice. Pure.
    /// </summary>
    internal static DesignCheck MergeActivation(DesignCheck existing, DesignCheck recomputed) =>
        recomputed with { UserActivated = existing.UserActivated, IsActivated = recomputed.IsApplicable && existing.UserActivated };

    /// <summary>
    /// Merges a batch into the cache. A matching stored check is replaced by the merge, keeping the
    /// user activation. Stored checks missing from the batch are removed only when the batch has a
    /// non-7.4.1 paragraph, and 7.4.1 entries are never removed here. For example, with stored
    /// {6.1, 7.3, 7.4.1(4)} and batch {6.1, 7.4.1(5)}: 6.1 is merged, 7.3 is removed, 7.4.1(4)
    /// stays and 7.4.1(5) is added.
    /// </summary>
    private void UpdateDesignChecks(IReadOnlyCollection<DesignCheck> newDesignChecks)
    {
        DesignChecks.Edit(updater =>
        {
            // Paragraphs in one batch must be distinct, because ToDictionary throws on a duplicate
            // key. Both callers catch and log or swallow that throw.
            var newChecksByParagraph = newDesignChecks.ToDictionary(dc => dc.Paragraph);
            // A deflection-only batch leaves this false, so section-based checks survive a
            // deflection update.
            var hasNonDeflectionChecks = newDesignChecks.Any(dc => !dc.Paragraph.StartsWith(DeflectionParagraphPrefix));

            // Update or remove existing items
            foreach (var existing in DesignChecks.Items)
            {
                if (newChecksByParagraph.TryGetValue(existing.Paragraph, out var recomputed))
                {
                    updater.AddOrUpdate(MergeActivation(existing, recomputed));
                }
                else if (hasNonDeflectionChecks && !existing.Paragraph.StartsWith(DeflectionParagraphPrefix))
                {
                    // Only remove if we have non-deflection checks (indicating calculation succeeded)
                    // This prevents removing deflection error checks when only deflection calculation failed
                    updater.Remove(existing);
                }
            }

            // Add new items
            foreach (var newDesignCheck in newDesignChecks)
            {
                // Paragraphs already stored were merged above. This loop adds only paragraphs new
                // to the cache, with the activation they were created with.
                if (!updater.Lookup(newDesignCheck.Paragraph).HasValue)
                {
                    updater.AddOrUpdate(newDesignCheck);
                }
            }
        });
    }

    /// <summary>
    /// Yields at most two checks. 7.4.1(4) uses the worst total deflection over span length, and
    /// 7.4.1(5) uses the worst total-minus-instant deflection. Empty deflections or an empty
    /// coordinate list yield nothing.
    /// </summary>
    private static IEnumerable<DesignCheck> GenerateDeflectionDesignChecks(BeamCalculationResult model, 
        IDictionary<XKey, DeflectionResult> deflections, 
        IDictionary<XKey, DeflectionResult> deflectionInstant)
    {
        if (!deflections.Any() || !model.BeamCalculation.ResultCoordinates.DesignSectionCoordinates.Any())
            yield break;

        {
            // Utilization is deflection / L · limit. For example, a 6 m span with limit 250 and 20
            // mm deflection gives 0.02 / 6 · 250 ≈ 0.83, because the allowed value is L/250 = 24
            // mm.
            var deflLimit = model.Beam.CalculationSettings.DeflectionLimit;
            var maxRatioBeam = model.BeamCalculation.ResultCoordinates.DesignSectionCoordinates
                .GroupBy(model.Beam.GetSpan)
                .Select(grp =>
                {
                    var span = grp.Key;
                    var xsInSpan = grp.Where(x => x.IsWithin(span.X0, span.X1)).Where(deflections.ContainsKey).ToList();
                    var maxDef = xsInSpan.Any()
                        ? xsInSpan.Max(xKey => UnitMath.Max(deflections[xKey].ymax, -deflections[xKey].ymin))
                        : Length.Zero;
                    return (span, maxDef);
                })
                .MaxBy(tpl => tpl.maxDef / tpl.span.Length * deflLimit);

            var (span, deflection) = maxRatioBeam;
            // The reported span number is one-based, found by searching the span list for the
            // governing span.
            yield return DesignCheck.Create("7.4.1(4)", Calculation<double>.Success(deflection / span.Length * deflLimit, "\\eta",
                    $"\\frac{{ y{"max".Sub()} }}{{ y{"limit".Sub()} }}",
                    $"\\frac{{ {deflection.ToUnitValue(0, 1).ToLaTeX()} }}{{ {(span.Length / deflLimit).ToUnitValue().ToLaTeX()} }}",
                    x => (x * 100).ToUnitValue("\\%"),
                    new List<LatexEquationLine>
                    {
                        new LatexEquationLine(new UnitValue(model.Beam.Spans.IndexOf(span) + 1, "", "", ""), $"\\text{{Span number }}{model.Beam.Spans.IndexOf(span) + 1}"),
                        new LatexEquationLine(deflection.ToUnitValue(0, 1), $"y{"max".Sub()} = {deflection.ToUnitValue(0, 1).ToLaTeX()} = \\frac{{ L }}{{ {Precision.Round(span.Length / deflection, 0).RoundToDisplayStringLatex(0, 0)} }}"),
                        new LatexEquationLine(deflection.ToUnitValue(0, 1), $"y{"limit".Sub()} = \\frac{{ L }}{{ {deflLimit} }} = {(span.Length / deflLimit).ToUnitValue().ToLaTeX()}"),
                    }), 
                "Deflection, Total load", DesignCheckType.SLS, 
                IsApplicable: model.Beam.SlsCombinationsDeflection.Count != 0);
        }
        // The after-construction check uses the limit without dead load and compares the
        // difference between total and instant deflections. Only keys present in both maps are
        // considered.
        if (deflectionInstant.Any())
        {
            var deflLimit = model.Beam.CalculationSettings.DeflectionLimitMinusDeadload;
            var dateRatioBeam = model.BeamCalculation.ResultCoordinates.DesignSectionCoordinates
                .GroupBy(model.Beam.GetSpan)
                .SelectMany(grp =>
                {
                    var span = grp.Key;
                    var xsInSpan = grp.Where(x => x.IsWithin(span.X0, span.X1))
                        .Where(x => deflectionInstant.ContainsKey(x) && deflections.ContainsKey(x)).ToList();
                    // A span with no usable keys contributes nothing, rather than a zero entry.
                    if (xsInSpan.Count == 0) return Array.Empty<(BeamEC2.Core.Domain.Geometry.Span, XKey, Length, bool)>();
                    // The key is chosen by the larger signed difference, then both differences are
                    // recomputed to keep the side. For example, total ymax 18 and instant ymax 7
                    // give left 11, while total ymin −2 and instant ymin −1 give right 1. Left
                    // wins, so isPositive is true.
                    var key = xsInSpan.MaxBy(xKey => UnitMath.Max(
                        deflections[xKey].ymax - deflectionInstant[xKey].ymax, 
                        -deflections[xKey].ymin + deflectionInstant[xKey].ymin));
                    var left = deflections[key].ymax - deflectionInstant[key].ymax;
                    var right = - deflections[key].ymin + deflectionInstant[key].ymin;

                    return left > right
                        ? new[] { (span, key, left, true) }
                        : new[] { (span, key, right, false) };
                })
                .ToList();

            if (dateRatioBeam.Count > 0)
            {
                // The limit is the same for every span, so ordering by deflection over length
                // picks the same span as ordering by utilization.
                var (span, xKey, deflection, isPositive) = dateRatioBeam.MaxBy(tpl => tpl.Item3 / tpl.Item1.Length);
                // A zero or negative difference produces no 7.4.1(5) check. The deflection stream
                // then still finds 7.4.1(4), so no error check replaces it.
                if (deflection > Length.Zero)
                    yield return DesignCheck.Create("7.4.1(5)", Calculation<double>.Success(deflection / span.Length * deflLimit, "\\eta",
                            $"\\frac{{ y }}{{ y{"limit".Sub()} }}",
                            $"\\frac{{ {deflection.ToUnitValue(0, 1).ToLaTeX()} }}{{ {(span.Length / deflLimit).ToUnitValue().ToLaTeX()} }}",
                            x => (x * 100).ToUnitValue("\\%"),
                            new List<LatexEquationLine>
                            {
                                new LatexEquationLine(new UnitValue(model.Beam.Spans.IndexOf(span) + 1, "", "", ""), $"\\text{{Span number }}{model.Beam.Spans.IndexOf(span) + 1}"),
                                new LatexEquationLine(default(UnitValue), isPositive 
                                    ? $"y{"total".Sub()} = {deflections[xKey].ymax.ToUnitValue(0, 1).ToLaTeX()} \\text{{ (Total long-term deflection)}}" 
                                    : $"y{"total".Sub()} = {deflections[xKey].ymin.ToUnitValue(0, 1).ToLaTeX()} \\text{{ (Total long-term deflection)}}"),
                                new LatexEquationLine(default(UnitValue), isPositive 
                                    ? $"y{"instant".Sub()} = {deflectionInstant[xKey].ymax.ToUnitValue(0, 1).ToLaTeX()} \\text{{ (Instant deflection after construction)}}" 
                                    : $"y{"instant".Sub()} = {deflectionInstant[xKey].ymin.ToUnitValue(0, 1).ToLaTeX()} \\text{{ (Instant deflection after construction)}}"),
                                new LatexEquationLine(deflection.ToUnitValue(0, 1), $"y = y{"total".Sub()} - y{"instant".Sub()} = {deflection.ToUnitValue(0, 1).ToLaTeX()} = \\frac{{ L }}{{ {Precision.Round(span.Length / deflection, 0).RoundToDisplayStringLatex(0, 0)} }}"),
                                new LatexEquationLine(deflection.ToUnitValue(0, 1), $"y{"limit".Sub()} = \\frac{{ L }}{{ {deflLimit} }} = {(span.Length / deflLimit).ToUnitValue().ToLaTeX()}"),
                            }),
                        "Deflection, After construction", DesignCheckType.SLS,
                        IsApplicable: model.Beam.SlsCombinationsDeflection.Count != 0);
            }
        }
    }
    
    /// <summary>
    /// Keeps groups with bars whose extent overlaps the support interval, ends inclusive. For
    /// example, a group from 0.2 to 3 m crosses a support from 0 to 0.2 m.
    /// </summary>
    private static List<BeamEC2.Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup> GetLowerEdgeGroupsCrossing(
        BeamEC2.Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementOption option, BeamEC2.Core.Domain.Geometry.Support support) =>
        option.LowerEdgeReinforcementGroups.Where(rg => rg.NumberOfBars > 0.0 && rg.X1 >= support.X0 && rg.X0 <= support.X1).ToList();

    private static bool IsMomentRestrained(BeamEC2.Core.Domain.Geometry.Support support, IReadOnlyCollection<EurocodeDesignSection> designSections, Length d) =>
        EndRestraint.IsMomentRestrained(support, designSections.Select(ds => ds.DesignSection), d);

    /// <summary>
    /// Measures how far each bar end runs past the far face of the support, adding the bend length
    /// b for a bent end, and returns the shorter side. For example, with support 0–0.2 m and a
    /// straight bar from 0.05 to 3 m, left = 0.15 m and right = 3 m, so the result is (0.15 m,
    /// true).
    /// </summary>
    private static (Length Value, bool IsStraight) GetAnchorageAtSupport(BeamEC2.Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup rg, BeamEC2.Core.Domain.Geometry.Support support)
    {
        var calcLeft = support.X1 - rg.X0 + (rg.LeftAnchorage == BeamEC2.Core.Domain.Geometry.Reinforcement.EndAnchorageType.Bent ? rg.b : Length.Zero);
        var calcRight = rg.X1 - support.X0 + (rg.RightAnchorage == BeamEC2.Core.Domain.Geometry.Reinforcement.EndAnchorageType.Bent ? rg.b : Length.Zero);
        return calcLeft <= calcRight ? (calcLeft, rg.LeftAnchorage == BeamEC2.Core.Domain.Geometry.Reinforcement.EndAnchorageType.Straight) : (calcRight, rg.RightAnchorage == BeamEC2.Core.Domain.Geometry.Reinforcement.EndAnchorageType.Straight);
    }

    /// <summary>
    /// The support position is clamped into the bar's extent, so the reinforcement lookup falls on
    /// the bar. For example, a support at X = 0 with a bar starting at 0.05 m is evaluated at 0.05
    /// m.
    /// </summary>
    private static Calculation<Length> GetRequiredAnchorageLength(BeamEC2.Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup rg, BeamEC2.Core.Domain.Geometry.Support support, BeamModel model, Length d, Pressure sigma_sd, bool isStraight) =>
        AnchorageLengthCalculator.GetAnchorageLengthOfPlacedBars(rg, model.CreateLowerEdgeReinforcement(MathHelper.Clamp(support.X, rg.X0, rg.X1)), model.ConcreteMaterial, d, isStraight, sigma_sd);

    /// <summary>
    /// Generates the design checks of all design sections, keeping the governing location per paragraph,
    /// together with the beam-level lateral instability and support anchorage checks.
    /// </summary>
    internal static List<DesignCheck> GenerateDesignChecks(
        IReadOnlyCollection<EurocodeDesignSection> designSections, BeamModel model)
    {
        var list = new List<DesignCheck>();
        // Returning early on no sections also guarantees that the later MaxBy and MinBy calls
        // always see non-empty input.
        if (designSections.Count == 0) return list;

        // --- ULS checks: max per paragraph across all designSections ---
        list.AddRange(designSections
        .SelectMany(ds => ds.ULSDesignChecks.Select(check => (ds, check)))
        .GroupBy(x => x.check.Paragraph)
        .Select(grp =>
        {
            // Among all sections reporting this paragraph, the one with the highest utilization
            // governs, and its XKey becomes the check's location.
            var (ds, check) = grp.MaxBy(x => x.check.UtilizationRatio);
            return check with { LocationCoordinate = ds.DesignSection.XKey };
        })
        .ToList());

        // --- Lateral instability (5.9(3)) ---
        if (model.Spans.Count != 0 && model.CrossSection is not SlabStripSection)
        {
            var l = model.Spans.Max(x => x.Length).Millimeters;
            var bw = model.CrossSection.WebWidth.Millimeters;
            var h = model.MinHeight.Millimeters;
            // Values are in millimetres, with l the longest span and h the minimum height. For
            // example, l = 8000, b = 300 and h = 600 give h/b/2.5 = 0.8 and 26.7 / (50/2^(1/3)) ≈
            // 0.67, so η = 0.8.
            list.Add(DesignCheck.Create("5.9(3)", Calculation<double>.Success(
                Math.Max(h / bw / 2.5, l / bw / (50 / Math.Pow(h / bw, 1 / 3.0))),
                "\\eta",
                $"\\max \\left( \\frac{{ l{"0t".Sub()} / b }}{{ 50 / \\left( h/b \\right)^{{1/3}} }} ; \\frac{{ h/b }}{{ 2.5 }} \\right)",
                $"\\max \\left( \\frac{{ {l.RoundToDisplayStringLatex(0, 1)} /{bw.RoundToDisplayStringLatex(0, 1)} }}{{ 50 / \\left( {h.RoundToDisplayStringLatex(0, 1)}/{bw.RoundToDisplayStringLatex(0, 1)} \\right)^{{1/3}} }} ; \\frac{{ {h.RoundToDisplayStringLatex(0, 1)}/{bw.RoundToDisplayStringLatex(0, 1)} }}{{ 2.5 }} \\right)",
                x => (x * 100).ToUnitValue("\\%")), "Lateral Instability", DesignCheckType.ULS,
                "Note that failing this check does not necessarily mean that the lateral instability will be a problem." +
                Environment.NewLine + "Also note that this check can be ignored if the beam has sufficient lateral bracing." +
                Environment.NewLine + "To remove this check, go to \"Calculation Settings\" and uncheck \"Check Lateral instability according to 5.9(3)\"."));
        }

        // --- SLS checks: max per paragraph ---
        list.AddRange(designSections
            .SelectMany(x => x.SLSDesignChecks.Select(check => (x.DesignSection, check)))
            .GroupBy(x => x.check.Paragraph)
            .Select(grp =>
            {
                // Maxima keeps every section sharing the top utilization, then a tie-break picks
                // one. For 7.3 it uses the largest crack-width moment magnitude (long plus short,
                // positive or negated negative). For 7.3.2 it uses the larger crack width of
                // either edge. Other paragraphs use a plain MaxBy.
                var (ds, check) = grp.Key == "7.3" 
                    ? grp
                        .Maxima(x => x.check.UtilizationRatio)
                        .MaxBy(x => new[] { 
                            (x.DesignSection.Mmax_SLSCrackWidth_long + x.DesignSection.Mmax_SLSCrackWidth_short).NewtonMeters,
                            -(x.DesignSection.Mmin_SLSCrackWidth_long + x.DesignSection.Mmin_SLSCrackWidth_short).NewtonMeters
                        }.Max()) 
                    : grp.Key == "7.3.2" 
                        ? grp
                            .Maxima(x => x.check.UtilizationRatio)
                            .MaxBy(x => Math.Max(x.DesignSection.wk_732_ue.Result.Millimeters, x.DesignSection.wk_732_le.Result.Millimeters)) 
                        : grp.MaxBy(x => x.check.UtilizationRatio);
                return check with { LocationCoordinate = ds.XKey };
            })
            .ToList());
        
        // --- Detailing checks: max per paragraph ---
        list.AddRange(designSections
            .SelectMany(ds => ds.DetailingDesignChecks.Select(check => (ds, check)))
            .GroupBy(x => x.check.Paragraph)
            .Select(grp =>
            {
                var (ds, check) = grp.MaxBy(x => x.check.UtilizationRatio);
                return check with { LocationCoordinate = ds.DesignSection.XKey };
            })
            .ToList());
            
        // --- Support Reinforcement of slab strips (9.3.1.2(1) / 9.2.1.5(1)) ---
        if (model.CrossSection is SlabStripSection slabStrip0 && model.LongitudinalReinforcementOption is { } reinfOption0)
        {
            // Slab strips use d0 = 0.9 · height as effective depth. Sections within 2·d0 of any
            // support face are end zones, so a 200 mm slab gives d0 = 180 mm and a zone reaching
            // 360 mm past each face.
            var d0 = 0.9 * slabStrip0.Height;
            var sectionsWithEnd = designSections
                .Where(ds => model.Supports.Any(sup => ds.DesignSection.XKey.IsWithin(sup.X0 - 2.0 * d0, sup.X1 + 2.0 * d0)))
                .ToList();
            // Span reinforcement comes from sections outside every end zone. If all sections lie
            // near supports, the end-zone sections are used so innerCrit still has input.
            var innerSections = designSections.Except(sectionsWithEnd).ToList();
            if (!innerSections.Any()) innerSections = sectionsWithEnd.ToList();

            // innerCrit is the largest provided lower-edge area among inner sections and serves as
            // A_s,span in both support checks.
            var innerCrit = innerSections.Select(ds => ds.DesignSection.ReinforcementLowerEdge.Area).MaxBy(x => x.Result);

            var firstSupport = model.Supports.First();
            var lastSupport = model.Supports.Last();
            var betaSpan = model.ConcreteMaterial.NationalAnnex.beta_2;

            var endBestPerOrigin = new Dictionary<string, (bool IsEndSupport, double Utilization, Calculation<Area> A_sSupport, List<LatexEquationLine> Lines, Length SupportWidth)>();

            foreach (var support in model.Supports)
            {
                // End supports are identified by reference to the first and last entries. A single
                // support is therefore an end support.
                var isEndSupport = ReferenceEquals(support, firstSupport) || ReferenceEquals(support, lastSupport);
                // A moment-restrained end support gets no support reinforcement check.
                if (isEndSupport && IsMomentRestrained(support, designSections, d0))
                    continue;

                var origin = isEndSupport ? "9.3.1.2(1)" : "9.2.1.5(1)";
                var requiredRatio = isEndSupport ? 0.5 : betaSpan;

                var result = GetLowerEdgeCalculation(support);
                if (result == null)
                    continue;
                var (A_sSupport, lines) = result.Value;
                // Utilization compares the required share of span steel with the anchorage-reduced
                // support area. For example, ratio 0.5, A_s,span 1000 mm² and A_s,support 400 mm²
                // give 1.25. No area at all gives infinity.
                var utilization = A_sSupport > Area.Zero
                    ? requiredRatio * innerCrit.Result / A_sSupport
                    : double.PositiveInfinity;

                if (!endBestPerOrigin.TryGetValue(origin, out var current) || utilization > current.Utilization)
                    endBestPerOrigin[origin] = (isEndSupport, utilization, Calculation<Area>.Success(A_sSupport, $"A{"s,support".Sub()}", "", "", x => x.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue()), lines, support.Width);
            }

            foreach (var (origin, (isEndSupport, utilization, A_sSupport, lines, supportWidth)) in endBestPerOrigin)
            {
                var requiredRatio = isEndSupport ? "0.5" : $"\\beta{"2".Sub()}";
                var ratioString = isEndSupport ? "0.5" : betaSpan.RoundToDisplayStringLatex(2, 0);
                // An infinite utilization becomes an error result. The bearing-width note is added
                // only when the check fails on a support with no width.
                list.Add(DesignCheck.Create(origin,
                    Precision.IsFinite(utilization)
                        ? Calculation<double>.Success(utilization, "\\eta",
                            $"\\frac{{ {requiredRatio} \\cdot A{"s,span".Sub()} }}{{ A{"s,support".Sub()} }}",
                            $"\\frac{{ {ratioString} \\cdot {innerCrit.ResStr} }}{{ {A_sSupport.ResStr} }}",
                            x => (x * 100).ToUnitValue("\\%"), lines)
                        : Calculation<double>.Error(double.PositiveInfinity, "No anchored bottom reinforcement at the support"),
                    isEndSupport ? "Longitudinal Support Reinforcement" : "Bottom Reinforcement at Intermediate Support", DesignCheckType.Detailing,
                    MissingBearingWidthNote(utilization, supportWidth)));
            }

            (Area A_sSupport, List<LatexEquationLine> lines)? GetLowerEdgeCalculation(BeamEC2.Core.Domain.Geometry.Support support)
            {
                // Only sections within 2·d0 of this support are considered. With none, the support
                // is skipped entirely, while a support with no crossing bars yields zero area and
                // later an infinite utilization.
                var designSectionsWithEnd = designSections
                    .Where(ds => ds.DesignSection.XKey.IsWithin(support.X0 - 2.0 * d0, support.X1 + 2.0 * d0))
                    .ToList();
                if (designSectionsWithEnd.Count == 0) return null;

                var lowerEdgeGroups = GetLowerEdgeGroupsCrossing(reinfOption0, support);
                
                if (lowerEdgeGroups.Count == 0) return (A_sSupport: Area.Zero, lines: new List<LatexEquationLine>());

                var A_sNom = lowerEdgeGroups.Aggregate(Area.Zero, (sum, rg) => sum + rg.TotalArea);
                var allBarsString = "(" + string.Join(", ", lowerEdgeGroups.Select(rg => rg.SlabTag)) + ")";
                
                // The section with the largest ULS shear governs. A non-positive effective depth
                // falls back to d0. With a_l = d and z = 0.9d, F_E = V/0.9, so V = 50 kN gives
                // 55.6 kN, and 500 mm² of steel gives σ_sd ≈ 111 MPa.
                var crit = designSectionsWithEnd.MaxBy(ds => ds.DesignSection.VmaxAbsULS);
                var vEd = crit.DesignSection.VmaxAbsULS;
                var d_val = crit.DesignSection.LowerEdgeCalcs.d.Result;
                if (d_val <= Length.Zero) d_val = d0;
                var z = 0.9 * d_val;
                var a_l = d_val;
                var F_E = vEd * a_l / z;
                var sigma_sd = F_E / A_sNom;
                
                var anchorageData = lowerEdgeGroups
                    .Select(rg =>
                    {
                        var (atSupport, isStraight) = GetAnchorageAtSupport(rg, support);
                        var anchoragePlan = GetRequiredAnchorageLength(rg, support, model, d_val, sigma_sd, isStraight).Result;
                        // Each group's area is reduced by how much of its required anchorage
                        // length is available. For example, 150 mm provided against 300 mm
                        // required gives β = 0.5, so 400 mm² counts as 200 mm². A zero requirement
                        // keeps the full area.
                        var beta = anchoragePlan > Length.Zero ? Math.Min(1.0, atSupport / anchoragePlan) : 1.0;
                        return (rg, anchoragePlan, atSupport, beta);
                    })
                    .ToList();

                var A_sSupport = anchorageData.Aggregate(Area.Zero, (sum, x) => sum + x.rg.TotalArea * x.beta);

                var groupLines = new List<LatexEquationLine>();
                // Groups with equal rounded required length, provided length and β share one block
                // of report lines, with their tags listed together.
                foreach (var group in anchorageData.GroupBy(x => (Math.Round(x.anchoragePlan.Millimeters, 0), Math.Round(x.atSupport.Millimeters, 0), Math.Round(x.beta, 2))))
                {
                    var first = group.First();
                    var groupArea = group.Aggregate(Area.Zero, (sum, x) => sum + x.rg.TotalArea);
                    var placedArea = groupArea * first.beta;
                    var groupBarsString = "(" + string.Join(", ", group.Select(x => x.rg.SlabTag)) + ")";

                    var lbdValue = first.anchoragePlan.ToUnit(LengthUnit.Meter).ToUnitValue();
                    var lbActualValue = first.atSupport.ToUnit(LengthUnit.Meter).ToUnitValue();
                    var betaValue = first.beta.ToUnitValue(2, 2);
                    var placedAreaValue = placedArea.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue();
                    
                    // Replacing ϕ closes the \text block and inserts \phi, so the bar symbol
                    // renders in math mode inside the tag list.
                    groupLines.Add(new LatexEquationLine(lbdValue, $"l{"bd".Sub()}(\\sigma{"sd".Sub()}) = {lbdValue.ToLaTeX()} \\text{{{groupBarsString.Replace("ϕ", "}\\phi\\text{")}}}"));
                    groupLines.Add(new LatexEquationLine(lbActualValue, $"l{"b,actual".Sub()} = {lbActualValue.ToLaTeX()} \\text{{{groupBarsString.Replace("ϕ", "}\\phi\\text{")}}}"));
                    groupLines.Add(new LatexEquationLine(betaValue, $"\\beta = \\min(1;\\, l{"b,actual".Sub()} / l{"bd".Sub()}) = \\min(1;\\, {lbActualValue.ToLaTeX(false)} / {lbdValue.ToLaTeX(false)}) = {betaValue.ToLaTeX()}"));
                    groupLines.Add(new LatexEquationLine(placedAreaValue, $"A{"s,nom".Sub()} \\cdot \\beta = {groupArea.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue().ToLaTeX(false)} \\cdot {betaValue.ToLaTeX(false)} = {placedAreaValue.ToLaTeX()}"));
                }

                var vEdValue = vEd.ToUnit(ForceUnit.Kilonewton).ToUnitValue();
                var F_EValue = F_E.ToUnit(ForceUnit.Kilonewton).ToUnitValue();
                var A_sNomValue = A_sNom.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue();
                var sigma_sdValue = sigma_sd.ToUnit(PressureUnit.Megapascal).ToUnitValue(0, 1);
                var A_sSupportValue = A_sSupport.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue();

                // The lines follow the derivation order: shear, lever arm, tensile force, nominal
                // area, stress, per-group anchorage blocks, and then the resulting support area.
                var lines = new List<LatexEquationLine>
                {
                    new LatexEquationLine(vEdValue, $"V{"Ed".Sub()} = {vEdValue.ToLaTeX()}")
                };
                lines.Add(new LatexEquationLine(a_l.ToUnitValue(), $"a{"l".Sub()} = d = {d_val.ToUnitValue().ToLaTeX()}"));
                lines.Add(new LatexEquationLine(F_EValue, $"F{"E".Sub()} = \\frac{{ |V{"Ed".Sub()}| \\cdot a{"l".Sub()} }}{{ z }} = \\frac{{ {vEdValue.ToLaTeX(false)} \\cdot {a_l.ToUnitValue().ToLaTeX(false)} }}{{ {z.ToUnitValue().ToLaTeX(false)} }} = {F_EValue.ToLaTeX()}"));
                lines.Add(new LatexEquationLine(A_sNomValue, $"A{"s,nom".Sub()} = {A_sNomValue.ToLaTeX()} \\text{{{allBarsString.Replace("ϕ", "}\\phi\\text{")}}}"));
                lines.Add(new LatexEquationLine(sigma_sdValue, $"\\sigma{"sd".Sub()} = \\frac{{ F{"E".Sub()} }}{{ A{"s,nom".Sub()} }} = \\frac{{ {F_EValue.ToLaTeX(false)} }}{{ {A_sNomValue.ToLaTeX(false)} }} = {sigma_sdValue.ToLaTeX()}"));
                lines.AddRange(groupLines);
                lines.Add(new LatexEquationLine(A_sSupportValue, $"A{"s,support".Sub()} = {A_sSupportValue.ToLaTeX()}"));

                return (A_sSupport, lines);
            }
        }
        
        // --- End Anchorage Reinforcement (9.2.1.4(1) / 9.2.1.5(1)) ---
        if (model.CrossSection is not SlabStripSection)
        {
            // In beams, the first and last supports are end supports. Moment-restrained ends are
            // dropped, and intermediate supports are always kept.
            var lastIndex = model.Supports.Count - 1;
            var d_approx = 0.9 * model.MinHeight;
            var supports = model.Supports
                .Select((support, i) => (support, isFirst: i == 0, isClassified: i == 0 || i == lastIndex))
                .Where(x => !x.isClassified || !IsMomentRestrained(x.support, designSections, d_approx))
                .ToList();
            // The isFirst flag is kept so the anchorage length check can take the first or last
            // design section as critical.
            var endSupports = supports.Where(x => x.isClassified).Select(x => (x.support, x.isFirst)).ToList();

            if (supports.Count > 0)
            {
                // These are the same end zones as for slab strips, using d_approx = 0.9 · minimum
                // height.
                var sectionsWithEnd = designSections
                    .Where(ds => model.Supports.Any(sup => ds.DesignSection.XKey.IsWithin(sup.X0 - 2.0 * d_approx, sup.X1 + 2.0 * d_approx)))
                    .ToList();
                var innerSections = designSections.Except(sectionsWithEnd).ToList();
                if (!innerSections.Any()) innerSections = sectionsWithEnd.ToList();

                var innerCrit = innerSections.Select(ds => ds.DesignSection.ReinforcementLowerEdge.Area).MaxBy(x => x.Result);
                var betaSpan = model.ConcreteMaterial.NationalAnnex.beta_2;

                var endBestPerOrigin = new Dictionary<string, (bool IsEndSupport, double Utilization, Calculation<Area> A_sSupport)>();

                // Here the support area is the full area of the crossing groups, without anchorage
                // reduction, and both end and intermediate supports use β2 as the required ratio.
                foreach (var (support, _, isEndSupport) in supports)
                {
                    var origin = isEndSupport ? "9.2.1.4(1)" : "9.2.1.5(1)";

                    // Determine bottom reinforcement at support
                    var A_sSupport = model.LongitudinalReinforcementOption is { } reinfOption
                        ? GetLowerEdgeGroupsCrossing(reinfOption, support).Aggregate(Area.Zero, (sum, rg) => sum + rg.TotalArea)
                        : Area.Zero;

                    var utilization = A_sSupport > Area.Zero
                        ? betaSpan * innerCrit.Result / A_sSupport
                        : double.PositiveInfinity;

                    if (!endBestPerOrigin.TryGetValue(origin, out var current) || utilization > current.Utilization)
                        endBestPerOrigin[origin] = (isEndSupport, utilization, Calculation<Area>.Success(A_sSupport, $"A{"s,support".Sub()}", "", "", x => x.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue()));
                }

                foreach (var (origin, (isEndSupport, utilization, A_sSupport)) in endBestPerOrigin)
                {
                    var location = isEndSupport ? "end support" : "intermediate support";
                    list.Add(DesignCheck.Create(origin,
                        Precision.IsFinite(utilization)
                            ? Calculation<double>.Success(utilization, "\\eta",
                                $"\\frac{{ \\beta{"2".Sub()} \\cdot A{"s,span".Sub()} }}{{ A{"s,support".Sub()} }}",
                                $"\\frac{{ {betaSpan.RoundToDisplayStringLatex(2, 0)} \\cdot {innerCrit.ResStr} }}{{ {A_sSupport.ResStr} }}",
                                x => (x * 100).ToUnitValue("\\%"))
                            : Calculation<double>.Error(double.PositiveInfinity, $"No bottom reinforcement at {location}"),
                        isEndSupport ? "Min. End Anchorage Reinforcement" : "Bottom Reinforcement at Intermediate Support", DesignCheckType.Detailing,
                        isEndSupport ? "Whether those bars can be anchored is 9.2.1.4(2)." : string.Empty));
                }

                // --- End Anchorage Length (9.2.1.4(2)) ---
                double maxUtilization = 0.0;
                List<LatexEquationLine> maxLines = new List<LatexEquationLine>();
                Length maxSupportWidth = Length.Zero;

                foreach (var (support, isFirst) in endSupports)
                {
                    // The critical section for an end support is the outermost design section on
                    // that side of the beam.
                    var crit = isFirst
                        ? designSections.MinBy(ds => ds.DesignSection.XKey.X)
                        : designSections.MaxBy(ds => ds.DesignSection.XKey.X);
                    var vEd = crit.DesignSection.VmaxAbsULS;
                    var d_val = crit.DesignSection.LowerEdgeCalcs.d.Result;
                    var z = 0.9 * d_val;
                    var cotTheta = model.ConcreteMaterial.CotTheta;
                    // With a_l = z·cotθ/2, F_E reduces to V·cotθ/2. For example, V = 100 kN and
                    // cotθ = 2.5 give F_E = 125 kN.
                    var a_l = z * cotTheta / 2;
                    var F_E = vEd * a_l / z;

                    var lowerEdgeGroups = model.LongitudinalReinforcementOption is { } reinfOption
                        ? GetLowerEdgeGroupsCrossing(reinfOption, support)
                        : new List<BeamEC2.Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup>();
                    if (lowerEdgeGroups.Count == 0) continue;

                    // A group counts as anchored only if it runs at least max(10·diameter, 100 mm)
                    // past the support. A 12 mm bar therefore needs 120 mm and an 8 mm bar needs
                    // 100 mm.
                    var anchoredGroups = lowerEdgeGroups
                        .Select(rg => (rg, anchorage: GetAnchorageAtSupport(rg, support)))
                        .Where(x => x.anchorage.Value >= MathHelper.Max(10.0 * x.rg.Diameter, 100.Millimeters()))
                        .ToList();

                    if (anchoredGroups.Count == 0)
                    {
                        // No anchored group gives an infinite utilization. No later finite value
                        // exceeds it, so this support's width stays the one used for the note.
                        maxUtilization = double.PositiveInfinity;
                        maxSupportWidth = support.Width;
                        continue;
                    }

                    var A_s = anchoredGroups.Aggregate(Area.Zero, (sum, x) => sum + x.rg.TotalArea);
                    // Stress is taken on the anchored area only. The worst group by required over
                    // provided length sets this support's utilization.
                    var sigma_sd = F_E / A_s;
                    var (lbd, lbdProv, utilization) = anchoredGroups
                        .Select(x => (GetRequiredAnchorageLength(x.rg, support, model, d_val, sigma_sd, x.anchorage.IsStraight), x.anchorage.Value))
                        .Select(x => (x.Item1, x.Item2, x.Item1.Result / x.Item2))
                        .MaxBy(x => x.Item3);

                    // Report lines are rebuilt only when this support becomes the governing one.
                    if (utilization > maxUtilization)
                    {
                        maxUtilization = utilization;
                        maxSupportWidth = support.Width;

                        var vEdValue = vEd.ToUnit(ForceUnit.Kilonewton).ToUnitValue();
                        var a_lValue = a_l.ToUnit(LengthUnit.Meter).ToUnitValue();
                        var zValue = z.ToUnit(LengthUnit.Meter).ToUnitValue();
                        var F_EValue = F_E.ToUnit(ForceUnit.Kilonewton).ToUnitValue();
                        var A_sValue = A_s.ToUnit(AreaUnit.SquareMillimeter).ToUnitValue();
                        var lbdProvValue = lbdProv.ToUnit(LengthUnit.Meter).ToUnitValue();
                        var a_lText = $"a{"l".Sub()} = z \\cdot \\cot \\theta / 2 = {zValue.ToLaTeX(false)} \\cdot {cotTheta.ToUnitValue(2, 0).ToLaTeX(false)} / 2 ={a_lValue.ToLaTeX()}";

                        var lines = new List<LatexEquationLine>
                        {
                            new LatexEquationLine(vEdValue, $"V{"Ed".Sub()} = {vEdValue.ToLaTeX()}"),
                            new LatexEquationLine(a_lValue, a_lText),
                        };
                        lines.Add(new LatexEquationLine(F_EValue, $"F{"E".Sub()} = \\frac{{ |V{"Ed".Sub()}| \\cdot a{"l".Sub()} }}{{ z }} = \\frac{{ {vEdValue.ToLaTeX(false)} \\cdot {a_lValue.ToLaTeX(false)} }}{{ {zValue.ToLaTeX(false)} }} = {F_EValue.ToLaTeX()}"));
                        lines.Add(new LatexEquationLine(A_sValue, $"A{"s".Sub()} = {A_sValue.ToLaTeX()}"));
                        lines.AddRange(lbd.LatexEquationLines);
                        lines.Add(new LatexEquationLine(lbdProvValue, $"l{"bd,prov".Sub()} = {lbdProvValue.ToLaTeX()}"));
                        maxLines = lines;
                    }
                }

                // A zero maximum means no end support had crossing bars, so no anchorage length
                // check is added.
                if (maxUtilization > 0)
                {
                    list.Add(DesignCheck.Create("9.2.1.4(2)",
                        Precision.IsFinite(maxUtilization)
                            ? Calculation<double>.Success(maxUtilization, "\\eta",
                                $"\\frac{{ l{"bd".Sub()} }}{{ l{"bd,prov".Sub()} }}",
                                $"\\frac{{ {maxLines[maxLines.Count - 2].Result.ToLaTeX(false)} }}{{ {maxLines[maxLines.Count - 1].Result.ToLaTeX(false)} }}",
                                x => (x * 100).ToUnitValue("\\%"), maxLines)
                            : Calculation<double>.Error(double.PositiveInfinity, "No bottom bar reaches max(10ϕ, 100 mm) past the line of contact at the support"),
                        "End Anchorage Length", DesignCheckType.Detailing,
                        $"Anchorage is measured from the line of contact at the support (9.2.1.4(3)).{MissingBearingWidthNote(maxUtilization, maxSupportWidth, Environment.NewLine)}"));
                }
            }
        }
            
        return list;
    }

    /// <summary>
    /// The note appears only for a failing check, with utilization above 1, on a support whose
    /// width is zero or less. The prefix, such as a newline, separates it from text placed before
    /// it.
    /// </summary>
    private static string MissingBearingWidthNote(double utilization, Length supportWidth, string prefix = "") =>
        utilization > 1.0 && supportWidth <= Length.Zero
            ? prefix + "Enter a width of the support or extend the reinforcement beyond the support."
            : "";
}
