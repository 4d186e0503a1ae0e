using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The exposure a precast element is worked to.
/// </summary>
/// <remarks>
/// Two halves, asked for separately:
/// <list type="bullet">
/// <item><see cref="Class"/> — Eurocode 2's exposure class.</item>
/// <item><see cref="MaxCrackWidth"/> — the limit the cracking is designed to: either the
/// one the annex derives, or one that is stated.</item>
/// </list>
/// </remarks>
public sealed record PrecastExposure
{
    /// <summary>
    /// Over writes this class onto the profile whichever crack-width half is chosen.
    /// </summary>
    public required ExposureClass Class { get; init; }

    /// <summary>
    /// FromTheAnnex turns the profile automatic and clears any manual width. Stated turns it manual
    /// with its own width. Over has no other arm, so any other kind throws
    /// SwitchExpressionException.
    /// </summary>
    public required PrecastMaxCrackWidth MaxCrackWidth { get; init; }

    /// <summary>
    /// Both halves stated on a profile, the rest of the profile kept as it is.
    /// </summary>
    public ExposureClassParametersState Over(ExposureClassParametersState profile) =>
        MaxCrackWidth switch
        {
            PrecastMaxCrackWidth.FromTheAnnex => profile with
            {
                ExposureClass = Class,
                IsAutomatic = true,
                ManualMaxCrackWidth_mm = null
            },
            PrecastMaxCrackWidth.Stated stated => profile with
            {
                ExposureClass = Class,
                IsAutomatic = false,
                ManualMaxCrackWidth_mm = stated.Width_mm
            }
        };

    /// <summary>
    /// The exposure class of an empty profile, with the crack width the annex derives.
    /// </summary>
    public static PrecastExposure OfAProfile { get; } = new()
    {
        Class = ExposureClassParametersState.Empty.ExposureClass,
        MaxCrackWidth = new PrecastMaxCrackWidth.FromTheAnnex()
    };
}
