namespace ZalroNo.Section.WPF.Themes
{
    /// <summary>The one in-content nesting-indent step a deeper group, summary caption, or
    /// row interior is set in, in logical pixels. Every in-content nested step uses this
    /// value, so none carries its own literal.</summary>
    public static class NestingIndent
    {
        /// <summary>
        /// Changing this value moves every nested group, summary caption and row interior together.
        /// </summary>
        public const double Step = 16d;
    }
}
