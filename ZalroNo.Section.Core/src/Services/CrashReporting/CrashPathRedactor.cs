using System.Text.RegularExpressions;

namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// Strips the device owner's Windows username from crash-report text before it is stored.
/// Exception messages and stack-trace frames routinely carry absolute paths — the DWG being
/// imported, a plugin under <c>%LocalAppData%</c>, a log file — and a persisted record must not
/// leak the Windows account name of whoever opened that file.
///
/// Relative paths and everything outside the profile directory are left intact, so a trace still
/// names where a frame came from.
/// </summary>
public static partial class CrashPathRedactor
{
    public const string UserPlaceholder = "%USER%";

    // A user-profile root plus the account segment: any character that is legal in a Windows
    // profile name, while still stopping at a quote, angle bracket or line break, so the match
    // never swallows text that happens to follow on the same line.
    [GeneratedRegex(@"[A-Za-z]:\\Users\\[^\\/:*?""<>|\r\n]+\\", RegexOptions.IgnoreCase)]
    private static partial Regex UserProfilePathRegex();

    /// <summary>
    /// Returns <paramref name="text"/> with every user-profile path reduced to the placeholder,
    /// e.g. <c>C:\Users\alice\AppData\Local</c> becomes <c>%USER%\AppData\Local</c>. Empty input
    /// returns empty; output is never null.
    /// </summary>
    public static string Redact(string text)
    {
        // Null and empty input both yield an empty string, so callers never need a null check.
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        try
        {
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // Replace the current profile path first, since it need not live under
            // "C:\Users\"; the regex then covers any other profile path in the text.
            string withKnownName = string.IsNullOrEmpty(userProfile)
                ? text
                : text.Replace(userProfile, UserPlaceholder, StringComparison.OrdinalIgnoreCase);

            // Covers profiles other than the current one and drops the drive letter along with the
            // account name, e.g. "D:\Users\bob\Plans\a.dwg" becomes "%USER%\Plans\a.dwg".
            return UserProfilePathRegex().Replace(withKnownName, UserPlaceholder + @"\");
        }
        catch
        {
            // Any failure yields an empty string, never the unredacted input, so a failure here
            // cannot put an account name on disk.
            return string.Empty;
        }
    }
}
