/*
 * Abstract base for reinforcement group view models. It passes a validator and title to
 * ValidatableViewModelBase and adds an IsSelected flag that raises change notifications.
 */
using FluentValidation;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public abstract class ReinforcementGroupViewModelBase : ValidatableViewModelBase
{
    protected bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    protected ReinforcementGroupViewModelBase(IValidator validator, string title = "")
        : base(validator, title)
    {
    }
}
