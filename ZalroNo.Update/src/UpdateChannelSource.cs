namespace ZalroNo.Update;

/// <summary>
/// The codebase's shared answer to which channel updates are checked against.
/// </summary>
public sealed class UpdateChannelSource
{
    private UpdateChannel? _override;

    /// <summary>
    /// The channel to check against, or <c>null</c> to keep the installation's own channel.
    /// </summary>
    /// <remarks>
    /// Read with a volatile read, since it may be set and read on different threads.
    /// </remarks>
    public UpdateChannel? Override => Volatile.Read(in _override);

    /// <summary>
    /// Raised from <see cref="SetOverride"/> when the channel actually changes.
    /// </summary>
    internal event Action? Changed;

    /// <summary>
    /// Changes the channel and raises <see cref="Changed"/> when it differs from the previous one.
    /// </summary>
    public void SetOverride(UpdateChannel channel)
    {
        // Exchange returns the previous channel, and record inequality compares by value. Among
        // concurrent setters, only one that actually replaced a different channel raises Changed,
        // on its own thread.
        if (Interlocked.Exchange(ref _override, channel) != channel)
        {
            Changed?.Invoke();
        }
    }
}
