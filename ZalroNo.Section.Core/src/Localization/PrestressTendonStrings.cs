namespace ZalroNo.Section.Core.Localization;

/// <summary>
/// The singular names the prestress pages use for one tendon and for one layer of them.
/// </summary>
public static class PrestressTendonStrings
{
    /// <summary>
    /// The ordinal is printed as passed, with no offset added.
    /// </summary>
    public static string Tendon(int ordinal) => $"Tendon {ordinal}";

    public static string Layer(int ordinal) => $"Layer {ordinal}";
}
