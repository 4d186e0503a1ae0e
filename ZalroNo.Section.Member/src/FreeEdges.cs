namespace ZalroNo.Section.Member;

public abstract record FreeEdges
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so NotStated and Stated are the
    /// only cases.
    /// </summary>
    private FreeEdges() { }

    /// <summary>
    /// The user did not state whether edges are free.
    /// </summary>
    public sealed record NotStated : FreeEdges;

    /// <summary>
    /// The edges have already been resolved to free / fixed for this span.
    /// </summary>
    public sealed record Stated(bool Left, bool Right) : FreeEdges;
}
