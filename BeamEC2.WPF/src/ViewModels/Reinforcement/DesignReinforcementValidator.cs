/*
 * Checks the design reinforcement view model with a single FluentValidation rule:
 * DesiredUtilization must lie between 0.5 and 1.0 inclusive, reported as 50% to 100%.
 */
using System.Reactive.Disposables;
using BeamEC2.Model.Service;
using FluentValidation;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class DesignReinforcementValidator : AbstractValidator<DesignReinforcementViewModel>
{
    public DesignReinforcementValidator()
    {
        RuleFor(x => x.DesiredUtilization)
            .InclusiveBetween(0.5, 1.0)
            .WithMessage("Desired Utilization must be between 50% and 100%");
    }
}
