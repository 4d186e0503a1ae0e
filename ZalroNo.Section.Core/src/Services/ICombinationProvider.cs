/*
 * Publishes three immutable lists: equation rows, envelope combination rows and load combinations.
 * Each comes as a stream paired with a current value, for callers that read it without waiting.
 */
using System;
using System.Collections.Immutable;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

public interface ICombinationProvider {
    IObservable<ImmutableList<EquationRow>> EquationRows { get; }

    ImmutableList<EquationRow> CurrentEquationRows { get; }

    IObservable<ImmutableList<EnvelopeCombinationRow>> Envelopes { get; }

    ImmutableList<EnvelopeCombinationRow> CurrentEnvelopes { get; }

    IObservable<ImmutableList<LoadCombinationState>> Combos { get; }

    ImmutableList<LoadCombinationState> CurrentCombos { get; }
}
