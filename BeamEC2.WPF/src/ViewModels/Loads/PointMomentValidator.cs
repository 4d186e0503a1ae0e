/*
 * Validates a PointMomentViewModel: local coordinate modes need a span, and the global relative
 * position must lie between 0 and 1 inclusive.
 */
using BeamEC2.Core.Domain.Loads;
using FluentValidation;
using System;

namespace BeamEC2.WPF.ViewModels.Loads;
public class PointMomentValidator : AbstractValidator<PointMomentViewModel>
{
    public PointMomentValidator() {
        RuleFor(x => x.LoadCoordinates)
            .Custom((loadCoordinates, context) => {
                // Local positions are measured from a span origin, so a missing span fails here,
                // reported under "Span".
                if (loadCoordinates is LoadCoordinates.LocalRelative || loadCoordinates is LoadCoordinates.LocalAbsolute)
                {
                    if (context.InstanceToValidate.Span is null)
                        context.AddFailure("Span", "Must provide a Span for Local Coordinates.");
                }
            });
        RuleFor(x => x.X_GlobalRelative)
            .Custom((x, context) => {
                // Exactly 0 or 1 passes; the failure is attached to the name DisplayedCoordinate
                // gives for the current mode.
                if (x < 0 || x > 1)
                {
                    context.AddFailure(
                        LoadCoordinateRules
                            .DisplayedCoordinate(
                                context.InstanceToValidate.LoadCoordinates, "X"),
                        "Load must be inside the beam.");
                }
            });
    }
}
