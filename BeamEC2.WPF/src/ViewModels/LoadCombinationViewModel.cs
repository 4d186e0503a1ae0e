/*
 * Wraps one LoadComb for display and splits its factor pairs into two bound collections of
 * LoadFactorPairViewModel, one from LoadFactorPairs and one from ExcludedLoadFactorPairs. Both
 * collections are diffed again each time the LoadCombination property is replaced, which the
 * manager does on every inline update. The two commands pass the current combination and a row's
 * pair to LoadService.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels
{
    public class LoadCombinationViewModel : LoadCombinationViewModelBase
    {
        private readonly LoadService _loadService;
        private readonly ReadOnlyObservableCollection<LoadFactorPairViewModel> _includedLoadFactorPairs;
        private readonly ReadOnlyObservableCollection<LoadFactorPairViewModel> _excludedLoadFactorPairs;

        public LoadCombinationViewModel(LoadComb loadCombination, LoadService? loadService)
        {
            _loadService = loadService ?? Locator.Current.GetService<LoadService>();
            // This must be assigned before the pipelines subscribe, because WhenAnyValue emits the
            // current value at once and that first emission fills both collections.
            LoadCombination = loadCombination;

            // Each pair is bundled with its owning LoadComb and keyed by the pair's Id. Tuple
            // equality also compares the LoadComb, so assigning an unequal combination marks every
            // row as changed. The inline update then pushes the new combination into each existing
            // row instead of recreating it.
            ObservableChangeSet.Create<(LoadFactorPair x, LoadComb loadComb), Guid>(cache =>
                    this.WhenAnyValue(x => x.LoadCombination)
                        .Subscribe(loadComb => cache.EditDiff(
                            loadComb.LoadFactorPairs.Select(x => (x, loadComb)),
                            EqualityComparer<(LoadFactorPair x, LoadComb loadComb)>.Default)),
                    x => x.x.Id)
                .TransformWithInlineUpdate(x => new LoadFactorPairViewModel(x.x, x.loadComb, _loadService), updateAction: (vm, x) =>
                {
                    vm.LoadFactorPair = x.x;
                    vm.LoadCombination = x.loadComb;
                })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _includedLoadFactorPairs)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message));

            // This mirrors the included pipeline but is fed from ExcludedLoadFactorPairs, with the
            // same reuse and disposal rules.
            ObservableChangeSet.Create<(LoadFactorPair x, LoadComb loadComb), Guid>(cache =>
                    this.WhenAnyValue(x => x.LoadCombination)
                        .Subscribe(loadComb => cache.EditDiff(
                            loadComb.ExcludedLoadFactorPairs.Select(x => (x, loadComb)),
                            EqualityComparer<(LoadFactorPair x, LoadComb loadComb)>.Default)),
                    x => x.x.Id)
                .TransformWithInlineUpdate(x => new LoadFactorPairViewModel(x.x, x.loadComb, _loadService), updateAction: (vm, x) =>
                {
                    vm.LoadFactorPair = x.x;
                    vm.LoadCombination = x.loadComb;
                })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _excludedLoadFactorPairs)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message));

            RemoveLoadCaseFactorPairCommand = CreateObservableCommand<LoadFactorPairViewModel>(
                loadFactorPairViewModel =>
                {
                    // LoadCombination is read when the command runs, so the latest assigned
                    // combination is used, not the one the row was built with.
                    _loadService.ExcludeFactorPair(LoadCombination, loadFactorPairViewModel.LoadFactorPair);
                }, nameof(RemoveLoadCaseFactorPairCommand), null, RxSchedulers.MainThreadScheduler);

            AddLoadCaseToCombinationCommand = CreateObservableCommand<LoadFactorPairViewModel>(
                loadFactorPairViewModel =>
                {
                    _loadService.AddLoadFactorPair(LoadCombination, loadFactorPairViewModel.LoadFactorPair);
                }, nameof(AddLoadCaseToCombinationCommand), null, RxSchedulers.MainThreadScheduler);
        }

        /// <summary>
        /// The Reactive attribute supplies the change notifications that both pipelines and the
        /// manager's inline update rely on.
        /// </summary>
        [Reactive]
        public LoadComb LoadCombination { get; set; }

        public ReactiveCommand<LoadFactorPairViewModel, Unit> RemoveLoadCaseFactorPairCommand { get; }

        public ReactiveCommand<LoadFactorPairViewModel, Unit> AddLoadCaseToCombinationCommand { get; }

        public ReadOnlyObservableCollection<LoadFactorPairViewModel> IncludedLoadFactorPairs => _includedLoadFactorPairs;
        public ReadOnlyObservableCollection<LoadFactorPairViewModel> ExcludedLoadFactorPairs => _excludedLoadFactorPairs;
    }
}
