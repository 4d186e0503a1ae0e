/*
 * Validates a point load view model with two rules: local coordinates need a span, and the global
 * relative X position must lie inside the beam.
 */
using System;
using BeamEC2.Core.Domain.Loads;
using FluentValidation;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Loads;

public class PointLoadValidator : AbstractValidator<PointLoadViewModel>
{
    public PointLoadValidator()
    {
        RuleFor(x => x.LoadCoordinates).Custom((loadCoordinates, context) =>
        {
            // Either local system, absolute or relative, needs a span, and the failure is reported
            // under "Span" rather than under LoadCoordinates.
            if (loadCoordinates is LoadCoordinates.LocalAbsolute or LoadCoordinates.LocalRelative)
            {
                if (context.InstanceToValidate.Span is null)
                    context.AddFailure("Span", "Must provide a Span for Local Coordinates.");
            }
        });

        // The range check always reads X_GlobalRelative, but the failure is reported under the X
        // property of the selected system, so GlobalAbsolute with 1.2 fails under "X_Global"; 0
        // and 1 themselves pass.
        RuleFor(x => x.X_GlobalRelative).Custom((x, context) =>
        {
            if (x < 0 || x > 1)
            {
                context.AddFailure(
                    LoadCoordinateRules.DisplayedCoordinate(context.InstanceToValidate.LoadCoordinates, "X"),
                    "Load must be inside the beam.");
            }
        });
    }
    
}
