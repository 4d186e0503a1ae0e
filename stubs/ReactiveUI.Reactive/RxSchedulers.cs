// Stand-in for the System.Reactive flavour of ReactiveUI 26, which is not served here.
using System.Reactive.Concurrency;

namespace ReactiveUI;

/// <summary>The schedulers ReactiveUI hands out, kept in RxApp of the served version.</summary>
public static class RxSchedulers
{
    public static IScheduler MainThreadScheduler
    {
        get => RxApp.MainThreadScheduler;
        set => RxApp.MainThreadScheduler = value;
    }

    public static IScheduler TaskpoolScheduler
    {
        get => RxApp.TaskpoolScheduler;
        set => RxApp.TaskpoolScheduler = value;
    }
}
