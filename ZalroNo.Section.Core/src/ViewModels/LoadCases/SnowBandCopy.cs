namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The validation message shared by the load dialog and the load-case tree.
/// </summary>
public static class SnowBandCopy
{
    /// <summary>
    /// The name is quoted as given; the validator passes the snow class's short name.
    /// </summary>
    public static string NotStandardForNationalAnnex(string bandName) =>
        $"'{bandName}' is not a standard snow band for the current National Annex. Re-select a band, or keep it if intentional.";
}
