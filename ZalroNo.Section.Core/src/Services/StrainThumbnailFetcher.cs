using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Visualization.StrainThumbnail;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Turns thumbnail requests into a stream of slots: reserved, drawn or empty.
/// </summary>
/// <remarks>
/// A repeated request does nothing. Reads run off the calling thread, after
/// <see cref="Debounce"/> on the clock handed in. A read that fails leaves an empty slot.
/// </remarks>
public sealed partial class StrainThumbnailFetcher : IDisposable
{
    /// <summary>
    /// One request for a picture. The reader rides along with the key, so it is checked again
    /// when the request is read rather than stored apart from it.
    /// </summary>
    private abstract record ThumbnailRequest
    {
        /// <summary>
        /// Only the nested records can derive, so the switch in Slots covers every case.
        /// </summary>
        private ThumbnailRequest() { }

        /// <summary>Nothing drawn to ask about; the spot is held.</summary>
        public sealed record Pending : ThumbnailRequest
        {
            public static readonly Pending Instance = new();
        }

        /// <summary>
        /// The picture for one key, read through the reader, straight from its cache when it is
        /// already there.
        /// </summary>
        public sealed record Envelope(EnvelopeStrainProfileReader? Reader, EnvelopeReplayKey? Key) : ThumbnailRequest;

        /// <summary>
        /// A picture from a render. It is read at once when it has <i>been</i> drawn, and otherwise
        /// after the debounce; a read that found nothing is a picture that is simply not drawn.
        /// </summary>
        public sealed record Deferred(DeferredStrainThumbnail? Thumbnail) : ThumbnailRequest;
    }

    /// <summary>
    /// How long a request has to hold still before its picture is read.
    /// </summary>
    public static readonly TimeSpan Debounce = TimeSpan.FromMilliseconds(60);

    private readonly Subject<ThumbnailRequest> _requests = new();
    /// <summary>
    /// New subscribers get the latest slot, which is empty before any request.
    /// </summary>
    private readonly BehaviorSubject<StrainThumbnailSlot> _slot = new(StrainThumbnailSlot.Empty.Instance);
    private readonly CompositeDisposable _disposables = [];
    private readonly CancellationTokenSource _warming = new();

    private ThumbnailRequest? _current;
    private object? _warmedCurve;

    public IObservable<StrainThumbnailSlot> Thumbnail => _slot;

    public void Request(
            EnvelopeStrainProfileReader? reader,
            EnvelopeReplayKey? key,
            IReadOnlyList<EnvelopeCurvePoint>? curve = null
    )
    {
        if (reader is not null && key is not null && curve is not null)
            WarmCurve(reader, curve, key);
        // A missing reader or key asks for the empty slot.
        Ask(reader is null || key is null ? null : new ThumbnailRequest.Envelope(reader, key));
    }

    public void Request(DeferredStrainThumbnail thumbnail) => Ask(new ThumbnailRequest.Deferred(thumbnail));

    /// <summary>
    /// Holds the spot for a picture that is on its way.
    /// </summary>
    /// <remarks>
    /// It is not an empty slot — emptying it says "nothing to draw", while a reserved slot says
    /// a picture is coming.
    /// </remarks>
    public void Reserve() => Ask(ThumbnailRequest.Pending.Instance);

    private void Ask(ThumbnailRequest? request)
    {
        // Records compare by value, so a new Envelope with the same reader and key matches the
        // current one and is dropped. Since _current starts null, an empty request before any
        // other does nothing; the slot already starts empty.
        if (request == _current)
            return;

        _current = request;
        _requests.OnNext(request);
    }

    private static IObservable<StrainThumbnailSlot> Slots(ThumbnailRequest request, IScheduler clock) =>
        request switch
        {
            ThumbnailRequest.Pending
                => Observable.Return<StrainThumbnailSlot>(StrainThumbnailSlot.Reserved.Instance),
            ThumbnailRequest.Envelope envelope =>
                envelope.Reader!.CachedThumbnail(envelope.Key!) is { } cached
                    ? Observable.Return<StrainThumbnailSlot>(new StrainThumbnailSlot.Drawn(cached))
                    : Read(clock, ct => ReadAsync(envelope, ct)),
            ThumbnailRequest.Deferred deferred
                => deferred.Thumbnail is { IsDrawn: true }
                    ? Observable.Return<StrainThumbnailSlot>(new StrainThumbnailSlot.Drawn(deferred.Thumbnail.Read()))
                    : Read(clock, ct => Task.Run(deferred.Thumbnail!.Read, ct)),
            null => Observable.Return<StrainThumbnailSlot>(StrainThumbnailSlot.Empty.Instance),
        };

