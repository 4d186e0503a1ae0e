namespace ZalroNo.Section.PrefabCatalog;

using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;

public sealed record FittingSlab
{
    private static readonly GeometryFactory Factory = new();

    /// <summary>
    /// The narrowest keep a fitting slab is sawn to, 250 mm.
    /// </summary>
    public const double MinimumWidth_mm = 250;

    public const int MinimumWebs = 2;

    private readonly SlabCut slabCut;
    private readonly ImmutableArray<double> outline;
    private readonly ImmutableArray<ImmutableArray<double>> cores;
    private readonly double sawLineX;
    private readonly double shiftX;
    private readonly double shiftY;
    private readonly int webs;
    private readonly int coresOpened;
    private readonly int coresInOffcut;
    private readonly double netArea;

    public required SlabCut Cut
    {
        get => this.slabCut;
        init => this.slabCut = value;
    }

    /// <summary>
    /// The keep, counter-clockwise, with the corner of its envelope brought onto the origin.
    /// </summary>
    public required ImmutableArray<double> Outline_mm
    {
        get => this.outline;
        init => this.outline = value;
    }

    /// <summary>
    /// The cores standing whole in the keep, in the same frame.
    /// Flat, like the profile's own boundary.
    /// </summary>
    public required ImmutableArray<ImmutableArray<double>> Cores_mm
    {
        get => this.cores;
        init => this.cores = value;
    }

    /// <summary>
    /// Where the saw ran, in the frame of the profile the slab was sawn from.
    /// </summary>
    public required double SawLineX_mm
    {
        get => this.sawLineX;
        init => this.sawLineX = value;
    }

    /// <summary>
    /// What was added to the profile's coordinates to bring the keep onto the origin.
    /// </summary>
    public required double ShiftX_mm
    {
        get => this.shiftX;
        init => this.shiftX = value;
    }

    public required double ShiftY_mm
    {
        get => this.shiftY;
        init => this.shiftY = value;
    }

    /// <summary>
    /// The webs standing between the cores: one more than the cores
    /// standing whole in the keep.
    /// </summary>
    public required int Webs
    {
        get => this.webs;
        init => this.webs = value;
    }

    /// <summary>
    /// Of the profile's cores how many the saw line ran through,
    /// opening them.
    /// </summary>
    public required int CoresOpened
    {
        get => this.coresOpened;
        init => this.coresOpened = value;
    }

    /// <summary>
    /// Of the profile's cores how many fell away into the offcut.
    /// </summary>
    public required int CoresInOffcut
    {
        get => this.coresInOffcut;
        init => this.coresInOffcut = value;
    }

    public required double NetArea_mm2
    {
        get => this.netArea;
        init => this.netArea = value;
    }

    /// <summary>
    /// What the slab weighs, from its net concrete area over the kept width.
    /// </summary>
    public ProfileSelfWeight SelfWeight =>
        new()
        {
            ConcreteArea_mm2 = this.NetArea_mm2,
            ModuleWidth_mm = this.Cut.WidthLeft_mm,
            Published = null,
        };

    /// <summary>
    /// What sawing did to a strand of <paramref name="diameter_mm"/> standing
    /// at <paramref name="x_mm"/> in the profile the slab was sawn from.
    /// </summary>
    public SawnStrandFate FateOf(double x_mm, double diameter_mm)
    {
        var left = x_mm - (diameter_mm / 2);
        var right = x_mm + (diameter_mm / 2);
        // A strand only touching the saw line counts as kept or as offcut; only one overlapping it
        // is sawn through. Any other edge value makes the switch throw.
        return this.Cut.Edge switch
        {
            SawnEdge.Left => left >= this.SawLineX_mm
                ? SawnStrandFate.Kept
                : right <= this.SawLineX_mm ? SawnStrandFate.InOffcut : SawnStrandFate.SawnThrough,
            SawnEdge.Right => right <= this.SawLineX_mm
                ? SawnStrandFate.Kept
                : left >= this.SawLineX_mm ? SawnStrandFate.InOffcut : SawnStrandFate.SawnThrough,
        };
    }

    /// <summary>
    /// Where a strand of the profile the slab was sawn from stands in
    /// the slab it now is.
    /// </summary>
    public StrandPosition Moved(StrandPosition position) =>
        new(position.X_mm + this.ShiftX_mm, position.Y_mm + this.ShiftY_mm);

    /// <summary>
    /// Where a point of the slab stands in the profile the saw ran through.
    /// </summary>
    public StrandPosition BackToProfile(double x_mm, double y_mm) =>
        new(x_mm - this.ShiftX_mm, y_mm - this.ShiftY_mm);

