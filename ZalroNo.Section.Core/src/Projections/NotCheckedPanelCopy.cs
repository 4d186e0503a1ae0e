namespace ZalroNo.Section.Core.Projections;

/// <summary>The words of the not-checked panel, each written once.</summary>
public static class NotCheckedPanelCopy
{
    /// <summary>The detail of a check listed under the not-yet-implemented group: its own detail, or the group's sentence.</summary>
    public static string UnderNotYetImplementedGroup(string? detail) =>
        string.IsNullOrWhiteSpace(detail)
            ? "This check is not implemented yet for this member type."
            : detail;

    /// <summary>A check's name qualified by a clause, e.g. "Crack width (information only: …)".</summary>
    public static string Qualified(string displayName, string qualifier) => $"{displayName} ({qualifier})";

    /// <summary>"1 check", "3 checks".</summary>
    public static string CheckCount(int count) => count == 1 ? "1 check" : $"{count} checks";
}
