using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace ZalroNo.Section.Core.Services;

public sealed partial class StrainThumbnailFetcher
{
    /// <summary>
    /// Each request replaces the one before it; the debounce runs on <paramref name="clock"/>, the
    /// task pool when none is handed in.
    /// </summary>
    public StrainThumbnailFetcher(IScheduler? clock)
    {
        var scheduler = clock ?? RxSchedulers.TaskpoolScheduler;
        _requests
            .Select(request => Slots(request, scheduler))
            .Switch()
            .Subscribe(_slot.OnNext)
            .DisposeWith(_disposables);
    }
}
