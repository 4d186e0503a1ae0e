using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.PrefabCatalog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The sawn-to-width control on the hollow-core body: a width, the edge it is read from, and what that saws off.
/// </summary>
/// <remarks>
/// Straight from the cited profile: <see cref="FittingSlab"/> decides whether a width leaves a slab that can be sawn.
/// </remarks>
public sealed partial class SawnWidthViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoordinateConventionSource _conventions;
    private readonly CompositeDisposable _subscriptions = [];

    // The profile and the cut of the last saw that took something off. SawnAway describes that saw only while the body stays there.
    private (string ProfileId, SlabCut Cut)? _sawnAwayFrom;

    // Set while Resync writes the mirrored values, so those writes are not taken as entered ones.
    private bool _resyncing;

    [Reactive] private bool _isShown;

    [Reactive] private bool _isEnabled;

    /// <summary>The width the body is sawn to, the outline's overall width while it is unsawn, or <c>null</c> without a cited profile.</summary>
    [Reactive] private double? _width;

    /// <summary>Which edge of the manufacturer's outline the saw takes; <see cref="SawnEdge.Right"/> until a body has been sawn.</summary>
    [Reactive] private SawnEdge _edge = SawnEdge.Right;

    [Reactive] private string _disabledReason;

    /// <summary>What the fitting slab at the sawn width yields, or <c>null</c> while the body is not sawn.</summary>
    [Reactive] private string _remaining;

    /// <summary>What the last saw took off, or <c>null</c> until the body has been sawn.</summary>
    [Reactive] private string _sawnAway;

    /// <summary>
    /// Why an entered width was put back rather than taken, worded whole.
    /// </summary>
    public IObservable<string> Refused => _refused.AsObservable();
    private readonly Subject<string> _refused = new();

    /// <summary>
    /// The scheduler defaults to the main thread; another may be passed to run the state updates
    /// elsewhere.
    /// </summary>
    public SawnWidthViewModel(
        StateStore stateStore,
        ICoordinateConventionSource conventions,
        IScheduler scheduler = null)
    {
        ArgumentNullException.ThrowIfNull(stateStore);
        ArgumentNullException.ThrowIfNull(conventions);

        _stateStore = stateStore;
        _conventions = conventions;

        // The panel mirrors the body rather than answering for it: a body installed from outside the panel - a reopened document, a
        // fitting fixture - shows its width too.
        stateStore.State
            .ObserveOn(scheduler ?? RxSchedulers.MainThreadScheduler)
            .Subscribe(Resync)
            .DisposeWith(_subscriptions);

        // Width and Edge are applied together. The resync's own writes come through here too and are filtered, or a body that has been
        // refused would be asked again.
        this.WhenAnyValue(x => x.Width, x => x.Edge)
            .Skip(1)
            .Where(_ => !_resyncing)
            .Subscribe(entered => Apply(entered.Item1, entered.Item2))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Every path that takes nothing ends in a resync, so the panel shows the body's own width and
    /// edge again rather than the rejected entry.
    /// </summary>
    private void Apply(double? width_mm, SawnEdge edge)
    {
        var state = _stateStore.CurrentState;
        if (!SlabSawing.TakesACut(state.Geometry)
            || GeometryOriginStandings.CitedProfile(state.Geometry) is not { } profile
            || width_mm is not { } width)
        {
            Resync(state);
            return;
        }

        var cut = GeometryOriginStandings.CitationOf(state.Geometry)?.Cut;

        // The outline's own width: pick the body back up as the manufacturer drew it; a body that has not been sawn has nothing to undo.
        if (width >= profile.Boundary.OverallWidth_mm)
        {
            // Entering 1300 on an outline 1200 wide while unsawn simply shows 1200 again.
            if (cut is null)
            {
                Resync(state);
                return;
            }

            // A null cut picks the body back up at the manufacturer's full outline.
            Saw(profile, null);
            return;
        }

        // Widths of zero or less are refused here, before a cut is built or the fitting slab is
        // asked.
        if (width <= 0)
        {
            // A width of nothing or less leaves no slab at all.
            Refuse(SawnWidthCopy.NarrowerThanAFittingSlab(width), state);
            return;
        }

        var taken = new SlabCut {Edge = edge, WidthLeft_mm = width};

        // The cut the body already carries: there is nothing left to apply.
        if (Equals(taken, cut))
        {
            // The shown values already match the body's cut, so no resync is needed.
            return;
        }

        // FittingSlab sawing the body at the width is what says whether a fitting slab exists.
        var refused = FittingSlab.Of(profile, taken).Match<string>(
            slab => null,
            remaining => null,
            () => SawnWidthCopy.NoCores(profile.Designation),
            SawnWidthCopy.NarrowerThanAFittingSlab,
            webs => SawnWidthCopy.FewerThanTwoWebs(width, webs));

        if (refused is not null)
        {
            Refuse(refused, state);
            return;
        }

        Saw(profile, taken);
    }

    private void Saw(HollowCoreProfile profile, SlabCut cut)
    {
        var removed = _stateStore.SawToWidth(cut);

        // An empty removal clears the line and forgets its origin, so nothing is kept that names
        // an earlier saw.
        SawnAway = removed.IsEmpty
            ? null
            : SawnWidthCopy.Removed(removed, _conventions.Current);

        _sawnAwayFrom = removed.IsEmpty ? null : (profile.Id, cut);
        // Resyncing after the saw shows the cut as the store holds it, not as it was entered.
        Resync(_stateStore.CurrentState);
    }

    private void Refuse(string reason, ApplicationState state)
    {
        // The panel is put back before the reason is sent, so a listener already sees the restored
        // width.
        Resync(state);
        _refused.OnNext(reason);
    }

    private void Resync(ApplicationState state)
    {
        // The flag is cleared in finally so that a throwing read does not leave every later entry
        // filtered out as a mirrored write.
        _resyncing = true;
        try
        {
            var citation = GeometryOriginStandings.CitationOf(state.Geometry);

            var profile = GeometryOriginStandings.CitedProfile(state.Geometry);
            var cut = citation?.Cut;

            IsShown = state.Geometry is HollowCoreGeometryState && profile is not null;
            IsEnabled = SlabSawing.TakesACut(state.Geometry);
            DisabledReason = IsShown && !IsEnabled
                ? "Only the manufacturer's outline is sawn to width, and this outline differs from it."
                : null;

            Width = cut?.WidthLeft_mm ?? profile?.Boundary.OverallWidth_mm;
            // Without a cut the chosen edge is kept, so an unsawn body still offers the last edge
            // picked.
            Edge = cut?.Edge ?? Edge;
            Remaining = IsEnabled && profile is not null && cut is not null
                ? RemainingOn(state, profile, cut)
                : null;

            // What the saw took off describes the body it was sawn from: once the profile or the cut changes, the line names nothing on
            // the current body and goes.
            if (_sawnAwayFrom is var (profileId, sawnCut)
                && (profileId != profile?.Id || Equals(sawnCut, cut)is false))
            {
                SawnAway = null;
                _sawnAwayFrom = null;
            }
        }
        finally
        {
            _resyncing = false;
        }
    }

    /// <summary>
    /// What the fitting slab at the cut yields - its webs, the strands placed, whether cores are opened, and what the saw removes of a
    /// published strand pattern - or <c>null</c> where the cut makes no fitting slab.
    /// </summary>
    private static string RemainingOn(ApplicationState state, HollowCoreProfile profile, SlabCut cut)
    {
        // A cut with no fitting slab yields no line at all.
        if (FittingSlab.Of(profile, cut).SlabOrNull is not { } slab)
        {
            return null;
        }

        var strandsRemovedByTheSaw = state.Prestressing.Layout is DiscreteStrands placement
            ? placement.Strands.Sum(s => s.StrandCount)
            : (int?)null;

        var pattern = state.Prestressing.StrandPattern as StrandPatternOrigin.Published;
        // A published pattern counts only when it belongs to this profile and stands as cut;
        // otherwise nothing is reported as removed and there is no rung.
        var strandsAre = pattern is not null
            && pattern.ProfileId == profile.Id
            && StrandPatternStandings.PublishedStanding(state.Prestressing) is CatalogOriginStanding.Cut
            ? StrandPatternPick.Resolve(profile, pattern)
            : null;
        var removedByTheSaw = strandsAre?.RemovedBySaw.Length ?? 0;
        // strandsAre is set only when pattern is, so the rung is read from a present pattern.
        var strandRung = strandsAre is not null ? pattern.Rung : null;

        return SawnWidthCopy.Remaining(slab.Webs, strandsRemovedByTheSaw, slab.CoresOpened > 0, removedByTheSaw, strandRung);
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        _refused.Dispose();
    }
}
