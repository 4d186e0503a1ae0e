/*
 * Broadcasts each loaded or newly created project to subscribers through an Rx subject, which is
 * disposed with the bus.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BeamEC2.Core.Serialization;

namespace BeamEC2.Model.Serialization;

public class ProjectLoadedBus : IDisposable
{
    private readonly Subject<ContinuousBeamProject> _projectLoaded = new();

    /// <summary>
    /// AsObservable hides the subject, so subscribers can only listen. A plain subject does not
    /// replay, so late subscribers miss projects published earlier.
    /// </summary>
    public IObservable<ContinuousBeamProject> ProjectLoaded => _projectLoaded.AsObservable();

    public void Publish(ContinuousBeamProject p) => _projectLoaded.OnNext(p);

    public void Dispose() => _projectLoaded.Dispose();
}
