/*
 * Streams the NMMPoint list and exposes its latest value, without a Computed wrapper.
 */
using System;
using System.Collections.Immutable;

using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.Services;

public interface INMMPointProvider {
    IObservable<ImmutableList<NMMPoint>> Points { get; }

    ImmutableList<NMMPoint> CurrentPoints { get; }
}
