using System.Collections.Immutable;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// The analysis curves traced under the pointer, with the supports and loads as the pickable events — the
/// whole of the pure reading.
public sealed record MemberDiagramHover(
    System.Collections.Immutable.ImmutableArray<CurvePoint> Moment,
    System.Collections.Immutable.ImmutableArray<CurvePoint> Shear,
    System.Collections.Immutable.ImmutableArray<CurvePoint> Axial,
    System.Collections.Immutable.ImmutableArray<CurvePoint> Deflection)
{
    /// Two stations closer than this are one station: events this close share the reading's names, a load
    /// edge this close to a member end is left to the end, and a resistance sample this close to the
    /// reading's mark is read alongside it.
    private const double EndClearance_m = 1e-6;

    /// Nothing hovered, an untraced elevation: the empty reading the panel renders blank.
    public static MemberDiagramHover None { get; } =
        new([], [], [], []);

    /// <summary>
    /// With no events the pointer never snaps and every reading is taken at the pointer.
    /// </summary>
    public System.Collections.Immutable.ImmutableArray<HoverEvent> Events { get; init; } = [];

    public MemberEnvelopeHover? Envelope { get; init; }

    public PerMetreUnits Units { get; init; } = PerMetreUnits.Total;

    public string Shown { get; init; } = "";

    public string AxialShown { get; init; } = "";

    public System.Collections.Immutable.ImmutableArray<CurvePoint> MomentResistance { get; init; } = [];

    public System.Collections.Immutable.ImmutableArray<CurvePoint> ShearResistance { get; init; } = [];

    public string ShearResistanceSymbol { get; init; } = "$V_{Rd}$";

    /// The reading at a pointer position: the analysed value at the nearest event within the snap, or at
    /// the pointer when none lies within it, with the member's resistance added where it was sampled there.
    public MemberHoverReading MomentAt(double x_m, double snap_m)
        => WithResistance(At(Moment, Envelope?.Moment, x_m, snap_m, Units.MomentLabel, "$M$"), MomentResistance, "$M_{Rd}$", Units.MomentLabel);

    public MemberHoverReading ShearAt(double x_m, double snap_m)
        => WithResistance(At(Shear, Envelope?.Shear, x_m, snap_m, Units.ForceLabel, "$V$"), ShearResistance, ShearResistanceSymbol, Units.ForceLabel);
    
    static MemberHoverReading WithResistance(MemberHoverReading reading, System.Collections.Immutable.ImmutableArray<CurvePoint> resistance, string symbol, string unit)
    {
        // Without resistance samples or a mark there is no station to compare at, so the reading
        // passes through as it is.
        if (resistance.IsEmpty || reading is null || reading.Marks.IsEmpty) return reading!;
        var x = reading.Marks[0].X;
        var nearest = resistance.MinBy(limit => Math.Abs(limit.X - x));
        // The resistance is added only when a sample sits on the mark, e.g. a mark at 2.5 m takes
        // a sample at 2.5000005 m but not one at 2.501 m.
        if (Math.Abs(nearest.X - x) > EndClearance_m) return reading;
        // The resistance row shows the magnitude, whatever the sign of the sample.
        return reading with
        {
            Card = reading.Card with
            {
                Rows = [..reading.Card.Rows, new EnvelopeHoverRow(symbol, MemberDrawingCopy.Reading(Math.Abs(nearest.Y)), unit, "")]
            }
        };
    }

    /// Axial force reads against its own display setting and never from an envelope.
    public MemberHoverReading AxialAt(double x_m, double snap_m)
        => At(Axial, null, x_m, snap_m, Units.ForceLabel, "$N$", AxialShown);

    /// <summary>
    /// Deflection is always read in millimetres, whatever the per-metre setting.
    /// </summary>
    public MemberHoverReading DeflectionAt(double x_m, double snap_m)
        => At(Deflection, Envelope?.Deflection, x_m, snap_m, "mm", "$\\delta$");

    /// The pickable supports and loads of an elevation: the supports first, then each point load at its
    /// position and each distributed load at those edges of its extent that lie clear inside the member.
    public static System.Collections.Immutable.ImmutableArray<HoverEvent> EventsOf(MemberElevation elevation)
    {
        System.ArgumentNullException.ThrowIfNull(elevation);
        // Supports are always listed, and listed first, which is what lets them win ties when
        // snapping.
        var found = new List<HoverEvent> { new(elevation.LeftSupport_m, "support"), new(elevation.RightSupport_m, "support") };

        // The bounds are strict: on a 6 m member, a load between 0 m and 3 m yields only its end
        // edge, leaving 0 m to the member end.
        bool Inside(double x_m) => x_m > EndClearance_m && x_m < elevation.Length_m - EndClearance_m;
        // Point loads are kept wherever they sit; only distributed edges are filtered by Inside.
        System.Collections.Generic.IEnumerable<HoverEvent> Edges(ElevationLoad load) => load.Extent switch
        {
            LoadExtent.At { X_m: var x_m } => [new HoverEvent(x_m, load.Label)],
            LoadExtent.Between { Start_m: var start_m, End_m: var end_m } =>
                new[] { new HoverEvent(start_m, MemberDrawingCopy.LoadStarts(load.Name)), new HoverEvent(end_m, MemberDrawingCopy.LoadEnds(load.Name)) }
                    .Where(edge => Inside(edge.X_m))
        };
        found.AddRange(elevation.Loads.Acting.SelectMany(Edges));
        return found.ToArray().ToImmutableArray();
    }

    /// The body of the hover readings: the pointer snaps to the nearest event within the snap, every event
    /// at that station names the reading, and an envelope, where there is one, answers in place of the
    /// single traced curve.
    MemberHoverReading At(System.Collections.Immutable.ImmutableArray<CurvePoint> points, System.Collections.Immutable.ImmutableArray<EnvelopeAt>? envelope, double x_m, double snap_m, string unit, string quantity)
        => At(points, envelope, x_m, snap_m, unit, quantity, Shown);

    MemberHoverReading At(System.Collections.Immutable.ImmutableArray<CurvePoint> points, System.Collections.Immutable.ImmutableArray<EnvelopeAt>? envelope, double x_m, double snap_m, string unit, string quantity, string shown)
    {
        // Candidates are taken within the snap inclusive, and a tie goes to the first event found,
        // so a support beats a load edge at the same distance.
        var nearest = Events.Where(found => Math.Abs(found.X_m - x_m) <= snap_m)
            .MinBy(found => Math.Abs(found.X_m - x_m));
        // Every event within EndClearance_m of the snapped station names the reading, with
        // repeated names kept once; with no event in the snap, the reading is unnamed and taken at
        // the pointer itself.
        System.Collections.Generic.IReadOnlyList<string> named = nearest is null ? [] :
        [
            .. Events.Where(found => Math.Abs(found.X_m - nearest.X_m) <= EndClearance_m)
                .Select(found => found.Name).Distinct()
        ];
        // An envelope, when present, replaces the traced points entirely and is not given the
        // quantity symbol.
        return envelope is { } states
            ? MemberDiagrams.EnvelopeNearest(states, nearest?.X_m ?? x_m, unit, shown, named)
            : MemberDiagrams.CardNearest(points, nearest?.X_m ?? x_m, unit, quantity, shown, named);
    }
}

/// The reading the pointer takes of a diagram: the card it shows and the marks it places on the chart.
public sealed record MemberHoverReading(
    EnvelopeHoverCard Card,
    System.Collections.Immutable.ImmutableArray<CurvePoint> Marks);

/// A break the curve shows at a station of its own: a support, or a load's edge.
public sealed record HoverEvent(double X_m, string Name);
