namespace ZalroNo.Section.Core.Services;

/// <summary>Copy for the design check popup's headings, shared by its tabs.</summary>
public static class DesignCheckPopupCopy {
    /// <summary>
    /// Shared by every tab, so the heading reads the same whichever tab is open.
    /// </summary>
    public const string AppliedForcesAndMoments = "Applied forces and moments";

    /// <summary>The popup's fixed section heading for the rows that are always shown.</summary>
    public const string Inputs = "Inputs";
}
