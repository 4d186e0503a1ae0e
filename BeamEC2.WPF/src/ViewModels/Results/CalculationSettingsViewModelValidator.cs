/*
 * Checks calculation settings with FluentValidation: the restraint factor must lie within 0 to 1,
 * and reinforcement stress must be positive and at most the beam model's longitudinal
 * reinforcement f_yk.
 */
using BeamEC2.WPF.ViewModels.Results;
using FluentValidation;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Results;

public class CalculationSettingsViewModelValidator : AbstractValidator<CalculationSettingsViewModel>
{
    public CalculationSettingsViewModelValidator()
    {
        // Both bounds are inclusive, so 0 and 1 pass.
        RuleFor(x => x.RestraintFactor732)
            .GreaterThanOrEqualTo(0d)
            .WithMessage("Restraint factor must be at least 0.")
            .LessThanOrEqualTo(1d)
            .WithMessage("Restraint factor must be at most 1.");

        RuleFor(x => x.ReinforcementStress732)
            .Must((viewModel, stress) => stress > Pressure.Zero)
            .WithMessage("Steel stress must be greater than 0.")
            .Must((viewModel, stress) =>
            {
                // f_yk is read from the model each time the rule runs.
                Pressure fyk = viewModel.ModelService.BeamModel.ConcreteMaterial
                    .LongitudinalReinforcementQuality.fyk;
                return stress <= fyk;
            })
            .WithMessage(viewModel =>
            {
                Pressure fyk = viewModel.ModelService.BeamModel.ConcreteMaterial
                    .LongitudinalReinforcementQuality.fyk;
                // With an f_yk of 434.78 MPa, the message shows 434.8.
                return $"Steel stress must not exceed f_yk = {fyk.Megapascals:0.#} MPa.";
            });
    }

}
