/*
 * Shows the load combinations that belong to one envelope combination and lets the user remove one
 * of them. The envelope stores combination ids, and the view model resolves them against the load
 * service's dictionary each time a different envelope object is assigned. Removal is passed to the
 * load service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using MicroMvvm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using BeamEC2.WPF;

namespace BeamEC2.WPF.ViewModels;

public class EnvelopeCombinationViewModel : LoadCombinationViewModelBase
{
    private readonly LoadService _loadService;

    public EnvelopeCombinationViewModel(
        EnvelopeCombination envelopeCombination,
        LoadService loadService)
    {
        _loadService = loadService ?? Locator.Current.GetService<LoadService>()!;
        EnvelopeCombination = envelopeCombination;

        // The list is rebuilt only when the EnvelopeCombination reference changes, and ids missing
        // from the service are skipped. LoadCombinations is a plain property, so the explicit
        // RaisePropertyChanged is what notifies the view.
        this.WhenAnyValue(x => x.EnvelopeCombination)
            .Where(ec => ec != null)
            .Do(ec => LoadCombinations = ec.LoadCombinations
                .Where(id => _loadService.LoadCombinations.ContainsKey(id))
                .Select(id => _loadService.LoadCombinations[id])
                .ToList())
            .Do(ec => this.RaisePropertyChanged(nameof(LoadCombinations)))
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // The command only asks the service to remove the combination. The local list is not
        // rebuilt here.
        RemoveLoadCombinationCommand = this.CreateObservableCommand<LoadComb>(
            loadComb => _loadService.RemoveLoadCombinationFromEnvelopeCombination(EnvelopeCombination, loadComb),
            nameof(RemoveLoadCombinationCommand));
    }

    [Reactive]
    public EnvelopeCombination EnvelopeCombination { get; set; }

    public IReadOnlyCollection<LoadComb> LoadCombinations { get; private set; }

    public ReactiveCommand<LoadComb, Unit> RemoveLoadCombinationCommand { get; }
}
