namespace ZalroNo.Section.Core.State;

/// <summary>
/// The words one refused grid cell edit is told in, for the
/// editors that take typed numbers into section data.
/// </summary>
public static class TypedNumberCopy
{
    /// <summary>
    /// Why a grid cell edit was refused because the text typed
    /// was not a number, for the window bar.
    /// </summary>
    public static string RefusedCellText(string? typed) =>
        string.IsNullOrWhiteSpace(typed)
            ? "This cell needs a number, so it keeps its value: type one such as 12.5 or 12,5."
            : $"Section cannot read \"{typed.Trim()}\" as a number, so the cell keeps its value: type one such as 12.5 or 12,5.";

    /// <summary>
    /// Why a grid cell edit was refused because the text typed
    /// was not a bar size, stated against a size the bar already
    /// holds rather than parsed again.
    /// </summary>
    public static string RefusedDiameterText(string? typed, string kept) =>
        string.IsNullOrWhiteSpace(typed)
            ? $"A bar needs a diameter, so it keeps Ø{kept}: type a size such as 16."
            : $"Section cannot read \"{typed.Trim()}\" as a bar diameter, so the bar keeps Ø{kept}: type a size above 0, such as 16.";
}