    /// <summary>
    /// What sawing the profile along <paramref name="cut"/> gives: the
    /// keep as a slab if it is at least two webs and <see cref="MinimumWidth_mm"/>
    /// wide, or the reason there is no such slab.
    /// </summary>
    /// <param name="profile">
    /// A core outside the keep goes with the offcut, one through the
    /// sawing line is sawn and is gone from both.
    /// </param>
    public static FittingSlabClip Of(HollowCoreProfile profile, SlabCut cut)
    {
        ArgumentNullException.ThrowIfNull(profile);
        return FittingSlab.Of(profile.Boundary, cut);
    }

    /// <summary>
    /// <paramref name="boundary"/> is exactly what <see cref="HollowCoreProfile.Boundary"/> is.
    /// </summary>
    public static FittingSlabClip Of(TracedProfileBoundary boundary, SlabCut cut)
    {
        ArgumentNullException.ThrowIfNull(boundary);
        return FittingSlab.Of(boundary.Outline_mm, boundary.Cores_mm, cut);
    }

    /// <summary>
    /// A profile's outline and cores alone are all the clipping needs, which
    /// keeps it in terms of the coordinates a tracing produces.
    /// </summary>
    public static FittingSlabClip Of(
        ImmutableArray<double> outline_mm,
        ImmutableArray<ImmutableArray<double>> cores_mm,
        SlabCut cut)
    {
        ArgumentNullException.ThrowIfNull(cut);

        var outline = FittingSlab.PolygonOf(outline_mm);
        var env = outline.EnvelopeInternal;
        var width = cut.WidthLeft_mm;
        // A width equal to the slab's leaves nothing to saw off, so it is refused like a wider
        // one.
        if (width >= env.Width)
        {
            return new FittingSlabClip.NotNarrowerThanTheSlab(env.Width);
        }

        // A left edge means the left part goes to the offcut and the right part is kept. For
        // example, with an envelope from 0 to 1200 and a width of 600, the keep runs from 600 to
        // 1200 and the saw line stands at 600.
        var (keepFrom, keepTo, sawLine) = cut.Edge switch
        {
            SawnEdge.Left => (env.MaxX - width, env.MaxX, env.MaxX - width),
            SawnEdge.Right => (env.MinX, env.MinX + width, env.MinX + width),
        };

        if (FittingSlab.RefusalOf(cores_mm, keepFrom, keepTo, width) is { } refusal)
        {
            return refusal;
        }

        var cores = cores_mm
            .Select(c => (flat: c, env: FittingSlab.PolygonOf(c).EnvelopeInternal))
            .ToList();
        // The three lists split the cores with none in two of them. A core whole inside, by strict
        // comparison, is kept; one touching the saw line from outside is offcut; one touching it
        // from inside is opened.
        var inKeep = cores
            .Where(c => FittingSlab.WholeBetween(c.env, keepFrom, keepTo))
            .ToList();
        var offcut = cores.Where(c => c.env.MaxX <= keepFrom || c.env.MinX >= keepTo).ToList();
        var opened = cores
            .Where(c => FittingSlab.Opened(c.env, keepFrom, keepTo))
            .ToList();

        // A keep with one whole core has two webs, which is the least a fitting slab may have.
        var webs = inKeep.Count + 1;

        // The strip reaches 1 mm past the outline above and below, so only the two vertical lines
        // cut it and the outline's top and bottom edges come through whole.
        var keep = outline.Intersection(
            FittingSlab.Factory.ToGeometry(
                new Envelope(keepFrom, keepTo, env.MinY - 1, env.MaxY + 1)));
        // Subtracting each core the saw ran through turns it into a notch in the edge. Cores
        // standing whole are not subtracted: they stay inside the outline, are listed in Cores_mm
        // and come off the area only in NetArea_mm2.
        foreach (var c in opened)
        {
            keep = keep.Difference(FittingSlab.PolygonOf(c.flat));
        }

        // The keep must come out as one polygon with no holes. Anything else, such as a
        // MultiPolygon, has no single outline to give, so it throws rather than returning a
        // refusal.
        if (keep is not Polygon polygon || polygon.NumInteriorRings > 0)
        {
            throw new InvalidOperationException(
                $"Sawing this profile to {width:0.#} mm from the {cut.Edge} left {keep.GeometryType} "
                    + "rather than one slab, so the clip has no outline to give.");
        }

        var kept = polygon.EnvelopeInternal;

        // The frame is taken about the keep's own envelope.
        var dx = -kept.MinX;
        var dy = -kept.MinY;

        return new FittingSlabClip.Fitted(
            new FittingSlab
            {
                Cut = cut,
                Outline_mm = FittingSlab.CounterClockwise(polygon.ExteriorRing.Coordinates, dx, dy),
                Cores_mm = ImmutableCollectionsMarshal.AsImmutableArray(
                    inKeep.Select(c => FittingSlab.Moved(c.flat, dx, dy)).ToArray()),
                SawLineX_mm = sawLine,
                ShiftX_mm = dx,
                ShiftY_mm = dy,
                Webs = webs,
                CoresOpened = opened.Count,
                CoresInOffcut = offcut.Count,
                NetArea_mm2 = polygon.Area - inKeep.Sum(c => FittingSlab.PolygonOf(c.flat).Area),
            });
    }

