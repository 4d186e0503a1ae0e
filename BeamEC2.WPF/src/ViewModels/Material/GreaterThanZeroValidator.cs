/*
 * Accepts an OutputVariable only when its Value is strictly greater than zero, so zero fails.
 */
using BeamEC2.WPF.ViewModels.Material;
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Material;

public class GreaterThanZeroValidator:AbstractValidator<OutputVariable>
{
    public GreaterThanZeroValidator()
    {
        RuleFor(x => x.Value)
            .GreaterThan(0d)
            .WithMessage("Value must be greater than 0.");
    }
}
