using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Services
{
    /// <summary>
    /// The words the About window says about the app.
    /// </summary>
    internal static class AboutCopy
    {
        /// <summary>
        /// What the app is, in the app's own words.
        /// </summary>
        public const string Description =
            "A structural engineering analysis application for reinforced " +
            "and prestressed concrete section design to Eurocode 2.";

        /// <summary>
        /// The literals join with no separator, so each piece except the last must end in a space.
        /// </summary>
        public const string BetaDisclaimer =
            "This is a beta release. Features may change and results " +
            "should be independently verified.";

        /// <summary>
        /// The version line, with a pre-release remark when the install is on a
        /// pre-release channel.
        /// </summary>
        public static string VersionLine(string version, UpdateChannel? channel) =>
            channel is { IsPreRelease: true }
                ? $"Version {version}, pre-release builds on"
                : $"Version {version}";
    }
}
