using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Observable row-state subject wrapper: holds a current value and pushes new
/// values to subscribers.
/// </summary>
/// <typeparam name="T">The row state type.</typeparam>
public sealed class RowSource<T> : IObservable<T>
{
    /// <summary>
    /// BehaviorSubject replays the latest value to each new subscriber before later emits.
    /// </summary>
    private readonly BehaviorSubject<T> _subject;

    /// <summary>Seeds the subject with <paramref name="initial"/>.</summary>
    public RowSource(T initial)
    {
        // The subject is seeded so that Value is defined before any Emit.
        _subject = new BehaviorSubject<T>(initial);
    }

    /// <summary>Current value.</summary>
    public T Value => _subject.Value;

    /// <summary>Pushes a new value to subscribers.</summary>
    public void Emit(T value) => _subject.OnNext(value);

    /// <inheritdoc />
    public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
}
