namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// What tells at a glance. Six cases, exhaustive where used. Colour is not the whole signal:
/// every case needs a distinguishing shape.
/// </summary>
public abstract record StatusMark
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so these six cases are the
    /// whole set.
    /// </summary>
    private StatusMark() { }

    public sealed record None : StatusMark;
    public sealed record Pass : StatusMark;
    public sealed record Fail : StatusMark;
    public sealed record Information : StatusMark;
    public sealed record NotRun : StatusMark;
    public sealed record Calculating : StatusMark;
}
