namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The sentences the Settings dialog shows when a saved default cannot be read by the current build.
/// </summary>
public static class DefaultDesignCodeCopy
{
    /// <summary>
    /// The notice for a saved National Annex this build does not offer, naming the Annex used instead.
    /// </summary>
    public static string UnreadableAnnexPreference(string rejectedCode, string fallbackAnnexName)
        => $"Your saved National Annex for new projects ('{rejectedCode}') is not one this build offers. "
         + $"New projects start on {fallbackAnnexName} instead.";

    /// <summary>
    /// The same notice as <see cref="UnreadableAnnexPreference"/>, for the National Annex edition.
    /// </summary>
    public static string UnreadableAnnexEditionPreference(string rejectedCode, string fallbackAnnexEditionName)
        => $"Your saved National Annex edition for new projects ('{rejectedCode}') is not one this build offers. "
         + $"New projects start on {fallbackAnnexEditionName} instead.";

    /// <summary>
    /// The same notice for a saved Eurocode edition this build does not offer.
    /// </summary>
    public static string UnreadableEditionPreference(string rejectedCode, string fallbackEditionName)
        => $"Your saved Eurocode edition for new projects ('{rejectedCode}') is not one this build offers. "
         + $"New projects start on {fallbackEditionName} instead.";
}
