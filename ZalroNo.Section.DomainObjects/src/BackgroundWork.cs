namespace ZalroNo.Section.DomainObjects;

/// <summary>
/// How the analyses spread their work over the machine's cores: the options every parallel sweep runs with, and the
/// lease a member run takes on the workers so that two member runs do not share them at once.
/// </summary>
public static class BackgroundWork
{
    private static readonly SemaphoreSlim MemberWorkers = new(1, 1);

    /// <summary>The cores a sweep may occupy: all but one, which stays with the program.</summary>
    public static int MaxDegreeOfParallelism { get; } = Math.Max(1, Environment.ProcessorCount - 1);

    /// <summary>The options of one parallel sweep, cancelled by <paramref name="ct"/>.</summary>
    public static ParallelOptions Options(CancellationToken ct) =>
        new() { CancellationToken = ct, MaxDegreeOfParallelism = MaxDegreeOfParallelism };

    /// <summary>
    /// Waits until no other member run holds the workers and takes them; disposing the lease hands them back.
    /// </summary>
    public static MemberWorkerLease LeaseMemberWorkers(CancellationToken ct)
    {
        MemberWorkers.Wait(ct);
        return new MemberWorkerLease(Options(ct));
    }

    /// <summary>The workers one member run holds, with the options its sweeps run with.</summary>
    public sealed class MemberWorkerLease : IDisposable
    {
        private int _released;

        internal MemberWorkerLease(ParallelOptions options) => Options = options;

        public ParallelOptions Options { get; }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
                MemberWorkers.Release();
        }
    }
}
