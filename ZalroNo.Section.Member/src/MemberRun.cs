using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

public abstract record MemberRun<TState>
{
    /// <summary>
    /// Private, so Ran and NotRun are the only possible outcomes.
    /// </summary>
    private MemberRun() { }

    public sealed record Ran(MemberResult<TState> Result) : MemberRun<TState>;

    public sealed record NotRun(ImmutableArray<string> Reasons) : MemberRun<TState> {

        /// <summary>
        /// Ageing refusal carried with the member, if any.
        /// </summary>
        public RefusedAgeing? Ageing {get;init;}
    }
}
