using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The memory the link trials share: the shear gates by <see cref="At"/>, the SLS stresses by <see cref="Sls"/>, and
/// any other shared answer by its key.
/// </summary>
internal sealed class LinkTrialLevers
{
    internal sealed record Sls(
        double X_m,
        Stage Stage,
        CutSide Side,
        string Path,
        System.Collections.Immutable.ImmutableArray<SlsStressCase> Cases)
    {
        /// <summary>
        /// ImmutableArray equality is by reference to its array; comparing the cases element by
        /// element lets keys built apart share one entry.
        /// </summary>
        public bool Equals(Sls? other) =>
            other is not null
            && X_m.Equals(other.X_m)
            && Stage == other.Stage
            && Side == other.Side
            && Path == other.Path
            && Cases.SequenceEqual(other.Cases);

        /// <summary>
        /// Hashing only the case count stays consistent with Equals, since equal sequences have
        /// equal lengths.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X_m, Stage, Side, Path, Cases.Length);
    }

    internal sealed record At(double X_m, Stage Stage, CutSide Side, bool ReadAtD);

    /// <summary>
    /// The Lazy runs solve once per key even when GetOrAdd races; an exception from solve is cached
    /// and rethrown on later reads.
    /// </summary>
    private readonly ConcurrentDictionary<Sls, Lazy<SlsStressResults>> _stresses = new();

    /// <summary>
    /// The shear gates, seeded with the section geometry onto each run that shares them.
    /// </summary>
    private readonly ConcurrentDictionary<At, SectionCheckEngine.ShearGates> _gates = new();

    /// <summary>
    /// The flange stations along this section, for the reading's whole life.
    /// </summary>
    public SectionStageStep.FlangeStations FlangeStations { get; } = new();

    /// <summary>A key that compares the object it wraps by reference.</summary>
    internal readonly struct Same(object of) : IEquatable<Same>
    {
        private readonly object _of = of;

        public bool Equals(Same other) => ReferenceEquals(_of, other._of);

        public override bool Equals(object? obj) => obj is Same a && Equals(a);

        public override int GetHashCode() => _of != null ? RuntimeHelpers.GetHashCode(_of) : 0;
    }
    /// <summary>
    /// One key used with two result types fails the cast in Shared.
    /// </summary>
    private readonly ConcurrentDictionary<object, Lazy<object>> _shared = new();

    /// <summary>
    /// The SLS stresses for one key, solved once and then read by every trial that asks for them.
    /// </summary>
    public ZalroNo.Section.DesignCodes.Checks.SlsStressResults Stresses(
        Sls at,
        Func<ZalroNo.Section.DesignCodes.Checks.SlsStressResults> solve) =>
        _stresses.GetOrAdd(at, _ => new Lazy<ZalroNo.Section.DesignCodes.Checks.SlsStressResults>(solve)).Value;

    /// <summary>
    /// Racing runs may each compute gates for one key; only the stored gates are seeded.
    /// </summary>
    public void Share(At at, SectionCheckInput run) =>
        SectionCheckEngine.SeedShearGatesAndGeometry(
            run,
            _gates.GetOrAdd(at, _ => SectionCheckEngine.ShearGatesFor(run)));

    /// <summary>One answer per key, solved once and then shared.</summary>
    public T Shared<T>(object at, Func<T> solve) where T : class =>
        (T)_shared.GetOrAdd(at, _ => new Lazy<object>(() => solve())!).Value;
}
