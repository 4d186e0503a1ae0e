using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

// The link zones pane's intent – whether the pane offers anything at all, what the member's other
// stirrups do, which pair is out of line, and adding and removing zones.

/// <summary>The link zones pane: one row per zone, add a zone after the last, remove one, and say when the
/// two would overlap.</summary>
public sealed partial class LinkZonesViewModel : ReactiveObject
{
    public const double ShortestZone_m = 0.1; // 100 mm

    public const double Step_m = 0.05; // 50 mm

    private readonly Action<EditDescriptor, Func<PrecastMember, PrecastMember>> _edit;
    private Func<PrecastMember, CancellationToken, Task>? _design;
    private CancellationTokenSource? _designing;
    private PrecastMember? _member;

    public ObservableCollection<LinkZoneRow> Rows { get; } = new();

    [Reactive] private int? _selected;
    [Reactive] private bool _canAdd;
    [Reactive] private bool _hasZones;

    [Reactive] private string _elsewhere = "";

    /// <summary>Why a change to the zones could not be made – the two zones that would overlap, named as
    /// Zone N. Null when the zones are consistent.</summary>
    [Reactive] private string? _rejected;

    [Reactive] private double _length_m;

    /// <summary>Whether the pane belongs to a beam at all. Area and box sections carry no link zones and
    /// keep the empty state.</summary>
    [Reactive] private bool _isBeam;

    /// <summary>Whether the zones of the left half may be mirrored across mid-length into the right half.
    /// True only when the pane belongs to a beam whose left half carries at least one zone.</summary>
    [Reactive] private bool _canMirror;
    [Reactive] private string _mirrorNote = "";

    /// <summary>Whether Design can run: on a beam, with a design offered and none running.</summary>
    [Reactive] private bool _canDesign;
    [Reactive] private string _designNote = "Run the beam before designing its link zones.";

    /// <summary>Whether a design is running.</summary>
    public bool IsInFlight => _designing != null;

    internal LinkZonesViewModel(Action<EditDescriptor, Func<PrecastMember, PrecastMember>> edit)
    {
        _edit = edit;
    }

    /// <summary>The distance from the support to the first link. Writable: a value that is not a positive
    /// number is refused and the member's own value is shown again.</summary>
    public double? FirstLink
    {
        get => _firstLink;
        set
        {
            if (value == _firstLink || _member is not { } m) return;
            // Taking the typed value first makes the revert below a real change, so the view shows
            // the member's value again.
            this.RaiseAndSetIfChanged(ref _firstLink, value);
            if (value is not { } typed || !double.IsFinite(typed) || typed <= 0)
            {
                this.RaiseAndSetIfChanged(ref _firstLink, m.FirstLink_mm);
                return;
            }

            // An unchanged value records no edit.
            if (typed != m.FirstLink_mm)
                _edit(LinkZonesCopy.MovingFirstLink(m.Name), current => current.WithFirstLink(typed));
        }
    }

    private double? _firstLink;

    /// <summary>The single row the zone graphic highlights, or null when no single row is picked.</summary>
    public LinkZoneRow? SelectedRow => Selected is { } index && index < Rows.Count ? Rows[index] : null;

    [ReactiveCommand]
    private void AddZone()
    {
        if (_member is not { } member || Next(member) is not { } zone) return;
        // This selects the zone being added, which lands at the current count.
        Selected = member.LinkZones.Count;
        Commit(LinkZonesCopy.Adding(member.Name), member.LinkZones.ToImmutableList().Add(zone));
    }

    [ReactiveCommand]
    private void Remove(LinkZoneRow? row)
    {
        if (row is not null) RemoveRows([row]);
    }

    [ReactiveCommand]
    private void RemoveSelected(IReadOnlyList<object>? selected)
    {
        RemoveRows(selected?.OfType<LinkZoneRow>() ?? []);
    }

    private void RemoveRows(IEnumerable<LinkZoneRow> rows)
    {
        if (_member is not { } member) return;
        // Rows beyond the member's zones are ignored, and Distinct keeps a row picked twice from
        // removing two zones.
        var numbers = rows.Where(row => row.Index < member.LinkZones.Count).Select(row => row.Number)
            .Distinct().Order().ToList();
        if (numbers.Count == 0) return;

        Selected = null;
        var zones = member.LinkZones;
        // Remove from the highest number down so each removal leaves the lower positions in place.
        // Numbers are 1-based, hence number - 1.
        foreach (var number in numbers.AsEnumerable().Reverse())
            zones = zones.RemoveAt(number - 1);
        Commit(LinkZonesCopy.Removing(member.Name, numbers), zones);
    }

