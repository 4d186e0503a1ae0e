namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// One selectable edition of a national annex, for the annex version picker.
/// </summary>
/// <param name="VersionCode">The annex edition's designation.</param>
/// <param name="DisplayName">The annex's own name.</param>
/// <param name="Regulation">The code regulating its standard.</param>
/// <param name="IsDefault">True for the default edition.</param>
public record NationalAnnexVersionOption(
    string VersionCode,
    string DisplayName,
    string Regulation,
    bool IsDefault = false)
{
    /// <summary>
    /// What the picker shows for this edition.
    /// </summary>
    public string PickerLabel => NationalAnnexEditionCopy.PickerLabel(this);
}
