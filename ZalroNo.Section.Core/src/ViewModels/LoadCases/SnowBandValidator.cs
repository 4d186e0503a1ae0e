using FluentValidation;

using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The two facts about a Snow action that the rule reads — nothing more, so the rule has no other
/// model type to depend on.
/// </summary>
public readonly record struct SnowBandValidationInput(LoadAction Action, string CountryCode);

/// <summary>
/// The single invariant: when the action is a standard snow band, it must be one the selected
/// country's own annex publishes — see <see cref="SnowClassPicker.PickableFor"/>.
/// </summary>
/// <remarks>
/// The engineer may keep such a band deliberately, hence a Warning, not an Error.
/// </remarks>
public sealed class SnowBandValidator : AbstractValidator<SnowBandValidationInput>
{
    public SnowBandValidator()
    {
        // The rule targets the whole input so the message can read the action.
        RuleFor(x => x)
            .Must(BandIsPickableUnderNa)
            .WithSeverity(Severity.Warning)
            .WithMessage(x => x.Action is LoadAction.Snow snow
                ? SnowBandCopy.NotStandardForNationalAnnex(LoadActionDisplay.SnowClassShortName(snow.Class))
                : "");
    }

    /// <summary>
    /// Any non-snow action passes. A snow action passes only if its class is in the country's
    /// pickable set.
    /// </summary>
    private static bool BandIsPickableUnderNa(SnowBandValidationInput input) =>
        input.Action is not LoadAction.Snow snow ||
        SnowClassPicker.PickableFor(input.CountryCode).Contains(snow.Class);
}
