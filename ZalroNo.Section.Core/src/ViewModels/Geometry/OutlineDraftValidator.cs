using FluentValidation;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The outline's two rules, in the order the user should meet them: every
/// corner has both coordinates, then the stated corners make a boundary. Each
/// is read off the state.
/// </summary>
public sealed class OutlineDraftValidator : AbstractValidator<OutlineDraft>
{
    public OutlineDraftValidator()
    {
        RuleFor(draft => draft)
            .Must(draft => draft.EveryCornerIsStated)
            .WithMessage("Give every point both coordinates.");

        // This rule passes while any cell is empty, so the user meets only the first message until
        // the table is full. A null reason shows as an empty message.
        RuleFor(draft => draft)
            .Must(draft => !draft.EveryCornerIsStated || draft.Refusal == BoundaryRingRefusal.None)
            .WithMessage(draft => StatedBoundaryCopy.WhyNotABoundary(draft.Refusal) ?? string.Empty);
    }
}
