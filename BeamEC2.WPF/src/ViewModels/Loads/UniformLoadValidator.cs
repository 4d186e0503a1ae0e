/*
 * Checks a uniform load view model with FluentValidation: local coordinate systems need a Span,
 * and the load's start and end, held as global relative values, must be ordered and lie within 0
 * to 1. Position failures are reported under the name LoadCoordinateRules.DisplayedCoordinate
 * returns for the current coordinate system, not under the property name.
 */
using BeamEC2.Core.Domain.Loads;
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Loads
{
    public class UniformLoadValidator : AbstractValidator<UniformLoadViewModel>
    {
        public UniformLoadValidator()
        {
            RuleFor(x => x.LoadCoordinates).Custom((loadCoordinates, context) =>
            {
                // Only LocalRelative and LocalAbsolute need a Span; other systems skip this check.
                bool requiresSpan = loadCoordinates is
                    LoadCoordinates.LocalRelative or
                    LoadCoordinates.LocalAbsolute;

                if (requiresSpan && context.InstanceToValidate.Span == null)
                {
                    // The failure is keyed "Span", not the LoadCoordinates property.
                    context.AddFailure("Span", "Must provide a Span for Local Coordinates.");
                }
            });

            RuleFor(x => x.X0_GlobalRelative).Custom((x0, context) =>
            {
                string displayedCoordinate = LoadCoordinateRules.DisplayedCoordinate(
                    context.InstanceToValidate.LoadCoordinates,
                    "X0");

                // Equal ends fail here and in the X1 rule, so X0 = X1 = 0.5 yields two ordering
                // messages.
                if (x0 >= context.InstanceToValidate.X1_GlobalRelative)
                {
                    context.AddFailure(displayedCoordinate, "X0 must be smaller than X1.");
                }

                // Bounds are inclusive: 0.0 and 1.0 pass, 1.01 fails.
                if (x0 < 0.0 || x0 > 1.0)
                {
                    context.AddFailure(displayedCoordinate, "Load must be inside the beam.");
                }
            });

            RuleFor(x => x.X1_GlobalRelative).Custom((x1, context) =>
            {
                string displayedCoordinate = LoadCoordinateRules.DisplayedCoordinate(
                    context.InstanceToValidate.LoadCoordinates,
                    "X1");

                if (x1 <= context.InstanceToValidate.X0_GlobalRelative)
                {
                    context.AddFailure(displayedCoordinate, "X1 must be larger than X0.");
                }

                if (x1 < 0.0 || x1 > 1.0)
                {
                    context.AddFailure(displayedCoordinate,"Load must be inside the beam.");
                }
            });
        }
    }
}
