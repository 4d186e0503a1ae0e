using System.Reactive.Linq;

namespace ZalroNo.Desktop.Reactive;

/// <summary>
/// A reactive input's current value, as a typed presence.
/// </summary>
/// <remarks>
/// A lifted observable is silent before its first value, so without a wrapper
/// <c>WithLatest</c> has nothing to pair. <c>Computed&lt;T&gt;</c> makes the silence a
/// value: <see cref="Empty"/> is an answer that hasn't arrived, and
/// <see cref="InFlight"/> marks the background compute a kept answer is standing on.
/// </remarks>
public sealed record Computed<T>(Outcome<T> Outcome, bool InFlight)
{
    /// <summary>
    /// The completed value, only when it succeeded and no recompute is in flight;
    /// otherwise the default value.
    /// </summary>
    public T? Answer => !InFlight && Outcome is Outcome<T>.Success s
        ? s.Value
        : default;

    /// <summary>
    /// The last successful value for display, whether or not a recompute is still
    /// in flight behind it; otherwise the default value.
    /// </summary>
    public T? Ghost => Outcome is Outcome<T>.Success s ? s.Value : default;

    /// <summary>The failure's message, when the computation errored.</summary>
    public string? Error => (Outcome as Outcome<T>.Failed)?.Message;

    /// <summary>
    /// A completed computed result.
    /// </summary>
    public static Computed<T> Success(T value) => new(new Outcome<T>.Success(value), InFlight: false);

    /// <summary>Nothing has arrived yet.</summary>
    public static Computed<T> Empty { get; } = new(Outcome<T>.None, InFlight: false);
}

/// <summary>
/// Lift never emits Empty, a failure, or an in-flight value. Every element it emits has Answer
/// equal to the source value.
/// </summary>
public static class Computed
{
    /// <summary>
    /// Wraps every value of the source as a successful <see cref="Computed{T}"/>;
    /// silent until the source's first value.
    /// </summary>
    public static IObservable<Computed<T>> Lift<T>(IObservable<T> source) => source.Select(Computed<T>.Success);
}