    [ReactiveCommand]
    private void Copy(LinkZoneRow? row)
    {
        if (_member is not { } member || row is null || row.Index >= member.LinkZones.Count) return;
        var zone = member.LinkZones[row.Index];
        var next = row.Index + 1 < member.LinkZones.Count ? member.LinkZones[row.Index + 1] : null;
        var nextStart = next?.From_m ?? member.Length_m;
        // A copy takes the same length again, cut short at the next zone or the member's end. Zone
        // 1.0–1.5 with the next zone at 1.8 gives a copy 1.5–1.8.
        var end = Math.Min(zone.To_m + (zone.To_m - zone.From_m), nextStart);
        if (end - zone.To_m < ShortestZone_m - 1e-9)
        {
            Rejected = LinkZonesCopy.NoRoomToCopy(row.Number, nextStart, next is not null ? row.Number + 1 : null);
            return;
        }

        // This selects the copy, which sits right after its source.
        Selected = row.Index + 1;
        Commit(LinkZonesCopy.Copying(member.Name, row.Number), member.LinkZones.Insert(row.Index + 1,
            new LinkZone(zone.To_m, end, zone.Diameter_mm, zone.Legs, zone.Spacing_mm)));
    }

    private IObservable<bool> WhenCanMirror =>
        this.WhenAnyValue(zones => zones.CanMirror);

    [ReactiveCommand(CanExecute = nameof(WhenCanMirror))]
    private void Mirror()
    {
        if (_member is not { } member || !CanMirror) return;
        var length = member.Length_m;
        var half = length / 2;

        // Left-half zones only: CanMirror guarantees at least one, so the mirror has something to copy.
        var zones = member.LinkZones.Where(zone => zone.To_m <= half + 1e-9).ToList();
        // Mirrored zones start at rightReach. For length 10 with left zones ending at 4, the
        // mirror covers 6–10.
        var rightReach = length - zones.Max(zone => zone.To_m);

        // A zone that straddles mid-length is kept, unless it would reach into the mirrored zones.
        var straddling = member.LinkZones.FindIndex(
            zone => zone.From_m < half - 1e-9 && zone.To_m > half + 1e-9);
        // A straddling zone reaching past rightReach would overlap the mirror. With the left zones
        // ending at 4, a zone 4–7 against a reach of 6 is refused.
        if (straddling >= 0 && member.LinkZones[straddling].To_m > rightReach + 1e-9)
        {
            Rejected = LinkZonesCopy.MirrorWouldOverlap(straddling + 1,
                member.LinkZones[straddling].To_m, rightReach);
            return;
        }

        // Reverse order keeps the zones table's order ascending by From_m.
        var mirrored = zones
            .Select(zone => new LinkZone(Math.Round(length - zone.To_m, 9), Math.Round(length - zone.From_m, 9),
                zone.Diameter_mm, zone.Legs, zone.Spacing_mm))
            .Reverse();
        Selected = null;
        // The result is the left zones, then any kept straddling zone, then the mirror. Other
        // zones in the right half are dropped.
        Commit(LinkZonesCopy.Mirroring(member.Name), ImmutableList.Create(
            [.. zones, .. straddling >= 0 ? new[] { member.LinkZones[straddling] } : Array.Empty<LinkZone>(), .. mirrored]));
    }

    private IObservable<bool> WhenCanDesign =>
        this.WhenAnyValue(zones => zones.CanDesign);

    /// <summary>Hand the run's design to the pane, which owns the Design button. Passing null withdraws it
    /// and cancels a design in progress.</summary>
    internal void OfferDesign(Func<PrecastMember, CancellationToken, Task>? design)
    {
        _design = design;
        // Cancelling only requests a stop; Design's finally clears _designing.
        if (design == null) _designing?.Cancel();
        ShowDesignState();
    }

    private void ShowDesignState()
    {
        CanDesign = IsBeam && _design != null && !IsInFlight;
        DesignNote = IsInFlight ? "Designing link zones." : CanDesign
            ? "Design link zones using the beam’s checks."
            : "Run the beam before designing its link zones.";
        // IsInFlight is computed from _designing and is raised by hand.
        this.RaisePropertyChanged(nameof(IsInFlight));
    }

    [ReactiveCommand(CanExecute = nameof(WhenCanDesign))]
    private async Task Design()
    {
        // These are checked again because the command may run before CanExecute catches up.
        if (!CanDesign || _member is not { } member || _design is not { } design) return;
        using var cancellation = new CancellationTokenSource();
        _designing = cancellation;
        Rejected = null;
        ShowDesignState();

        try
        {
            await design(member, cancellation.Token);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // Escape.
        }
        finally
        {
            // The using disposes the source once this method ends, so the field must not keep it.
            _designing = null;
            ShowDesignState();
        }
    }

    /// <summary>Select a row, or pass the same index again – or none – to clear it.</summary>
    public void Pick(int? index)
    {
        if (_member is not { } member) return;
        // Passing the selected index again, or one out of range, clears the selection.
        Selected = index is { } i && i >= 0 && i < member.LinkZones.Count && i != Selected ? i : null;
        // SelectedRow is computed, so its change is raised by hand.
        this.RaisePropertyChanged(nameof(SelectedRow));
    }

