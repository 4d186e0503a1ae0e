using ZalroNo.Desktop.Reactive;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Projections over a <see cref="Computed{T}"/>'s outcome, preserving its
/// busy flag.
/// </summary>
public static class ComputedExtensions
{
    /// <summary>
    /// The same outcome, projected; the in-flight flag of the source carries through.
    /// </summary>
    public static Computed<TOut> Map<TIn, TOut>(this Computed<TIn> source, Func<TIn, TOut> selector)
    {
        // The selector runs only on Success, and a Failed message is passed through unchanged. The
        // switch has no default arm, so an unlisted outcome type throws at runtime.
        Outcome<TOut> outcome = source.Outcome switch
        {
            Outcome<TIn>.Success success => new Outcome<TOut>.Success(selector(success.Value)),
            Outcome<TIn>.Failed failed => new Outcome<TOut>.Failed(failed.Message),
            Outcome<TIn>.NeverComputed => Outcome<TOut>.None
        };
        return new Computed<TOut>(outcome, source.InFlight);
    }
}
