/*
 * Publishes the analysed section and the prestress artefacts as Computed streams with current
 * values, plus two ULS section streams, one capped, that have no current accessor.
 */
using System;

using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Services;

public interface IConcreteSectionProvider {
    IObservable<Computed<ConcreteSection>> Section { get; }

    Computed<ConcreteSection> CurrentSection { get; }

    IObservable<Computed<PrestressArtifacts>> Prestress { get; }

    Computed<PrestressArtifacts> CurrentPrestress { get; }

    IObservable<Computed<ConcreteSection>> UlsSection { get; }

    IObservable<Computed<ConcreteSection>> CappedUlsSection { get; }
}
