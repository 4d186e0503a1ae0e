namespace ZalroNo.Section.WPF.ViewModels
{
    /// The Settings anchor key: the single identifier the home surface's redirect chip
    /// and Settings' own scroll-and-flash arrival cue share. Adding an anchored row is adding an
    /// enum member, not a string literal at a call site.
    public enum SettingsAnchor
    {
        /// The Current Parameters chip's target and the Preferences group's
        /// 'ULS FAILURE CASE LOAD PATH' row.
        UlsFailureLoadPath,
    }
}
