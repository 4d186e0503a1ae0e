/*
 * Checks the prestressing view model's inputs. Stress, strand area and age at transfer are always
 * checked. The other rules apply only when transfer is by strength, when the system is or is not
 * post-tensioned, when a member-end distance is given, or when losses are entered manually.
 */
using FluentValidation;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public sealed class PrestressingInputValidator : AbstractValidator<PrestressingViewModel> {
    public PrestressingInputValidator() {
        RuleFor(x => x.DefaultInitialStress).GreaterThan(0).WithMessage("Initial stress must be positive");
        RuleFor(x => x.DefaultStrandArea).GreaterThan(0).WithMessage("Strand area must be positive");
        // Strand diameter is checked only when the system is not post-tensioned. Post-tensioned
        // input is checked on duct diameter instead, below.
        RuleFor(x => x.IndividualStrandDiameter)
            .GreaterThan(0).When(x => !x.IsPostTensioned)
            .WithMessage("Strand diameter must be positive");
        RuleFor(x => x.AgeAtTransfer).GreaterThanOrEqualTo(1).WithMessage("Age at transfer must be at least 1 day");
        // When IsTransferByStrength is false, any strength value passes.
        RuleFor(x => x.StrengthAtTransfer)
            .GreaterThanOrEqualTo(1).When(x => x.IsTransferByStrength)
            .WithMessage("Concrete strength at transfer must be at least 1 MPa");
        RuleFor(x => x.DuctDiameter)
            .GreaterThan(0).When(x => x.IsPostTensioned)
            .WithMessage("Duct diameter must be positive for post-tensioned systems");
        // A null distance skips this rule, and zero is accepted.
        RuleFor(x => x.DistanceFromMemberEnd)
            .GreaterThanOrEqualTo(0).When(x => x.DistanceFromMemberEnd.HasValue)
            .WithMessage("Distance from the member end cannot be negative");
        // Both manual losses are checked only in manual-loss mode. Otherwise any negative values
        // left in them pass.
        RuleFor(x => x.ManualElasticLoss)
            .GreaterThanOrEqualTo(0).When(x => x.IsManualLoss)
            .WithMessage("Elastic loss cannot be negative");
        RuleFor(x => x.ManualTimeDependentLoss)
            .GreaterThanOrEqualTo(0).When(x => x.IsManualLoss)
            .WithMessage("Time-dependent loss cannot be negative");
    }

    /// <summary>The message beside the strand table when a post-tensioned system holds no tendon; empty otherwise.</summary>
    public static string CountErrorMessage(TendonSystemKind system, bool hasStrands) =>
        system != TendonSystemKind.PreTensioned && !hasStrands
            ? "A post-tensioned system needs at least one tendon."
            : string.Empty;
}
