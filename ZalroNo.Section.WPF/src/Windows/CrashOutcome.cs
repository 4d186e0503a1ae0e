namespace ZalroNo.Section.WPF.Windows
{
    /// <summary>What the viewer's button click should do once the modal closes.</summary>
    public enum CrashOutcome
    {
        /// Nothing: a headless viewer or one no owner runs.
        Terminal,
        /// The owner stays running.
        Recovered,
    }
}
