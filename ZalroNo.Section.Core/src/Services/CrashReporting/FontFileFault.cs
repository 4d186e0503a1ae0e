using System.IO;

namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// Recognises the faults that mean a FONT FILE could not be read, rather than anything in this
/// process going wrong: an I/O, access or format failure raised by the DirectWrite font pipeline
/// anywhere in the exception chain.
/// </summary>
public static class FontFileFault
{
    // Source reported by exceptions raised from the DirectWrite font pipeline.
    private const string DirectWrite = "DirectWriteForwarder";

    /// <summary>
    /// Whether <paramref name="exception"/> — or anything in its chain — reports a failure of the
    /// DirectWrite font pipeline.
    /// </summary>
    public static bool Explains(Exception exception)
    {
        // Only the InnerException chain is walked, so of an AggregateException only its first
        // inner exception is examined.
        for (Exception? e = exception; e is not null; e = e.InnerException)
        {
            // Source must match exactly. Derived types count, so a FileNotFoundException qualifies
            // as an IOException.
            if (e.Source == DirectWrite && e is IOException or UnauthorizedAccessException or FormatException)
                return true;
        }

        return false;
    }
}
