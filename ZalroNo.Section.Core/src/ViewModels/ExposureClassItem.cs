using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// View model for exposure class selection in dropdowns.
/// </summary>
/// <param name="Class">The exposure class.</param>
/// <param name="Code">The short code for display (e.g., "XC1", "XS3").</param>
/// <param name="Description">The full description of the exposure class.</param>
/// <param name="Category">The category code (XC, XD, XS, XF, XA) to determine if punch height is needed.</param>
public record ExposureClassItem(
    ExposureClass Class,
    string Code,
    string Description,
    string Category)
{
    /// <summary>
    /// The text shown in environment pickers.
    /// </summary>
    public string DisplayText => Code + " - " + Description;
};