    /// <summary>Fill the pane from a member. The rows are rebuilt only when the zone count changes; otherwise
    /// each row is refreshed in place.</summary>
    internal void Show(PrecastMember member)
    {
        // Any member instance other than the one shown cancels a running design.
        if (!ReferenceEquals(_member, member)) _designing?.Cancel();
        _member = member;
        Length_m = member.Length_m;
        this.RaiseAndSetIfChanged(ref _firstLink, member.FirstLink_mm);
        Rejected = null;
        var zones = member.LinkZones;

        // Rows keep their index. When the count is the same, they are refreshed in place rather
        // than replaced.
        if (Rows.Count != zones.Count)
        {
            Rows.Clear();
            for (var index = 0; index < zones.Count; index++)
                Rows.Add(new LinkZoneRow(index, Edit));
        }

        for (var index = 0; index < zones.Count; index++)
            Rows[index].Show(zones[index]);

        // A selection past the last zone is cleared.
        if (Selected is { } selected && selected >= zones.Count) Selected = null;

        IsBeam = member.Section.IsParametricBeam;
        HasZones = !zones.IsEmpty;
        CanAdd = IsBeam && Next(member) != null;
        CanMirror = IsBeam && zones.Any(zone => zone.To_m <= member.Length_m / 2 + 1e-9);
        MirrorNote = CanMirror
            ? "Mirror the zones of the left half onto the right half, replacing the zones there."
            : LinkZonesCopy.MirrorNeedsALeftZone(member.Length_m / 2);
        ShowDesignState();
        Elsewhere = LinkZonesCopy.Elsewhere(member.Section.Stirrups, HasZones);
        this.RaisePropertyChanged(nameof(SelectedRow));
    }

    /// <summary>Apply an edited zone, or refuse it and say why.</summary>
    private bool Edit(int index, LinkZone edited)
    {
        if (_member is not { } member || index >= member.LinkZones.Count) return false;
        var zones = member.LinkZones.SetItem(index, edited);
        // A non-null refusal leaves the member unchanged, and the row is told the edit failed.
        if (LinkZonesCopy.Refusal(zones, index, member.Length_m) is { } refusal)
        {
            Rejected = refusal;
            return false;
        }

        Rejected = null;
        Commit(LinkZonesCopy.Editing(member.Name, index + 1), zones);
        return true;
    }

    private void Commit(EditDescriptor descriptor, ImmutableList<LinkZone> zones)
    {
        _edit(descriptor, current => current.WithLinkZones(zones));
    }

    /// <summary>The cage the next zone would carry: the member's stirrups when they are enabled, otherwise
    /// their defaults, with two legs unless a closed link says otherwise.</summary>
    private sealed record Cage(double Diameter_mm, int Legs, double Spacing_mm)
    {
        public static Cage Of(StirrupState stirrups) => stirrups.IsEnabled
            ? new Cage(stirrups.Diameter, (stirrups as StirrupState.ClosedLink)?.LegCount ?? 2, stirrups.Spacing)
            : new Cage(stirrups.DefaultDiameter, 2, stirrups.DefaultSpacing);
    }

    /// <summary>The next zone the member can take, or null when there is no room for one. The first zone is
    /// a fifth of the member, capped at 1.6 m and on a 50 mm grid, with half the cage's spacing floored at
    /// 50 mm; a later zone closes the member's end with the length and cage of the zone nearest the
    /// support, starting no earlier than where the zones already reach.</summary>
    internal static LinkZone? Next(PrecastMember member)
    {
        var length = member.Length_m;
        var cage = Cage.Of(member.Section.Stirrups);

        if (member.LinkZones.IsEmpty)
        {
            // A fifth of the length, at most 1.6 m. A length of 0.3 m gives 0.05, below the
            // shortest zone, so there is no zone. A length of 0.4 m gives 0.1, which is just
            // accepted.
            var first = Rounded(Math.Min(length / 5, 1.6));
            return first < ShortestZone_m ? null : new LinkZone(0, first, cage.Diameter_mm, cage.Legs, Dense(cage.Spacing_mm));
        }

        // This is non-null because the member has zones here.
        var coveredTo = member.LinkZones.MaxBy(zone => zone.To_m)!.To_m;

        if (coveredTo > length - ShortestZone_m) return null; // nothing short of a tenth of a metre remains
        var tail = member.LinkZones.MinBy(zone => zone.From_m)!; // Count > 0 here
        // The closing zone repeats the length of the zone nearest the support, measured back from
        // the end and snapped to the grid. It never starts before coverage ends: length 8 m with
        // one zone 0–1.6 gives 6.4–8.
        var from = Math.Max(Rounded(length - (tail.To_m - tail.From_m)), coveredTo);
        return new LinkZone(from, length, tail.Diameter_mm, tail.Legs, tail.Spacing_mm);
    }

    /// <summary>
    /// Math.Round here rounds halves to even.
    /// </summary>
    private static double Rounded(double x_m) => Math.Round(x_m / Step_m) * Step_m;

    /// <summary>
    /// Half the spacing on a 25 mm grid, at least 50. A spacing of 200 gives 100, 150 gives 75 and
    /// 80 gives 50.
    /// </summary>
    private static double Dense(double spacing_mm) => Math.Max(50, Math.Round(spacing_mm / 2 / 25) * 25);
}
