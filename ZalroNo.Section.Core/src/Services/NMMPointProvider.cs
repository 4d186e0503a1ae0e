using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The NM/NMM points the chart plots, published as they change, with the latest
/// set always at hand.
/// </summary>
public sealed class NMMPointProvider : INMMPointProvider, IDisposable
{
    /// <summary>
    /// Seeded with an empty list, so CurrentPoints has a value before the first publish and a new
    /// subscriber receives the latest set at once.
    /// </summary>
    readonly BehaviorSubject<ImmutableList<NMMPoint>> _points = new([]);
    readonly CompositeDisposable _disposables = [];

    /// <summary>
    /// AsObservable hides the subject, so subscribers can read but never push points.
    /// </summary>
    /// <summary>
    /// The design points of the state's combinations, on the section as it stands, with the
    /// minimum-moment sense the last check run settled for each.
    /// </summary>
    public NMMPointProvider(StateStore stateStore, IConcreteSectionProvider sectionProvider, IDesignCheckRunProvider runProvider)
    {
        _disposables.Add(stateStore.State
            .CombineLatest(
                sectionProvider.Section.Select(static c => c.Ghost),
                runProvider.Results.Select(SensesOf).DistinctUntilChanged(SameSenses.Instance),
                static (state, section, senses) => NMMPointInputs.From(state, section!, senses))
            .Select(NMMPointProjection.Compute)
            .Subscribe(_points.OnNext));
    }

    public IObservable<ImmutableList<NMMPoint>> Points => _points.AsObservable();

    public ImmutableList<NMMPoint> CurrentPoints => _points.Value;

    /// <summary>
    /// A run with no Ghost gives an empty map, not null, so the comparer always compares two maps.
    /// </summary>
    static ImmutableDictionary<Guid, MinimumMomentSense> SensesOf(
        Computed<DesignCheckRun> run)
        => run.Ghost?.Rich.BendingFloorSenses
           ?? ImmutableDictionary<Guid, MinimumMomentSense>.Empty;

    /// <summary>
    /// Compares maps by their keys and senses, not by reference.
    /// </summary>
    sealed class SameSenses : IEqualityComparer<ImmutableDictionary<Guid, MinimumMomentSense>>
    {
        public static readonly SameSenses Instance = new();

        public bool Equals(
            ImmutableDictionary<Guid, MinimumMomentSense>? x,
            ImmutableDictionary<Guid, MinimumMomentSense>? y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x is not null
                && y is not null
                && x.Count == y.Count
                && x.All(entry => y.TryGetValue(entry.Key, out var other) && other == entry.Value);
        }

        /// <summary>
        /// Hashing on Count alone agrees with Equals, since equal maps have equal counts. Maps of
        /// the same size all collide.
        /// </summary>
        public int GetHashCode(
            ImmutableDictionary<Guid, MinimumMomentSense> obj)
            => obj.Count;
    }

    public void Dispose() => _disposables.Dispose();
}
