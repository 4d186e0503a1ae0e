/*
 * Models how a session began as a closed set of record kinds, each giving a user-facing label,
 * with most of the wording kept in SessionOriginCopy.
 */
namespace ZalroNo.Section.Core.State;

public abstract record SessionOrigin
{
    public abstract string Label { get; }

    /// <summary>
    /// Private, so only the nested records can derive from it, which keeps the set of origins
    /// closed.
    /// </summary>
    private SessionOrigin()
    {
    }

    public sealed record NewProject : SessionOrigin
    {
        public override string Label => "New project";
    }

    public sealed record RecoveredSession : SessionOrigin
    {
        public override string Label
            => SessionOriginCopy.RecoveredSession;
    }

    public sealed record OpenedFile(string FileName) : SessionOrigin
    {
        public override string Label
            => SessionOriginCopy.OpenedFile(FileName);
    }
}

public static class SessionOriginCopy
{
    public const string NewProject = "New project";
    public const string RecoveredSession = "Recovered unsaved work";
    /// <summary>
    /// For example, "plan.sec" gives "Opened plan.sec".
    /// </summary>
    public static string OpenedFile(string fileName)
        => $"Opened {fileName}";
}
