/*
 * Keeps two read-only UI collections, one of load combination view models and one of envelope
 * combination view models, in step with the lists on ModelService.BeamModel. It also exposes
 * commands that add or remove combinations through LoadService. Each collection is fed by a diff
 * pipeline keyed by Id, so a view model is reused while its Id stays and is disposed when the Id
 * leaves. The commands never edit the collections directly.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels
{
    public class LoadCombinationManagerViewModel : ViewModelBase
    {
        private readonly LoadService _loadService;
        private readonly ReadOnlyObservableCollection<LoadCombinationViewModel> _loadCombinationViewModels;
        private readonly ReadOnlyObservableCollection<EnvelopeCombinationViewModel> _envelopeCombinationViewModels;

        public LoadCombinationManagerViewModel(ModelService? modelService = null, LoadService? loadService = null) :
            base("Load Combinations")
        {
            // Arguments left null are resolved from the Splat service locator.
            ModelService = modelService ?? Locator.Current.GetService<ModelService>();
            _loadService = loadService ?? Locator.Current.GetService<LoadService>();

            // WhenAnyValue emits the current list on subscription and again whenever a change to
            // BeamModel or its LoadCombinations is notified. EditDiff then compares that list with
            // the cache by Id: new Ids are added, missing ones removed, and unequal ones updated.
            // TransformWithInlineUpdate hands an updated LoadComb to the existing view model
            // instead of building a new one, which keeps row state such as IsExpanderExpanded.
            ObservableChangeSet.Create<LoadComb, Guid>(cache =>
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.LoadCombinations)
                        .Subscribe(loadCombs => cache.EditDiff(loadCombs, EqualityComparer<LoadComb>.Default)),
                    x => x.Id)
                .TransformWithInlineUpdate(x => new LoadCombinationViewModel(x, _loadService), updateAction: (vm, x) => vm.LoadCombination = x)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _loadCombinationViewModels)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message));

            // This is the same pipeline for envelope combinations: DisposeMany disposes each view
            // model once its Id leaves the list, and errors are only logged.
            ObservableChangeSet.Create<EnvelopeCombination, Guid>(cache =>
                    ModelService
                        .WhenAnyValue(x => x.BeamModel.EnvelopeCombinations)
                        .Subscribe(envCombs => cache.EditDiff(envCombs, EqualityComparer<EnvelopeCombination>.Default)),
                    x => x.Id)
              .TransformWithInlineUpdate(x => new EnvelopeCombinationViewModel(x, _loadService), updateAction: (vm, x) => vm.EnvelopeCombination = x)
              .ObserveOn(RxSchedulers.MainThreadScheduler)
              .Bind(out _envelopeCombinationViewModels)
              .DisposeMany()
              .Subscribe(_ => { }, ex => Log.Error(ex.Message));

            AddLoadCombinationCommand = CreateObservableCommand(() =>
            {
                // Every current load case is included. With two existing combinations the name is
                // "Load Combination 3". Each pair gets a first factor of 1, and a second factor of
                // 1 for permanent-duration cases, else 0.
                var combination = new LoadComb(Guid.NewGuid(),
                    $"Load Combination {LoadCombinationViewModels.Count + 1}",
                    true,
                    true, true, true,
                    ModelService.BeamModel
                        .LoadCases.Select(
                        lc => new LoadFactorPair(
                            lc, 1,
                            lc.Duration is LoadCaseDuration.Permanent ? 1 : 0)).ToList());

                // The collection is not edited here; it can change only through the ModelService
                // subscription above.
                _loadService.AddLoadCombination(combination);
            }, nameof(AddLoadCombinationCommand));

            RemoveLoadCombinationCommand = CreateObservableCommand<LoadComb>(loadCombination =>
            {
                _loadService.RemoveLoadCombination(loadCombination);
            }, nameof(RemoveLoadCombinationCommand));

            RemoveEnvelopeCombinationCommand = CreateObservableCommand<EnvelopeCombination>(envComb =>
            {
                _loadService.RemoveEnvelopeCombination(envComb);
            }, nameof(RemoveEnvelopeCombinationCommand));
        }

        public ModelService ModelService { get; }

        public ReactiveCommand<Unit, Unit> AddLoadCombinationCommand { get; }

        public ReactiveCommand<LoadComb, Unit> RemoveLoadCombinationCommand { get; }

        public ReactiveCommand<EnvelopeCombination, Unit> RemoveEnvelopeCombinationCommand { get; }

        public ReadOnlyObservableCollection<LoadCombinationViewModel> LoadCombinationViewModels => _loadCombinationViewModels;
        public ReadOnlyObservableCollection<EnvelopeCombinationViewModel> EnvelopeCombinationViewModels => _envelopeCombinationViewModels;
    }
}
