/*
 * Edits one shear reinforcement group through four pending values that the view binds to: X0, X1,
 * Diameter and Spacing. Each setter stores its value and runs validation, and only a valid edit is
 * committed to the reinforcement service. While the latest edit is refused, updates of the
 * observed group are ignored so the invalid input stays on screen. During that time, each change
 * of the model's selected shear option revalidates the input instead. Otherwise every new group is
 * repainted into the pending fields.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Model.Service;
using ReactiveUI;
using UnitsNet;
using System.Reactive.Disposables;
using System.Windows;
using BeamEC2.Utilities.Extensions;
using Serilog;
using BeamEC2.WPF.Extensions;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class ShearReinforcementGroupViewModel : ReinforcementGroupViewModelBase, IDisposable, IRevertPendingEdits
{
    private readonly ReinforcementService _reinforcementService;
    private readonly ObservableAsPropertyHelper<ShearReinforcementGroup> _shearReinforcementGroup;
    private readonly CompositeDisposable _disposables;
    private Length _spacing;
    private Length _x0;
    private Length _x1;
    private Length _diameter;
    /// <summary>
    /// True after the latest edit failed validation; it decides whether incoming group updates
    /// repaint the fields or are held back.
    /// </summary>
    private bool _refused;

    public ShearReinforcementGroupViewModel(IObservable<ShearReinforcementGroup> shearReinforcementGroup,
        ReinforcementService reinforcementService, ModelService modelService)
        : base(new ShearReinforcementValidator(reinforcementService, modelService), "")
    {
        _reinforcementService = reinforcementService;
        _shearReinforcementGroup = shearReinforcementGroup.ToProperty(this, x => x.ShearReinforcementGroup);
        // Skipping updates while refused keeps the user's invalid input from being overwritten by
        // the stored group.
        var disposable = this.WhenAnyValue(x => x.ShearReinforcementGroup)
            .Where(group => group is not null)
            .Where(_ => !_refused)
            .Do(Repaint)
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
        // A change to the selected option can remove an overlap, so a refused edit is validated
        // again and committed if it now passes.
        var refreshDisposable = modelService.WhenAnyValue(x => x.BeamModel.ShearReinforcementOption)
            .Where(_ => _refused)
            .Do(_ => Edit(nameof(X0)))
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
        _disposables = [_shearReinforcementGroup, disposable, refreshDisposable];
    }

    public ShearReinforcementGroup ShearReinforcementGroup => _shearReinforcementGroup.Value;
    public Length X0
    {
        get => _x0;
        set
        {
            _x0 = value;
            Edit(nameof(X0));
        }
    }
    public Length X1
    {
        get => _x1;
        set
        {
            _x1 = value;
            Edit(nameof(X1));
        }
    }
    public Length Diameter
    {
        get => _diameter;
        set
        {
            _diameter = value;
            Edit(nameof(Diameter));
        }
    }
    public Length Spacing
    {
        get => _spacing;
        set
        {
            _spacing = value;
            Edit(nameof(Spacing));
        }
    }

    /// <summary>
    /// Restores the stored group's values, which also clears the refused flag; if errors are still
    /// flagged, validation runs again on X0.
    /// </summary>
    public void RevertPendingEdits()
    {
        Repaint(ShearReinforcementGroup);
        if(HasErrors)
        {
            RaiseValidation(nameof(X0));
        }
    }

    public void Dispose() => _disposables.Dispose();
    public Length Length => ShearReinforcementGroup.Length;
    public int NumberOfBars => ShearReinforcementGroup.NumberOfBars;

    private void Edit(string property)
    {
        // Setting the flag before Commit lets a group update that follows the commit be repainted
        // rather than held back by an earlier refusal.
        _refused = !RaiseValidation(property).IsValid;
        if (!_refused)
        {
            Commit();
        }
    }
    private void Repaint(ShearReinforcementGroup group)
    {
        // Writing the backing fields rather than the setters avoids validating and committing the
        // values just read from the group.
        _refused = false;
        _x0 = group.X0;
        _x1 = group.X1;
        _diameter = group.Diameter;
        _spacing = group.Spacing;
        this.RaisePropertyChanged(nameof(X0));
        this.RaisePropertyChanged(nameof(X1));
        this.RaisePropertyChanged(nameof(Diameter));
        this.RaisePropertyChanged(nameof(Spacing));
        this.RaisePropertyChanged(nameof(Length));
        this.RaisePropertyChanged(nameof(NumberOfBars));
    }
    private void Commit()
    {
        _reinforcementService.ChangeGroup(ShearReinforcementGroup, _x0, _x1, _diameter, _spacing);
    }
}
