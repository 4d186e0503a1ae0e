/*
 * Demand-gated stream of the computed load case slice, plus its current value.
 */
using System;

using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

public interface ILoadCaseSliceProvider : IDemandGated {
    IObservable<Computed<LoadCaseSlice>> Slice { get; }

    Computed<LoadCaseSlice> CurrentSlice { get; }
}
