/*
 * Describes why a solve failed, as one of two nested records that each return their Why text as
 * Reason.
 */
namespace ZalroNo.Section.Member;

public abstract record SolveFailure
{
    public abstract string Reason { get; }

    /// <summary>
    /// The private constructor lets only the nested records derive, so no other failure kinds can
    /// exist.
    /// </summary>
    private SolveFailure() { }

    public sealed record NoEquilibrium(string Why) : SolveFailure
    {
        public override string Reason => Why;
    }

    public sealed record Fault(string Why) : SolveFailure
    {
        public override string Reason => Why;
    }
}
