/*
 * Recomputes beam deflections and rotations whenever the model service publishes a non-null
 * calculation, and exposes them as bindable dictionaries keyed by XKey. Each new calculation sets
 * a busy flag and runs the deflection calculator several times on the task pool. The flag is then
 * cleared on the main thread, and the latest result tuple is shared with every subscriber. Seven
 * read-only properties each project one result set into a map of max/min angle or length pairs. A
 * failed calculation is logged and turned into failed results, so the stream keeps running.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using UnitsNet;
using ZalroNo.Telemetry;
using BeamEC2.Model.Calculators.SLS;
using BeamEC2.Model.Model.Results;
using Splat;

namespace BeamEC2.Model.Service;

public class DeflectionService
    : ReactiveObject
{
    /// <summary>
    /// Source of the Calculation values that drive the whole pipeline.
    /// </summary>
    private readonly ModelService _modelService;

    public DeflectionService(ModelService? modelService = null)
    {
        // An injected service takes precedence; otherwise the one registered with Splat's Locator
        // is used.
        _modelService = modelService ?? Locator.Current.GetService<ModelService>();

        // The busy flag is set before the hop to the task pool, so bound views see it before the
        // work starts. It is cleared on the main thread after Calculate returns, including when
        // Calculate returns failed results. Replay(1) with RefCount means Calculate runs once per
        // calculation, even though this observable has eight subscribers: the seven properties
        // below and the chart.
        DeflectionsObservable = _modelService
            .WhenAnyValue(x => x.Calculation)
            .Where(calc => calc is not null)
            .Do(_ => IsCalculatingDeflections = true)
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Select(Calculate)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(_ => IsCalculatingDeflections = false)
            .ObserveOn(RxSchedulers.TaskpoolScheduler)
            .Replay(1)       // <- multicast source; a later subscriber (the deflection chart) gets the results in force
            .RefCount();     // <- create on first subscriber, share afterwards


        // Each projection starts from an empty dictionary, so bindings have a value before the
        // first result arrives. ToDictionary keeps each key and stores the (max, min) pair for it.
        DeflectionsObservable
           .Select(x => x.rotIncl.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.thetamax, c.Value.thetamin)))
           .ToPropertyEx(this, x => x.RotationInclTensionStiffening, new Dictionary<XKey, (Angle, Angle)>());

        DeflectionsObservable
           .Select(x => x.rotIncl.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.ymax, c.Value.ymin)))
           .ToPropertyEx(this, x => x.DeflectionInclTensionStiffening, new Dictionary<XKey, (Length, Length)>());

        DeflectionsObservable
           .Select(x => x.rotExcl.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.thetamax, c.Value.thetamin)))
           .ToPropertyEx(this, x => x.RotationExclTensionStiffening, new Dictionary<XKey, (Angle, Angle)>());

        DeflectionsObservable
           .Select(x => x.rotExcl.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.ymax, c.Value.ymin)))
           .ToPropertyEx(this, x => x.DeflectionExclTensionStiffening, new Dictionary<XKey, (Length, Length)>());

        DeflectionsObservable
           .Select(x => x.rotUncracked.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.thetamax, c.Value.thetamin)))
           .ToPropertyEx(this, x => x.RotationUncracked, new Dictionary<XKey, (Angle, Angle)>());

        DeflectionsObservable
           .Select(x => x.rotUncracked.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.ymax, c.Value.ymin)))
           .ToPropertyEx(this, x => x.DeflectionUncracked, new Dictionary<XKey, (Length, Length)>());

        // The instant set feeds only a deflection map, with no rotation counterpart.
        DeflectionsObservable
           .Select(x => x.incInstant.DeflectionResults.ToDictionary(b => b.Key,
              c => (c.Value.ymax, c.Value.ymin)))
           .ToPropertyEx(this, x => x.DeflectionInstant, new Dictionary<XKey, (Length, Length)>());
    }

    public IObservable<(BeamCalculationResult calc,
            DeflectionData rotIncl,
            DeflectionData rotExcl,
            DeflectionData rotUncracked,
            DeflectionData incInstant)
        >
        DeflectionsObservable { get; }

    /// <summary>
    /// True from the moment a non-null calculation arrives until its results have been produced.
    /// </summary>
    [ReactiveAttribute] public bool IsCalculatingDeflections { get; private set; }
    static (BeamCalculationResult calc, DeflectionData rotIncl, DeflectionData rotExcl, DeflectionData rotUncracked, DeflectionData incInstant) Calculate(BeamCalculationResult calc)
    {
        try
        {
            // A duplicate load case Id throws here, and an unknown Id in the instant list throws
            // at the indexer below. Both end in the catch block.
            var loadCases = calc.Beam.LoadCases.ToDictionary(x => x.Id, x => x);
            // A one-off combination with every load factor set to 1 and only the deflection check
            // enabled. For example, instant cases A and B become the pairs (A,1,1) and (B,1,1).
            var c = new LoadComb(
               id: Guid.NewGuid(),
               name: "Instant",
               calculateULS: false,
               calculateACC: false,
               calculateSLSCrackWidth: false,
               calculateSLSDeflection: true,
               loadFactorPairs:
               calc.Beam.SlsCombinationsDeflectionInstant.Select(x => new LoadFactorPair(
                  loadCases[x],
                  1, 1)).ToList());
            // Only the first flag follows the tension-stiffening setting; the other arguments
            // match the included-stiffening call.
            var incInst = calc.Beam.CalculationSettings.IsTensionStiffeningEnabled
                ? DeflectionCalculator.GetDeflection(calc.Beam, calc.BeamCalculation, true, true, false, [c])
                : DeflectionCalculator.GetDeflection(calc.Beam, calc.BeamCalculation, false, true, false, [c]);
            // These three calls pass no combination list, unlike the instant call above.
            return (calc,
               DeflectionCalculator.GetDeflection(calc.Beam, calc.BeamCalculation, true, true, false),
               DeflectionCalculator.GetDeflection(calc.Beam, calc.BeamCalculation, false, true, false),
               DeflectionCalculator.GetDeflection(calc.Beam, calc.BeamCalculation, false, true, true),
               incInst
            );
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Deflection calculation failed: {Message}", ex.Message);
            (Locator.Current.GetService<ITelemetryService>() ?? new NullTelemetryService())
              .TrackException(ex);
            // One failure object fills all four slots. The calculation is still returned, so
            // subscribers can tell which input failed.
            var fail = DeflectionData.Failed("The deflection calculation did not complete.");
            return (calc, fail, fail, fail, fail);
        }
    }

    /// <summary>
    /// Fody generates the backing for these properties, and ToPropertyEx in the constructor assigns
    /// their values.
    /// </summary>
    [ObservableAsProperty]
    public IDictionary<XKey, (Angle, Angle)> RotationInclTensionStiffening { get; }

    [ObservableAsProperty]
    public IDictionary<XKey, (Angle, Angle)> RotationExclTensionStiffening { get; }

    [ObservableAsProperty]
    public IDictionary<XKey, (Angle, Angle)> RotationUncracked { get; }


    [ObservableAsProperty]
    public IDictionary<XKey, (Length, Length)> DeflectionInclTensionStiffening { get; }

    [ObservableAsProperty]
    public IDictionary<XKey, (Length, Length)> DeflectionExclTensionStiffening { get; }

    [ObservableAsProperty]
    public IDictionary<XKey, (Length, Length)> DeflectionUncracked { get; }

    [ObservableAsProperty]
    public IDictionary<XKey, (Length, Length)> DeflectionInstant { get; }
}
