namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The copy a picker shows when edits are off.
/// </summary>
public static class ReadOnlyCopy
{
    /// <summary>What a paid line's off case says.</summary>
    public const string ALicenseIsNeededToEdit = "A license is needed to edit.";

    /// <summary>What an ended trial says.</summary>
    public const string TrialEnded = "The trial on this computer has ended. Projects still open and export; a license is needed to edit.";

    /// <summary>The consequence beneath the link, which names the request rather than promising its outcome.</summary>
    public const string ARequestReachesTheVendor = "A request reaches ZalroNo at once, with this computer's trial dates.";

    /// <summary>The all-seats-taken copy; the seat count comes from the caller.</summary>
    public static string AllSeatsAreInUse(int seats) =>
        $"All {seats} seats are in use. Help > License names who holds them.";
}
