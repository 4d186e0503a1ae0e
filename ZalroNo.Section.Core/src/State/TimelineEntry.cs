namespace ZalroNo.Section.Core.State;

/// <summary>
/// One node on a session's edit timeline: a position plus what that position holds —
/// the project origin or a recorded edit.
/// </summary>
public abstract record TimelineEntry(int Position)
{
    /// <summary>
    /// Each variant takes its label from what it holds: the session origin or the edit descriptor.
    /// </summary>
    public abstract string Label { get; }

    /// <summary>The origin sits below every edit, at <see cref="TimelineEntry.Position" />0.</summary>
    public sealed record Origin(int Position, SessionOrigin Session) : TimelineEntry(Position)
    {
        public override string Label => Session.Label;
    }

    /// <summary>
    /// An edit the session's stack recorded. <see cref="ChangeCount"/> is the width of
    /// its per-edit changeset slice, or null when it is not known.
    /// </summary>
    public sealed record Edit(int Position, EditDescriptor Descriptor, int? ChangeCount) : TimelineEntry(Position)
    {
        public override string Label => Descriptor.Label;
    }
}
