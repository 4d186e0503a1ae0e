/*
 * Keeps the selected load case combination (the current result) valid while the model's
 * combination list changes. The constructor watches the model's LoadCaseCombinations, waits 50 ms
 * for changes to settle, then, on the main thread, compares the new list with the previous one and
 * moves the selection when needed. The SelectedResult setter refuses ids that are missing from a
 * non-empty list, so the setter alone cannot deselect. IsLoadCaseWithBoundLoadsSelected follows
 * the selection and reports whether it is a LoadCase whose Duration is not VariableFree.
 */
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace BeamEC2.Model.Service;

public class ResultService : ReactiveObject
{
    private readonly ModelService _modelService;

    private Guid _selectedResult;

    [Reactive]
    public Guid ComparisonResult { get; set; }

    [Reactive]
    public bool IsComparisonMode { get; set; }

    public ResultService(ModelService modelService)
    {
        ArgumentNullException.ThrowIfNull(modelService);
        _modelService = modelService;

        // Snapshot of the list taken before subscribing; the closure below reads and replaces it
        // so each change is compared with the one before.
        IReadOnlyCollection<ILoadCaseCombination> oldLoadCaseCombs = _modelService.BeamModel.LoadCaseCombinations;
        _modelService
            .WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SelectMany(loadCaseCombs =>
            {
                // Detect normal resulst (LoadCombination) appearing after modification -> refresh selection.
                var hasLoadCombsBefore = oldLoadCaseCombs.Any(x => x is LoadComb or EnvelopeCombination);
                var hasLoadCombsNow = loadCaseCombs.Any(x => x is LoadComb or EnvelopeCombination);
                // Example: the old list holds only load cases and the new one adds a LoadComb, so
                // this is true and the selection is reset even if it still exists.
                var normalResultsAppeared = !hasLoadCombsBefore && hasLoadCombsNow;

                // Looked up in the new list, so a selection that was just removed yields null
                // here.
                var selectedResultConcrete = GetResult(SelectedResult);

                var currentSelectionExists = loadCaseCombs
                    .FirstOrDefault(lcc => lcc.Id == selectedResultConcrete?.Id);

                if (normalResultsAppeared || currentSelectionExists == null)
                {
                    var envelopes = loadCaseCombs.OfType<EnvelopeCombination>().ToList();

                    if (loadCaseCombs.Any())
                    {
                        // Example: new list [LC1, LC2, Env1] with LC1 selected gives Env1; with no
                        // envelopes the last combination is chosen.
                        SelectedResult = envelopes.Count != 0 && selectedResultConcrete is not EnvelopeCombination
                            ? envelopes.First().Id
                            : loadCaseCombs.Last().Id;
                    }
                    else
                    {
                        // The empty id gets past the setter's guard only because the list is
                        // empty.
                        SelectedResult = Guid.Empty;
                    }
                }
                else if (SelectedResult != currentSelectionExists.Id)
                {
                    SelectedResult = currentSelectionExists.Id;
                }

                oldLoadCaseCombs = loadCaseCombs;
                // All work is done as side effects, so nothing is passed downstream.
                return Observable.Empty<Unit>();
            })
            .LogDebug("Refreshed SelectedResult.").Retry(10)
            .Subscribe(
                onNext: _ => { },
                onError: ex => Log.Error(ex.Message)
            );

        // Switch drops the Duration subscription of the previously selected load case, and Publish
        // with RefCount shares one subscription among all subscribers.
        IsLoadCaseWithBoundLoadsSelected = this.WhenAnyValue(x => x.SelectedResult)
            .Select(res => GetResult(res) as LoadCase is not { } lc
                ? Observable.Return(false)
                : lc.WhenAnyValue(x => x.Duration)
                    .Select(dur => dur is not LoadCaseDuration.VariableFree))
            .Switch()
            .Publish()
            .RefCount();
    }

    public IObservable<bool> IsLoadCaseWithBoundLoadsSelected { get; }

    public Guid SelectedResult
    {
        get => _selectedResult;
        set
        {
            // Disable deselection when there are results and don't raise the setter event
            if (GetResult(value) is null && _modelService.BeamModel.LoadCaseCombinations.Count != 0)
                return;
            this.RaiseAndSetIfChanged(ref _selectedResult, value);
        }
    }

    /// <summary>
    /// SingleOrDefault throws if two combinations share the id; an unknown id gives null.
    /// </summary>
    public ILoadCaseCombination? GetResult(Guid id) => _modelService.BeamModel.LoadCaseCombinations.SingleOrDefault(x => x.Id == id);
}
