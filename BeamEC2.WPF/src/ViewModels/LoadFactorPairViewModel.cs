/*
 * Exposes one load factor pair of a load combination for binding. The factor setters never store
 * values locally; they pass an updated copy of the pair to the load service. Whenever
 * LoadFactorPair is replaced, a subscription copies its factors and load case into the exposed
 * properties and raises change notifications.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.WPF.ViewModels;

public class LoadFactorPairViewModel : ReactiveObject
{
    private readonly LoadService _loadService;

    private double _superiorFactor;
    private double _inferiorFactor;

    public LoadFactorPairViewModel
    (
        LoadFactorPair loadFactorPair,
        LoadComb loadCombination,
        LoadService loadService
    )
    {
        // WhenAnyValue emits the current, still null, value on subscribing, and Skip(1) drops it.
        this.WhenAnyValue(x => x.LoadFactorPair)
            .Skip(1)
            .Do(newLoadFactorPair =>
            {
                _superiorFactor = newLoadFactorPair.SuperiorFactor;
                _inferiorFactor = newLoadFactorPair.InferiorFactor;
                LoadCase = newLoadFactorPair.LoadCase;

                this.RaisePropertyChanged(nameof(SuperiorFactor));
                this.RaisePropertyChanged(nameof(InferiorFactor));
                this.RaisePropertyChanged(nameof(LoadCase));
            })
            .Subscribe();

        // Assigning after subscribing runs the handler, which fills the backing fields and
        // LoadCase.
        LoadFactorPair = loadFactorPair;
        LoadCombination = loadCombination;
        _loadService = loadService;
    }

    [Reactive] public LoadFactorPair LoadFactorPair { get; set; }
    [Reactive] public LoadComb LoadCombination { get; set; }
    public LoadCase LoadCase { get; private set; }

    public double SuperiorFactor
    {
        get => _superiorFactor;
        // The getter shows the new value only after LoadFactorPair is reassigned.
        set =>
            _loadService.RefreshLoadFactorPair
            (
                LoadCombination,
                LoadFactorPair.UpdateWith(superiorFactor: value)
            );
    }

    public double InferiorFactor
    {
        get => _inferiorFactor;
        // Same path as SuperiorFactor.
        set =>
            _loadService.RefreshLoadFactorPair
            (
                LoadCombination,
                LoadFactorPair.UpdateWith(inferiorFactor: value)
            );
    }
}