    /// <summary>
    /// What a keep between <paramref name="keepFrom_mm"/> and
    /// <paramref name="keepTo_mm"/> is refused on, the same way the <see cref="Of(ImmutableArray{double}, ImmutableArray{ImmutableArray{double}}, SlabCut)"/>
    /// clipping refuses it, or null where it is not.
    /// </summary>
    public static FittingSlabClip? RefusalBetween(
        ImmutableArray<ImmutableArray<double>> cores_mm,
        double keepFrom_mm,
        double keepTo_mm)
    {
        // The width is the span itself here, so it is checked the same way as the width of a cut.
        return FittingSlab.RefusalOf(cores_mm, keepFrom_mm, keepTo_mm, keepTo_mm - keepFrom_mm);
    }

    private static FittingSlabClip? RefusalOf(
        ImmutableArray<ImmutableArray<double>> cores_mm,
        double keepFrom,
        double keepTo,
        double width)
    {
        // The refusals are checked in this order: no cores, then too narrow, then too few webs.
        // Only the first that applies is returned.
        if (cores_mm.IsEmpty)
        {
            return new FittingSlabClip.NoCores();
        }

        if (width < FittingSlab.MinimumWidth_mm)
        {
            return new FittingSlabClip.NarrowerThanAFittingSlab(width);
        }

        var webs = cores_mm.Count(c =>
            FittingSlab.WholeBetween(FittingSlab.PolygonOf(c).EnvelopeInternal, keepFrom, keepTo)) + 1;
        return webs >= FittingSlab.MinimumWebs ? null : new FittingSlabClip.FewerThanTwoWebs(webs);
    }

    /// <summary>
    /// Whether sawing to the keep between <paramref name="keepFrom_mm"/> and
    /// <paramref name="keepTo_mm"/> runs through a core.
    /// </summary>
    public static bool OpensACore(
        ImmutableArray<ImmutableArray<double>> cores_mm,
        double keepFrom_mm,
        double keepTo_mm)
    {
        return cores_mm.Any(
            core => FittingSlab.Opened(
                FittingSlab.PolygonOf(core).EnvelopeInternal,
                keepFrom_mm,
                keepTo_mm));
    }

    private static bool WholeBetween(Envelope core, double keepFrom, double keepTo) =>
        core.MinX > keepFrom && core.MaxX < keepTo;

    private static bool Opened(Envelope core, double keepFrom, double keepTo) =>
        !FittingSlab.WholeBetween(core, keepFrom, keepTo)
        && core.MaxX > keepFrom
        && core.MinX < keepTo;

    /// <summary>
    /// The values are read as x, y pairs, and an odd last value is dropped. NetTopologySuite
    /// rejects a ring whose last point does not repeat its first.
    /// </summary>
    private static Polygon PolygonOf(ImmutableArray<double> flat) =>
        FittingSlab.Factory.CreatePolygon(
            Enumerable.Range(0, flat.Length / 2)
                .Select(i => new Coordinate(flat[2 * i], flat[(2 * i) + 1]))
                .ToArray());

    private static ImmutableArray<double> Moved(ImmutableArray<double> flat, double dx, double dy) =>
        [.. flat.Select((v, i) => i % 2 == 0 ? v + dx : v + dy)];

    /// <summary>
    /// A clockwise ring is reversed, so the outline always runs counter-clockwise whatever the
    /// clipping produced.
    /// </summary>
    private static ImmutableArray<double> CounterClockwise(Coordinate[] ring, double dx, double dy) =>
        [.. (Orientation.IsCCW(ring) ? ring : ring.Reverse().ToArray())
            .SelectMany(c => new[] { c.X + dx, c.Y + dy })];
}
