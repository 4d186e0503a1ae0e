using ZalroNo.Section.Member;
namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One member's reading at the staging state the analysis grid is open to, or the reason there is none.
/// </summary>
/// <remarks>
/// The variants are why a row doesn't read from two collections that agree by count: a run that is still going, one
/// that was read, and one that has no reading -- with the refused ageing where that is the reason.
/// </remarks>
public abstract record StageGridRun
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the variants in the
    /// switch below are the whole set.
    /// </summary>
    private StageGridRun()
    {
    }

    public sealed record Running() : StageGridRun;

    public sealed record Read(StageGridReading Reading) : StageGridRun;

    public sealed record Unread(RefusedAgeing? Ageing) : StageGridRun;

    public static StageGridRun Of(MemberRunState run) =>
        run switch
        {
            MemberRunState.Running or MemberRunState.Cancelled => new Running(),
            MemberRunState.Ran ran => new Read(StageGridReading.Of(ran.Result)),
            MemberRunState.NotRun notRun => new Unread(notRun.Ageing),
            MemberRunState.Faulted => new Unread(null),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(run),
        };
}
