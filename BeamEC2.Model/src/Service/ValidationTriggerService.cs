/*
 * Lets any component request validation by pushing a Unit signal to current subscribers.
 */
using System.Reactive;
using System.Reactive.Subjects;

namespace BeamEC2.Model.Service;

public class ValidationTriggerService
{
    private readonly Subject<Unit> _validationRequested = new();
    public IObservable<Unit> ValidationRequested => _validationRequested;

    public void TriggerValidation() => _validationRequested.OnNext(Unit.Default);
}
