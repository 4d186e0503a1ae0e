/*
 * Defines the two load combinations as a closed set and maps each one to a subscript, a readable
 * name, a load duration and a phrase for that duration.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public abstract record SurplusCombination
{
    /// <summary>
    /// Private, so only the two nested sealed records can derive, and the switches below, which
    /// have no fallback arm, cover every instance.
    /// </summary>
    private SurplusCombination() { }
    public sealed record Characteristic : SurplusCombination;  // single short-term load
    public sealed record Frequent : SurplusCombination;        // repeated loads

    public string Subscript => this switch { Characteristic => "char", Frequent => "fr" };
    public string Name => this switch { Characteristic => "characteristic combination", Frequent => "frequent combination" };
    public LoadDuration Duration => this switch { Characteristic => new LoadDuration.ShortTerm(), Frequent => new LoadDuration.Repeated() };
    public string DurationName => this switch { Characteristic => "a single short-term load", Frequent => "a repeated load" };
}
