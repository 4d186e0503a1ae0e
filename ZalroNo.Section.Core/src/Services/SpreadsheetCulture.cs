using System.Globalization;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Process-wide regional format for spreadsheet reads and writes, captured once and read wherever
/// spreadsheet data is crossed.
/// </summary>
public static class SpreadsheetCulture
{
    /// <summary>The regional format every spreadsheet read and write runs under.</summary>
    public static CultureInfo Current { get; private set; } = CultureInfo.CurrentCulture;

    /// <summary>Captures the spreadsheet regional format for the whole process.</summary>
    public static void Capture(CultureInfo regionalFormat) =>
        Current = regionalFormat ?? throw new ArgumentNullException(nameof(regionalFormat));
}
