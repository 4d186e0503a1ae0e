/*
 * Validates one support's position, width, stiffnesses and moment redistribution factor, checking
 * position and width against the other supports held by the span service. The X and Width rules
 * read spanService.Supports when validation runs and find the edited support's neighbours by its
 * index in that list. Their results therefore depend on the list's current order and contents.
 * Each message lambda recomputes the same neighbour values as its predicate.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using FluentValidation;
using UnitsNet.Units;

namespace BeamEC2.WPF.ViewModels.Reinforcement
{
    public class SupportValidator : AbstractValidator<SupportViewModel>
    {
        public SupportValidator(SpanService spanService)
        {
            RuleFor(sup => sup.X).GreaterThanOrEqualTo(0.Millimeters()).WithMessage("X-Coordinate must be greater than or equal to 0.");
            // Fails if X lies within 100 mm either side, inclusive, of any other support; the
            // support itself is excluded so it does not clash with its own stored position.
            RuleFor(sup => sup.X).Must((sup, x) => spanService.Supports.Except([sup.Support]).All(s => !x.IsWithinInclusive(s.X - 100.Millimeters(), s.X + 100.Millimeters()))).WithMessage("Span Length must be greater than 100 mm.");
            // Only the support that is first in the list is forced to X of about zero; all others
            // pass this rule.
            RuleFor(sup => sup.X).Must((sup, x) => x.AboutEqual(UnitsNet.Length.Zero) || sup.Support != spanService.Supports.First()).WithMessage("X-Coordinate of the first support must be equal to 0.");
            RuleFor(sup => sup.X).Must((sup, x) => {
                    // The neighbours are the entries just before and after this support in the
                    // list. With no previous support the lower bound is zero, and with no next
                    // support the upper bound is 1000 m.
                    var supportBeforeLast = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) - 1))?.X ?? UnitsNet.Length.Zero;
                    var supportBeforeCurrent = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) + 1))?.X ?? 1000.Meters();
                    return x.IsWithinInclusive(supportBeforeLast, supportBeforeCurrent);
                }).WithMessage((sup, x) => {
                    var supportBeforeLast = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) - 1))?.X ?? UnitsNet.Length.Zero;
                    var supportBeforeCurrent = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) + 1))?.X ?? 1000.Meters();
                    return $"X-Coordinate may not be smaller than {supportBeforeLast} or greater than {supportBeforeCurrent}";
                });
            RuleFor(sup => sup.Width).GreaterThanOrEqualTo(0.Millimeters()).WithMessage("Support Width must be greater than or equal to 0.");
            RuleFor(sup => sup.Width).Must((sup, width) => {
                    var supportBeforeLast = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) - 1))?.X ?? UnitsNet.Length.Zero;
                    // Unlike the X rule, the last support falls back to its own X. For example,
                    // with the previous support at 5 m and the last at 8 m, the limit is (8 − 5) /
                    // 2 = 1.5 m.
                    var supportBeforeCurrent = (spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) + 1))?.X ?? spanService.Supports.Last().X);
                    // Half the distance between the neighbours, so neighbours at 2 m and 6 m allow
                    // at most 2000 mm.
                    var widthLimit = (supportBeforeCurrent - supportBeforeLast) / 2;
                    return width <= widthLimit;
                }).WithMessage((sup, x) => {
                    var supportBeforeLast = spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) - 1))?.X ?? UnitsNet.Length.Zero;
                    var supportBeforeCurrent = (spanService.Supports.ElementAtOrDefault((spanService.Supports.IndexOf(sup.Support) + 1))?.X ?? spanService.Supports.Last().X);
                    var widthLimit = (supportBeforeCurrent - supportBeforeLast) / 2;
                    return $"Support Width must be less than or equal to {widthLimit.ToUnit(UnitsNet.Units.LengthUnit.Millimeter)}";
                });
            RuleFor(sup => sup.TranslationalStiffness).GreaterThanOrEqualTo(UnitsNet.ForcePerLength.Zero).WithMessage("Translational Stiffness may not be negative.");
            RuleFor(sup => sup.RotationalStiffness).GreaterThanOrEqualTo(UnitsNet.RotationalStiffness.Zero).WithMessage("Rotational Stiffness may not be negative.");
            // The factor is a fraction shown as a percentage, so 1 means 100 %. Zero is rejected
            // and 2 is accepted.
            RuleFor(sup => sup.MomentRedistributionFactor).Must(factor => factor > 0 && factor <= 2).WithMessage("Support Moment must be above 0 % and at most 200 %.");
        }
    }
}
