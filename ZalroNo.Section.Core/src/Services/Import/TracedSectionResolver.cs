using System.Collections.Immutable;

using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>Shapes what the reading offered into the state every other decision reads.</summary>
public static class TracedSectionResolver
{
    public static TracedSection Resolve(
        CadRegion region,
        SectionDeclaration declaration,
        IReadOnlyList<DeclaredRing> rings,
        IReadOnlyList<DeclaredMark> marks,
        string file,
        DateOnly tracedOn)
    {
        ArgumentNullException.ThrowIfNull(region);
        ArgumentNullException.ThrowIfNull(declaration);
        ArgumentNullException.ThrowIfNull(rings);
        ArgumentNullException.ThrowIfNull(marks);
        // File must be non-blank because it is stored as the origin's File.
        ArgumentException.ThrowIfNullOrWhiteSpace(file);

        // Everything the model holds is on the bottom-left origin every other feature uses, and
        // what was read is not, so what the model takes is written here once.
        var region_bottom = region.OnBottomLeftOrigin();

        // Both placements run before any state is built, so a refused ring or mark throws before
        // any geometry exists and nothing partial is returned.
        var placed = Placed(region, rings);
        var blocks = PlacedMarks(region, marks);
        var outline = SectionOutline.Explicit.Of(region_bottom.Outline);

        // A declared void is a ring, so it reaches the model as one exactly as a hole the drawing
        // carried does, and the two read back as one holes list (CustomOutlineSectionReader).
        var holes = VoidsOf(placed);
        // The drawing's own holes come first and the declared voids follow, and this order is the
        // order the holes list is read back in.
        var voids = region_bottom.Holes
            .Concat(holes)
            .Select(VoidShape.Explicit.Of)
            .ToList();
        // A List<VoidShape> is needed for the geometry states and the origin takes the explicit
        // type, and List<T> is not covariant, so this is a second list over the same shapes.
        List<VoidShape> voidShapes = [.. voids];

        var bars = BarsOf(placed);
        var markBars = MarkBarsOf(blocks);
        var ringStrands = StrandsOf(placed);
        var markStrands = MarkStrandsOf(blocks);
        // ImmutableList.AddRange returns a new list and leaves bars as it was, so bars.Count below
        // still counts only ring bars. For example, 3 ring bars and 2 mark bars give 5 in
        // reinforcement and 3 in the count.
        var reinforcement = bars.AddRange(markBars);

        // Each count is taken from its own list, so mark bars and mark strands are reported apart
        // from ring bars and ring strands.
        var declared = GeometryOrigin.DeclaredRings.Of(
            holes.Count, bars.Count, ringStrands.Count, markStrands.Count, markBars.Count);

        // The voids passed here include the drawing's holes and the declared voids, so
        // AsReadVoids_mm records both.
        var origin = OriginOf(region, outline, voids, file, tracedOn, declared);

        // The geometry is one state per shape, and each carries the drawing's own reading as its
        // origin.
        var geometry = declaration.Match<GeometryState>(
            customOutline: _ => CustomOutlineGeometryState.Create(outline, voidShapes) with { Origin = origin },
            hollowCoreSlab: _ => HollowCoreGeometryState.Create(outline, voidShapes) with { Origin = origin });

        // This is the strand declaration with the largest nominal diameter across rings and marks,
        // or null when none is a strand. OrderByDescending is stable, so on a tie the first
        // declared wins, rings before marks.
        var governing = Governing(rings, marks);
        List<StrandState> strands = [.. ringStrands, .. markStrands];

        // StrandGrade is null whenever no ring or mark was declared a strand.
        return new TracedSection(
            Geometry: geometry,
            Bars: reinforcement,
            Strands: LayoutOf(strands, governing),

            // The certified strand a declaration names, whenever a declaration names one. The
            // reader without a declaration names none, and a national layout diameter is not its
            // place to name (StrandCatalog.Components).
            StrandGrade: governing?.Grade);
    }

    /// <summary>
    /// The strands as the model holds them — one per declared ring, each carrying the area of the
    /// strand it is.
    /// </summary>
    /// <remarks>
    /// A traced section may hold bars and no strands: the drawing pattern is separate from the
    /// prestressing condition, and a drawing nobody declared still certifies. Only
    /// strands need a layout, so a drawing with none is a layout nobody took.
    /// </remarks>
    private static PrestressLayout LayoutOf(List<StrandState> strands, RingDeclaration.Strands? governing)
    {
        // With no strands, governing may be null and is never read.
        if (strands.Count == 0)
        {
            return new DiscreteStrands();
        }

        // The governing declaration is the one allowed to stand in for a size the drawing did not
        // carry (e4), so it also dimensions a strand drawn without its own ring.
        ArgumentNullException.ThrowIfNull(governing);

        // Every strand already carries its own A_p. The governing declaration supplies only the
        // layout-wide diameter and default area.
        return new DiscreteStrands
        {
            Strands = [.. strands],
            IndividualStrandDiameter_mm = governing.NominalDiameter_mm,
            DefaultIndividualStrandArea_mm2 = governing.A_p_mm2
        };
    }

