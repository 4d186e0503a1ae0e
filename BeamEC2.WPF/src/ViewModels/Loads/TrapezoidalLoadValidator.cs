/*
 * Declares the FluentValidation rules for a trapezoidal load view model: local coordinate modes
 * need a span, and start and end must be ordered and inside the beam. Both position rules check
 * the global relative values whatever mode is active. Failures are filed under the name
 * DisplayedCoordinate returns for the current mode and "X0" or "X1".
 */
using BeamEC2.Core.Domain.Loads;
using FluentValidation;

namespace BeamEC2.WPF.ViewModels.Loads;

public class TrapezoidalLoadValidator : AbstractValidator<TrapezoidalLoadViewModel>
{
    public TrapezoidalLoadValidator()
    {
        RuleFor(x => x.LoadCoordinates)
            .Custom((loadCoordinates, context) =>
            {
                if ((loadCoordinates is LoadCoordinates.LocalRelative or LoadCoordinates.LocalAbsolute) && context.InstanceToValidate.Span == null)
                {
                    context.AddFailure("Span", "Must provide a Span for Local Coordinates.");
                }
            });

        RuleFor(x => x.X0_GlobalRelative)
            .Custom((x0, context) =>
            {
                string vpName = LoadCoordinateRules.DisplayedCoordinate(context.InstanceToValidate.LoadCoordinates, "X0");
                // For example, X0 and X1 both at 0.4 fail here and again in the X1 rule.
                if (x0 >= context.InstanceToValidate.X1_GlobalRelative)
                {
                    context.AddFailure(vpName, "X0 must be smaller than X1.");
                }
                // The range 0 to 1 inclusive is a fraction of the beam length. Ordering and range
                // failures can both be added for one value.
                if ((x0 < 0 || x0 > 1))
                {
                    context.AddFailure(vpName, "Load must be inside the beam.");
                }
            });

        RuleFor(x => x.X1_GlobalRelative)
            .Custom((x1, context) =>
            {
                string vpName = LoadCoordinateRules.DisplayedCoordinate(context.InstanceToValidate.LoadCoordinates, "X1");
                if (x1 <= context.InstanceToValidate.X0_GlobalRelative)
                {
                    context.AddFailure(vpName, "X1 must be larger than X0.");
                }
                if ((x1 < 0 || x1 > 1))
                {
                    context.AddFailure(vpName, "Load must be inside the beam.");
                }
            });
    }
}
