namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>User-facing wording shared by the design-force rows.</summary>
public static class DesignForceRowCopy
{
    /// <summary>
    /// Fixed wording without the limit, for cells too narrow for the full message.
    /// </summary>
    public const string TooManyLoadsToExpandShort = "Too many loads";

    public static string TooManyLoadsToExpand(int limit) => $"Too many loads to expand (limit {limit})";
}
