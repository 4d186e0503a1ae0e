namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// The sentences FireBeamTable writes into its step explanations, gathered here so the surrounding
/// rule logic reads without them.
/// </summary>
public static class FireBeamTableCopy
{
    /// <summary>The explanation for a value interpolated between columns <paramref name="lower"/> and <paramref name="upper"/>.</summary>
    public static string Interpolated(int lower, int upper) => $"Linear between columns {lower} and {upper}.";

    /// <summary>The table's own reading for a width the table gives directly.</summary>
    public static string ReadInColumn(int column) => $"Column {column}.";

    /// <summary>The reading once the width reaches the last column's smallest width.</summary>
    public static string AtOrAboveLastColumn(int column) => $"Column {column}: the width is at or above its $b_{{min}}$.";
}
