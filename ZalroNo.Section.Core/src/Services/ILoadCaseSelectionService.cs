using System;
using ZalroNo.Section.Core.State;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Holds the load case selection state that drives the equation rows, envelope rows,
/// combination chips and the 3D axial load target dot.
/// </summary>
public interface ILoadCaseSelectionService {
    /// <summary>
    /// The same combos as ICombinationProvider, plus the one selected case, each as a stream and a
    /// current value.
    /// </summary>
    IObservable<ImmutableList<LoadCombinationState>> Combos { get; }

    ImmutableList<LoadCombinationState> CurrentCombos { get; }

    IObservable<LoadCombinationState> SelectedLoadCase { get; }

    LoadCombinationState CurrentSelectedLoadCase { get; }
}