    /// <summary>Each declared strand, on its ring's own centre.</summary>
    private static List<StrandState> StrandsOf(IEnumerable<(CadBar Bar, RingDeclaration Declaration)> declared) =>
        declared.SelectMany(d => d.Declaration.Match<IEnumerable<StrandState>>(
            ignored: _ => [],
            bars: _ => [],
            strands: s => [StrandAt(d.Bar.Centre, s)],
            @void: _ => []))
        .ToList();

    /// <summary>
    /// The marks a declaration rode in on, positioned as the drawing places them.
    /// </summary>
    /// <remarks>
    /// A block mark has nothing of its own — no layers, no ring to measure — so it rides in on its
    /// insert, and the position is the insert's, never the block's base point (the block's own
    /// drawn entities are not data). A mark draws no ring, so one declared a void is
    /// refused here.
    /// </remarks>
    private static List<(Point Position, RingDeclaration Declaration)> PlacedMarks(CadRegion region, IReadOnlyList<DeclaredMark> marks)
    {
        var placed = new List<(Point Position, RingDeclaration Declaration)>();

        foreach (var declared in marks)
        {
            // Only marks the reader offered may be declared. One unknown mark refuses the whole
            // import.
            if (!region.Marks.Contains(declared.Mark))
            {
                throw new ArgumentException("A mark the reader did not offer cannot be declared into the section.", nameof(marks));
            }

            // Only a void declaration is refused here. Ignored, bar and strand marks all pass
            // through and are placed.
            var items = declared.Declaration.Match(
                ignored: _ => true,
                bars: _ => true,
                strands: _ => true,
                @void: _ => false);
            if (!items)
            {
                throw new ArgumentException("A block mark draws no ring, so it encloses no area and cannot be a void.", nameof(marks));
            }

            // The position comes from the region's placement of the offered mark, not from the
            // declaration.
            placed.Add((region.Placed(declared.Mark).Position, declared.Declaration));
        }

        return placed;
    }

    private static List<StrandState> MarkStrandsOf(
        IEnumerable<(Point Position, RingDeclaration Declaration)> marks) =>
        marks.SelectMany(m => m.Declaration.Match<IEnumerable<StrandState>>(
            ignored: _ => [],
            bars: _ => [],
            strands: s => [StrandAt(m.Position, s)],
            @void: _ => []))
        .ToList();

    private static ImmutableList<ReinforcementBarState> MarkBarsOf(
        IEnumerable<(Point Position, RingDeclaration Declaration)> marks) =>
        [.. marks.SelectMany(m => m.Declaration.Match<IEnumerable<ReinforcementBarState>>(
            ignored: _ => [],

            // A block mark measures nothing, so the diameter is the declaration's, never a block
            // attribute read (the block's own drawn entities and attributes are not data).
            bars: b =>
            {
                double diameter;
                // A null, zero or negative diameter is refused. A declared 0 throws rather than
                // making a bar with no area.
                if (b.Diameter_mm is { } declared && declared > 0)
                {
                    diameter = declared;
                }
                else
                {
                    throw new ArgumentException("A block mark measures nothing, so a bar declared on one must state its diameter.", nameof(marks));
                }

                return [ReinforcementBarState.Create(m.Position.X.Millimeters, m.Position.Y.Millimeters, diameter)];
            },
            strands: _ => [],
            @void: _ => []))];

    /// <summary>
    /// A traced strand, as the drawing placed it and as the declaration carried its certified
    /// size — not the drafting defaults a bar in the same place takes.
    /// </summary>
    private static StrandState StrandAt(Point centre, RingDeclaration.Strands strands) =>
        StrandState.Create(centre.X.Millimeters, centre.Y.Millimeters, 1) with
        {
            A_p_strand_mm2 = strands.A_p_mm2,
            InitialStress_MPa = strands.InitialStress_MPa
        };

    /// <summary>
    /// The strand a drawing with no ring of its own to carry one is dimensioned by — the largest
    /// any declaration names, because a mixed declaration is refused.
    /// </summary>
    private static RingDeclaration.Strands? Governing(
        IReadOnlyList<DeclaredRing> rings, IReadOnlyList<DeclaredMark> marks) =>
        rings.Select(r => r.Declaration)
            .Concat(marks.Select(m => m.Declaration))
            .OfType<RingDeclaration.Strands>()
            .OrderByDescending(s => s.NominalDiameter_mm)
            .FirstOrDefault();

