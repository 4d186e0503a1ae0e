using System;
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

public abstract record FrequentDeflection
{
    /// <summary>
    /// The private constructor limits the cases to Computed, NoFrequentCombination and NotComputed.
    /// </summary>
    private FrequentDeflection() { }

    /// <summary>
    /// Records which leading load produced the result, alongside the same three parts as
    /// DeflectionUnder.
    /// </summary>
    public sealed record Computed(Guid LeadingLoadId, CalcValue<Length> Total, CalcValue<Length> Sustained, CalcValue<Length> Surplus) : FrequentDeflection;

    /// <summary>No frequent actions exist on any of the section's segments.</summary>
    public sealed record NoFrequentCombination : FrequentDeflection;

    /// <summary>Frequent leading actions exist but can't be solved cleanly.</summary>
    public sealed record NotComputed(ImmutableArray<double> UnsolvedSections_m) : FrequentDeflection;
}
