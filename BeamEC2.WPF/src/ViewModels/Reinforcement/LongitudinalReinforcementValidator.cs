/*
 * Checks a longitudinal reinforcement group with FluentValidation. Diameter must always be
 * positive and the bar count non-negative. IsFreeCoverInputMode then picks one of two rule sets,
 * which give Diameter and DisplayedZ different limits.
 */
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

/// <summary>
/// Validates a LongitudinalReinforcementGroupViewModel.
/// </summary>
public class LongitudinalReinforcementValidator : AbstractValidator<LongitudinalReinforcementGroupViewModel>
{
    public LongitudinalReinforcementValidator()
    {
        RuleFor(x => x.Diameter)
            .GreaterThan(UnitsNet.Length.Zero)
            .WithMessage("Diameter must be positive.");

        RuleFor(x => x.NumberOfBars)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Number of Bars must be non-negative.");

        // When not in free cover mode, the diameter must stay below DistanceToEdge, and DisplayedZ
        // must exceed the diameter.
        When(x => !x.IsFreeCoverInputMode, () =>
        {
            RuleFor(x => x.Diameter)
                .LessThan(x => x.DistanceToEdge)
                .WithMessage("Diameter must be smaller than the edge distance.");

            RuleFor(x => x.DisplayedZ)
                .GreaterThan(x => x.Diameter)
                .WithMessage(x => $"Distance to Edge must be larger than the Reinforcement Diameter ({x.Diameter.Millimeters} mm).");
        });

        When(x => x.IsFreeCoverInputMode, () =>
        {
            // This means DistanceToEdge minus half the diameter stays positive. For example, an
            // edge distance of 20 mm accepts diameters below 40 mm.
            RuleFor(x => x.Diameter)
                .Must((vm, diameter) => diameter < 2 * vm.DistanceToEdge)
                .WithMessage("Diameter is too large — free cover would be negative.");

            RuleFor(x => x.DisplayedZ)
                .GreaterThan(UnitsNet.Length.Zero)
                .WithMessage("Free cover must be larger than zero.");
        });
    }
}