    /// <summary>
    /// Each declared ring, placed through the region it was read with, so it moves to the
    /// bottom-left origin by the same amount as the outline and the drawing's holes.
    /// </summary>
    private static List<(CadBar Bar, RingDeclaration Declaration)> Placed(CadRegion region, IReadOnlyList<DeclaredRing> rings)
    {
        var placed = new List<(CadBar Bar, RingDeclaration Declaration)>();

        foreach (var declared in rings)
        {
            // Rings are matched by equal bounds, not by instance, so a declared ring is found
            // again among those the reader offered. None matching means the reader never offered
            // it, and two or more means a duplicate circle.
            var matches = region.Bars.Where(ring => ring.Ring.Bounds == declared.Bar.Ring.Bounds).ToList();
            if (matches.Count != 1)
            {
                // A duplicate in the drawing is a fault in it, never twice the reinforcement. A
                // circle at the same place and the same size cannot be told apart from its copy,
                // so a duplicate is simply refused.
                throw new ArgumentException(matches.Count == 0
                    ? "A ring the reader did not offer cannot be declared into the section."
                    : "Two offered rings are drawn in the same place at the same size, so which one a declaration means cannot be told. Delete the duplicate circle and import again.", nameof(rings));
            }

            // The offered ring is placed, not the declared copy, so a declaration carries no
            // geometry of its own into the section.
            placed.Add((region.Placed(matches[0]), declared.Declaration));
        }

        return placed;
    }

    /// <summary>The voids the declarations carry.</summary>
    /// <remarks>
    /// A void is a ring, and a ring reaches the model the same way whether the drawing drew it as a
    /// hole or a declaration named it one, so a punched-out section needs nothing drawn inside it.
    /// </remarks>
    private static List<BoundaryRing> VoidsOf(IEnumerable<(CadBar Bar, RingDeclaration Declaration)> declared) =>
        [.. declared.SelectMany(d => d.Declaration.Match<IEnumerable<BoundaryRing>>(
            ignored: _ => [],
            bars: _ => [],
            strands: _ => [],
            @void: _ => [d.Bar.Ring]))];

    /// <summary>
    /// Each declared bar, on its ring's centre, at the declared diameter or, where none is
    /// declared, the diameter the ring was drawn at.
    /// </summary>
    private static ImmutableList<ReinforcementBarState> BarsOf(IEnumerable<(CadBar Bar, RingDeclaration Declaration)> declared) =>
        [.. declared.SelectMany(d => d.Declaration.Match<IEnumerable<ReinforcementBarState>>(
            ignored: _ => [],
            bars: b => [ReinforcementBarState.Create(d.Bar.Centre.X.Millimeters, d.Bar.Centre.Y.Millimeters, b.Diameter_mm ?? d.Bar.Diameter_mm)],
            strands: _ => [],
            @void: _ => []))];

    /// <summary>
    /// The drawing's own reading, as the model holds it.
    /// </summary>
    /// <remarks>
    /// What was declared is counted beside it, never in place of it.
    /// </remarks>
    private static GeometryOrigin.TracedDrawing OriginOf(
        CadRegion region,
        SectionOutline.Explicit outline,
        IEnumerable<VoidShape.Explicit> holes,
        string file,
        DateOnly tracedOn,
        GeometryOrigin.DeclaredRings declarations) => new()
        {
            File = file,

            // Nothing in DWG says what a layer means, so every
            // layer the reading used is reported rather than one guessed at — a drawing of
            // several is one only the person reading it can tell apart.
            Layer = LayerNameOf(region.Layers),
            TracedOn = tracedOn,
            AsRead_mm = outline.Boundary_mm,
            AsReadVoids_mm = [.. holes.Select(h => h.Boundary_mm)],
            Closure = region.Closure.AnythingWasClosed
                ? new GeometryOrigin.ClosedGaps
                {
                    Rings = region.Closure.RingsClosed,
                    LargestGap_mm = region.Closure.LargestGap_mm
                }
                : null,
            Declarations = declarations
        };

    /// <summary>
    /// IsDefaultOrEmpty also covers a default ImmutableArray, which cannot be enumerated. For
    /// example, ["A", "B"] gives "A, B" and an empty array gives "not recorded".
    /// </summary>
    private static string LayerNameOf(ImmutableArray<string> layers) =>
        layers.IsDefaultOrEmpty ? "not recorded" : string.Join(", ", layers);
}
