/*
 * Defines the validation rules for a shear group view model's pending values: coordinates within
 * the beam length and in order, no overlap with other groups of the selected option, and a
 * positive diameter below a quarter of the spacing. Paired rules state one condition from each
 * side so the error appears on both fields.
 */
using System.Linq;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.Service;
using FluentValidation;
using FluentValidation.Results;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class ShearReinforcementValidator : AbstractValidator<ShearReinforcementGroupViewModel>
{
    public ShearReinforcementValidator(ReinforcementService reinforcementOptionService, ModelService modelService)
    {
        RuleFor(x => x.X0)
            .GreaterThanOrEqualTo(Length.Zero)
            .WithMessage("X-coordinate must be non-negative.");
        RuleFor(x => x.X0)
            .LessThan(x => x.X1)
            .WithMessage("X0 must be smaller than X1.");
        RuleFor(x => x.X1)
            .Must(x1 => x1 <= modelService.BeamModel.Length)
            .WithMessage("X-coordinate must be smaller than the beam length.");
        RuleFor(x => x.X1)
            .GreaterThan(x => x.X0)
            .WithMessage("X1 must be greater than X0.");
        RefuseOverlap(RuleFor(x => x.X0), modelService);
        RefuseOverlap(RuleFor(x => x.X1), modelService);
        RuleFor(x => x.Diameter)
            .GreaterThan(Length.Zero)
            .WithMessage("Diameter must be positive.");
        // With a 200 mm spacing, the diameter must stay below 50 mm.
        RuleFor(x => x.Diameter)
            .LessThan(x => 0.25 * x.Spacing)
            .WithMessage("Diameter must be smaller than the spacing divided by four.");
        RuleFor(x => x.Spacing)
            .GreaterThan(x => 4 * x.Diameter)
            .WithMessage("Bar Spacing must be greater than four times the diameter.");
    }

    private static ShearReinforcementGroup? CollidingGroup(ShearReinforcementGroupViewModel vm,
        ModelService modelService)
    {
        // Reversed or equal coordinates are left to the ordering rules, and having no selected
        // option means there is nothing to collide with. The group's own Id is passed along with
        // the range.
        return vm.X0 >= vm.X1
            ? null
            : modelService.BeamModel.ShearReinforcementOption?
                .FindOverlappingGroup(vm.ShearReinforcementGroup.Id, vm.X0, vm.X1);
    }

    private static void RefuseOverlap(IRuleBuilderInitial<ShearReinforcementGroupViewModel, Length> rule,
        ModelService modelService)
    {
        rule
            .Must((vm, _, context) =>
            {
                var collidingGroup = CollidingGroup(vm, modelService);
                if (collidingGroup is null) return true;
                // The colliding group's description fills the {Overlap} placeholder of the
                // message.
                context.MessageFormatter.AppendArgument("Overlap", OverlapMessage(collidingGroup));
                return false;
            })
            .WithMessage("{Overlap}");
    }

    private static string OverlapMessage(ShearReinforcementGroup collidingGroup)
    {
        // Millimetres are grouped by thousands with the current culture's separator, so 1500 mm
        // may show as 1,500.
        return
            $"Overlaps the group from {collidingGroup.X0.Millimeters:#,##0} to {collidingGroup.X1.Millimeters:#,##0} mm.";
    }
}
