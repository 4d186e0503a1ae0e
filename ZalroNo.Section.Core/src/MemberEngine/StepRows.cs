/*
 * A closed set of step-row choices: every row, or two kinds that carry link trial levers.
 */
namespace ZalroNo.Section.Core.MemberEngine;

internal abstract record StepRows
{
    private StepRows() { }

    public sealed record Every : StepRows;
    public sealed record TheLinksResist(LinkTrialLevers Levers) : StepRows;
    public sealed record EveryOnTheTrials(LinkTrialLevers Levers) : StepRows;

    /// <summary>
    /// Every yields null; both lever-carrying cases return their levers.
    /// </summary>
    public LinkTrialLevers? Shared
       => this switch
       {
           Every _ => null,
           TheLinksResist s => s.Levers,
           EveryOnTheTrials s => s.Levers,
       };
}
