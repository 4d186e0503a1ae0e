using System.Collections.Concurrent;

using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Whether a precast element's workspaces came back with the restored session.
/// </summary>
public abstract record PrecastElementOnRestart
{
    /// <summary>
    /// The private constructor keeps these three nested records the only possible cases.
    /// </summary>
    private PrecastElementOnRestart()
    {
    }

    public sealed record NotOpen : PrecastElementOnRestart;

    public sealed record KeptOpen : PrecastElementOnRestart;

    public sealed record Closed(ResumedPrecastElement Reopen) : PrecastElementOnRestart;
}
