namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// The named route a command took, for inspection of what actually went
/// off. Contract tests read it to prove a command reached the timeline
/// and not the clean-shell branch above it — a command that fails with
/// nothing to do is otherwise indistinguishable from one that never fired.
/// </summary>
public enum HistoryRoute
{
    /// <summary>
    /// Command is the first member, so a route that was never set reads as Command.
    /// </summary>
    Command,
    Timeline,
}
