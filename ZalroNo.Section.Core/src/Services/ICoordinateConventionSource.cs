/*
 * Holds the active coordinate convention, which is set here and can be observed as it changes.
 */
using System;

namespace ZalroNo.Section.Core.Services;

public interface ICoordinateConventionSource {
    CoordinateConvention Current { get; }

    IObservable<CoordinateConvention> ConventionChanged { get; }

    void SetConvention(CoordinateConvention convention);
}
