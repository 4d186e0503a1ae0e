namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// User-facing wording about which actions the transfer stage's checks include.
/// </summary>
public static class TransferLoadingCopy {

    /// <summary>
    /// Shown when no load combination is designated as acting at transfer: the stage is verified
    /// under the prestress alone.
    /// </summary>
    public const string PrestressAlone =
        "No load combination is designated as acting at transfer, so the transfer stage is verified "
        + "under the prestress alone.";

    /// <summary>
    /// Shown when the designated transfer combination no longer exists in the project.
    /// </summary>
    public const string DesignatedCombinationMissing =
        "The load combination designated as acting at transfer is no longer in this project, so the "
        + "transfer stage is verified under the prestress alone. Designate a transfer combination "
        + "again on the Prestressing page to include its actions.";

    /// <summary>Names the designated combination whose actions are applied with the prestress at transfer.</summary>
    public static string FromCombination(string combinationName) =>
        "The actions of load combination '" + combinationName
        + "' are applied with the prestress at transfer.";
}
