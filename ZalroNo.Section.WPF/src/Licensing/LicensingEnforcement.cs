using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// Whether licensing is enforced (DC-0339) -- one flag every reader shares.
/// </summary>
/// <remarks>
/// Read <see cref="Enforced"/> at the moment of an answer, never at subscription time: the
/// flag can change after a reader subscribed.
/// </remarks>
public sealed class LicensingEnforcement(bool enforced) : IDisposable
{
    private readonly BehaviorSubject<bool> _enforced = new(enforced);

    public bool Enforced => _enforced.Value;

    /// <summary>
    /// A new subscriber gets the current value first. Repeated calls to TurnOnForThisSession do not
    /// notify again.
    /// </summary>
    public IObservable<bool> Changes => _enforced.DistinctUntilChanged();

    /// <summary>Turns enforcement on for this launch only (DC-0355); nothing is stored.</summary>
    public void TurnOnForThisSession() => _enforced.OnNext(true);

    public void Dispose() => _enforced.Dispose();
}