    /// <summary>
    /// Reserve at once, so the slot holds still while the read waits. One timer carries the
    /// debounce, and the read starts when it fires.
    /// </summary>
    /// <remarks>
    /// A picture that cannot be found is not an error — it is the same empty state as a request
    /// that has nothing to show. <see cref="Observable.Catch{TSource,TException}(IObservable{TSource},Func{TException,IObservable{TSource}})"/>
    /// turns a failed read into an empty slot rather than an error.
    /// </remarks>
    private static IObservable<StrainThumbnailSlot> Read(
            IScheduler clock,
            Func<CancellationToken, Task<StrainThumbnailData?>> read
    ) =>
        Observable.Return<StrainThumbnailSlot>(StrainThumbnailSlot.Reserved.Instance).Concat(
            Observable.Timer(Debounce, clock)
                        .SelectMany(_ => Observable.FromAsync(read))
                        .Select(Drawing)
                        .Catch((Exception _) => Observable.Return<StrainThumbnailSlot>(StrainThumbnailSlot.Empty.Instance))
        );

    private static StrainThumbnailSlot Drawing(StrainThumbnailData? data) =>
        data is null ? StrainThumbnailSlot.Empty.Instance : new StrainThumbnailSlot.Drawn(data);

    private static Task<StrainThumbnailData?> ReadAsync(ThumbnailRequest.Envelope request, CancellationToken ct) =>
        Task.Run(
            () =>
            {
                // A key the reader does not own gives an empty slot rather than a read.
                if (!request.Reader!.IsFrom(request.Key!))
                    return null;

                try
                {
                    return request.Reader.ReadThumbnail(request.Key!);
                }
                catch (AnalysisError)
                {
                    return null;
                }
            },
            ct
        );

    /// <summary>
    /// Fill in the rest of the tab while it is cheap to do.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Each curve is warmed once, on one background worker, until the fetcher is disposed.
    /// </para>
    /// <para>
    /// <b>Spiralling out from where the question came from,</b> not front to back: the requested
    /// key comes first, then its neighbours on either side, and the radius does not cross the
    /// curve's bounds. Keys the spiral did not reach are taken after it, in order.
    /// </para>
    /// </remarks>
    private void WarmCurve(EnvelopeStrainProfileReader reader, IReadOnlyList<EnvelopeCurvePoint> curve, EnvelopeReplayKey from)
    {
        // Compared by reference: the same list instance is warmed once, while a new list with
        // equal points is warmed again. The curve is recorded even when it is empty or after
        // disposal, so those cases are not retried.
        if (_warmedCurve == (object)curve)
            return;

        _warmedCurve = curve;
        // Dispose cancels before it disposes, so this returns before Token is read from a disposed
        // source.
        if (curve.Count == 0 || _warming.IsCancellationRequested)
            return;

        var all = curve.Select(point => point.State.ReplayKey).ToList();
        // A key not on the curve gives -1, so the spiral starts at the first point.
        var start = Math.Max(0, all.IndexOf(from));
        // Spiral from start: with 5 keys and start 2 the order is 2, 1, 3, 0, 4. Steps outside the
        // curve are dropped, and the plain 0..n-1 run fills in the rest: with 4 keys and start 0
        // the spiral gives 0, 1, 2 and the run adds 3.
        var keys =
            Enumerable.Range(1, all.Count)
                        .Select(step => step % 2 == 1 ? start + step / 2 : start - step / 2)
                        .Concat(Enumerable.Range(0, all.Count))
                        .Where(i => i >= 0 && i < all.Count)
                        .Distinct()
                        .Select(i => all[i])
                        .ToArray();
        var ct = _warming.Token;

        Task.Run(
            () =>
            {
                foreach (var key in keys)
                {
                    if (ct.IsCancellationRequested)
                        return;

                    try
                    {
                        reader.WarmThumbnail(key);
                    }
                    catch (Exception)
                    {
                        /* Warming is best effort; the request itself reads the picture again. */
                    }
                }
            },
            ct
        );
    }

    public void Dispose()
    {
        // Cancel first, so the worker stops at its next key check. The source is disposed last.
        _warming.Cancel();
        _disposables.Dispose();
        _warming.Dispose();
    }
}
