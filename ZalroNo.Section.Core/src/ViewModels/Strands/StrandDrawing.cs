using System.Collections.Immutable;

using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A CAD file read for strand data: the circles in it and their layers, ready to be placed on a
/// section by where each sits in that drawing.
///
/// Several drawings are often in one file, each in its own section outline. So circles are owned
/// by the outline they lie in, and that outline supplies the offset.
/// </summary>
public sealed class StrandDrawing
{
    /// <summary>The smallest circle taken to be a single strand.</summary>
    ///
    /// <value>Nine millimetres.</value>
    public const double SmallestStrand_mm = 9;

    /// <summary>The largest circle taken to be a single strand; a boundary round a group is larger.</summary>
    ///
    /// <value>Eighteen millimetres.</value>
    public const double LargestStrand_mm = 18;

    /// <summary>How close two sizes must be to be the same size.</summary>
    ///
    /// <value>One millimetre.</value>
    public const double SameSize_mm = 1;

    /// <summary>
    /// Region numbers held with each circle index into this array for outline bounds and placement.
    /// </summary>
    private readonly ImmutableArray<CadRegion> _regions;

    // Each circle with the region whose outline holds it, or null for a loose circle.
    private readonly ImmutableArray<(CadBar Circle, int? Region)> _circles;
    /// <summary>
    /// These are never placed, only counted per picked layer.
    /// </summary>
    private readonly ImmutableArray<CadBar> _inAnOutlineThatDoesNotClose;

    /// <param name="drawing">The drawing to read the strand data from.</param>
    /// <param name="fileName">The drawing's name, without its folder. Kept, so the placement and each circle can say where they came from.</param>
    public StrandDrawing(CadDrawing drawing, string fileName)
    {
        ArgumentNullException.ThrowIfNull(drawing);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);

        // Compared ignoring case with the file a section was traced from.
        FileName = fileName;
        _regions = drawing.Regions;

        // Regions that could be a custom section outline own the bars drawn inside them.
        var sections = ImportCandidate.EachRegionOf(drawing)
            .Where(candidate => candidate.CouldBe(new SectionDeclaration.CustomOutline()))
            .Select(candidate => candidate.Index - 1)
            .Order()
            .ToList();
        var owned = sections
            .SelectMany(i => drawing.Regions[i].Bars.Select(bar => (bar, (int?)i)))
            .ToList();

        // Regions whose own outline is a circle, outside those sections, are loose circles.
        var round = drawing.Regions
            .Where((region, i) => region.OutlineIsABar && !sections.Contains(i))
            .Select(region => new CadBar(region.Outline, region.Layers.FirstOrDefault() ?? ""))
            .ToList();

        // A loose circle inside another circle is part of a group and is not read on its own.
        var loose = round
            .Where(circle => !owned.Any(o => Holds(o.bar, circle))
                && !round.Any(other => Holds(other, circle)))
            .ToList();

        // Loose circles in an outline that does not close are kept apart, so they can be counted.
        var inAnOutlineThatDoesNotClose = ImportCandidate.InAnOutlineThatDoesNotClose(drawing);
        // Circles owned by a section are kept whatever the unclosed-outline test says of them;
        // only loose circles are split out by it.
        var circles = owned.Concat(loose
            .Where(circle => !inAnOutlineThatDoesNotClose(circle.Centre))
            .Select(circle => (circle, (int?)null)))
            .ToList();
        _circles = [.. circles];
        // Each loose circle lands in exactly one of these two arrays, so none is both placed and
        // counted.
        _inAnOutlineThatDoesNotClose = [.. loose.Where(circle => inAnOutlineThatDoesNotClose(circle.Centre))];

        // Every layer with a circle on it, with how many of them are a strand size inside a section.
        Layers = [.. _circles.Concat(_inAnOutlineThatDoesNotClose.Select(c => (Circle: c, Region: (int?)null)))
            .GroupBy(c => c.Circle.Layer, StringComparer.OrdinalIgnoreCase)
            .Select(g => new StrandDrawingLayer(g.Key, g.Count(), g.Count(c => c.Region is not null && IsStrandSized(c.Circle.Diameter_mm))))
            .OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase)];

        // The layer with the most strand-sized circles, or failing that the one with the most circles.
        ProposedLayer = Layers
            .Where(l => l.StrandSized > 0)
            .MaxBy(l => l.StrandSized)?.Name
            ?? Layers.MaxBy(l => l.Circles)?.Name;
    }

    /// <summary>The CAD file the circles were read from, without its folder, for the preview and for the placement's note.</summary>
    /// <value>The file's name with extension, nothing more.</value>
    public string FileName { get; }

    /// <summary>Every layer with a circle on it, however many, ordered by name.</summary>
    /// <value>One entry per layer, its count of circles and of which are a strand size. Empty when the drawing has no circles in it at all.</value>
    public ImmutableArray<StrandDrawingLayer> Layers { get; }

    /// <summary>The layer the picker should start on: the one with the most strand-sized circles in a section outline, or, when there are none, the one with the most circles.</summary>
    /// <value>A layer's name, or <see langword="null"/> when the drawing has no circles on it.</value>
    public string? ProposedLayer { get; }

    /// <summary>
    /// The circles on <paramref name="layers"/> — any number of them, for a preview that overlays
    /// several — placed on <paramref name="section"/>.
    /// </summary>
    ///
    /// <param name="layers">The layers the circles are read from; never <see langword="null"/>. May be empty, which places nothing.</param>
    /// <param name="pickedOutline">The outline the picker names, or <see langword="null"/> when none was picked; needed only when the circles lie in several outlines.</param>
    /// <param name="section">The section the circles are placed on; never <see langword="null"/>.</param>
    /// <param name="unsizedAs_mm">The size to give a circle that does not match a listed size, or <see langword="null"/> to leave it unread.</param>
    public StrandDrawingPlacement Place(IReadOnlySet<string> layers, int? pickedOutline, GeometryState section, double? unsizedAs_mm)
    {
        // Both are checked before any circle is read.
        ArgumentNullException.ThrowIfNull(layers);
        ArgumentNullException.ThrowIfNull(section);

        // This keeps the order of _circles: owned circles by ascending region, then loose ones.
        var all = _circles.Where(c => layers.Contains(c.Circle.Layer)).ToList();

        // Circles in an outline that does not close are only counted, on the picked layers.
        var inAnOutlineThatDoesNotClose = _inAnOutlineThatDoesNotClose.Count(c => layers.Contains(c.Layer));

        // Each outline holding circles, the fullest first.
        ImmutableArray<StrandDrawingOutline> outlines = [.. all
            .Where(c => c.Region is not null)
            .GroupBy(c => c.Region!.Value)
            .Select(g => new StrandDrawingOutline(g.Key, _regions[g.Key].Outline.Bounds.Width.Millimeters, _regions[g.Key].Outline.Bounds.Height.Millimeters, g.Count()))
            .OrderByDescending(o => o.Circles).ThenBy(o => o.Region)];

        // A drawing with one outline uses it; one with several uses the one that was chosen.
        var owner = outlines.Length == 1 ? outlines[0].Region : outlines.FirstOrDefault(o => o.Region == pickedOutline)?.Region;
        // Past this point the circles to place are never empty. When no outline holds any, every
        // picked circle is loose and is placed, so the Min and Max taken over them below have
        // something to work on.
        if (all.Count == 0 || (outlines.Length > 1 && owner is null))
            return new StrandDrawingPlacement(StrandRowsText.FromCircles([]), null, outlines, 0, 0, inAnOutlineThatDoesNotClose, []);

        // With no owner, a null region matches, so the loose circles are the ones placed.
        var inOutline = all.Where(c => c.Region == owner).ToList();
        var elsewhere = all.Count(c => c.Region is not null && c.Region != owner);
        // Loose circles are the only ones with no region, so they are the ones counted here. With
        // no outline, the owner is null and they are placed rather than counted, leaving this at
        // zero. For example, 10 picked circles with 6 in the owner, 3 in another outline and 1
        // loose give elsewhere 3 and outside 1.
        var outside = all.Count - inOutline.Count - elsewhere;

        // An outline traced from this file at this size is placed where it was drawn.
        Func<CadBar, (double X, double Y)> at;
        string offset;
        // Both sizes must agree to within 1 mm. An outline of 400.6 × 900.4 on a 400 × 900 section
        // traced from this file is placed as drawn.
        if (owner is { } region && WasImportedFromThis(section, _regions[region]))
        {
            at = bar =>
            {
                // The centre goes through that region's own placement, not the shift used below.
                var c = Mm(_regions[region].Placed(bar).Centre);
                return (c.X, c.Y);
            };
            offset = StrandConfigurationCopy.PlacedAsDrawn(FileName);
        }
        else
        {
            var outline = owner is { } o ? _regions[o].Outline.Bounds : (BoundaryBox?)null;

            // The circles are centred across the section and sat on its bottom, measured from the
            // outline that holds them, or from the circles themselves when there is none.
            var (minX, maxX, minY) = outline is { } bounds
                ? (bounds.MinX.Millimeters, bounds.MaxX.Millimeters, bounds.MinY.Millimeters)
                : (inOutline.Min(c => c.Circle.Ring.Bounds.MinX.Millimeters),
                    inOutline.Max(c => c.Circle.Ring.Bounds.MaxX.Millimeters),
                    inOutline.Min(c => c.Circle.Ring.Bounds.MinY.Millimeters));
            // Worked example: a section 500 wide with bounds from 1200 to 1700 and bottom at 300
            // gives dx -1200 and dy -300. A centre at (1450, 350) then lands at (250, 50).
            var dx = section.OverallWidth / 2 - (minX + maxX) / 2;
            var dy = -minY;

            at = bar =>
            {
                var c = Mm(bar.Centre);
                return (c.X + dx, c.Y + dy);
            };
            // A section traced from this file whose size differs by more than 1 mm gets the
            // other-size note. Any other section with an outline gets the plain outline note.
            offset = outline is { } box
                ? IsTracedFrom(section)
                    ? StrandConfigurationCopy.PlacedByAnOutlineOfAnotherSize(FileName, box.Width.Millimeters, box.Height.Millimeters)
                    : StrandConfigurationCopy.PlacedByTheOutline(FileName)
                : "The drawing has no section outline round these circles, so they are placed by their own bottom centre on this section's bottom centre. Check their heights in the preview.";
        }

        // Sizes are matched on the unrounded diameter. The diameter rounded to 0.1 mm is kept only
        // for notes and for grouping unsized circles. Rows are sorted on Y rounded to 0.1 mm, so
        // centres at 49.96 and 50.04 share a row and run left to right. Labels number from 1 in
        // that order.
        var circles = inOutline
            .Select(c => (Centre: at(c.Circle), Diameter_mm: Math.Round(c.Circle.Diameter_mm, 1), Size: StrandSizeCatalog.Match(c.Circle.Diameter_mm)))
            .OrderBy(c => Math.Round(c.Centre.Y, 1))
            .ThenBy(c => c.Centre.X)
            .ToList();

        // Every circle not matched to a listed size is reported, even when unsizedAs_mm gave it a
        // size. Groups are keyed on the rounded diameter, and the first circle's match stands for
        // the group.
        return new StrandDrawingPlacement(
            StrandRowsText.FromCircles(circles.Select((c, i) => Circle(StrandConfigurationCopy.CircleLabel(i + 1), c.Centre, c.Diameter_mm, c.Size, unsizedAs_mm))),
            offset,
            outlines,
            elsewhere,
            outside,
            inAnOutlineThatDoesNotClose,
            [.. circles.Where(c => c.Size is not StrandSizeMatch.Sized)
                .GroupBy(c => c.Diameter_mm)
                .OrderBy(g => g.Key)
                .Select(g => new StrandDrawingUnsized(g.Key, g.Count(), g.First().Size))]);
    }

    /// <summary>The circle's placed size: a listed size verbatim, or the size it is to be taken as when it matches none, or a note of why it was not read.</summary>
    private static StrandCircle Circle(string label, (double X, double Y) at, double measured_mm, StrandSizeMatch match, double? unsizedAs_mm) => match switch
    {
        StrandSizeMatch.Sized size => new StrandCircle.Sized(label, at.X, at.Y, size.Diameter_mm),
        _ when unsizedAs_mm is { } as_mm => new StrandCircle.Sized(label, at.X, at.Y, as_mm),
        StrandSizeMatch.Between between => new StrandCircle.NotRead(label, at.X, at.Y, StrandConfigurationCopy.CircleBetweenSizes(measured_mm, between.Smaller_mm, between.Larger_mm)),
        StrandSizeMatch.NoSize => new StrandCircle.NotRead(label, at.X, at.Y, StrandConfigurationCopy.CircleNotAStrandSize(measured_mm)),
    };

    /// <summary>
    /// Only a voided outline traced from a drawing counts, and the file name is compared ignoring
    /// case.
    /// </summary>
    private bool IsTracedFrom(GeometryState section) =>
        section is VoidedOutlineGeometryState { Origin: GeometryOrigin.TracedDrawing origin }
        && string.Equals(origin.File, FileName, StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the section was traced from this file at this outline's size, to within a millimetre.</summary>
    private bool WasImportedFromThis(GeometryState section, CadRegion outline) =>
        IsTracedFrom(section)
        && Math.Abs(outline.Outline.Bounds.Width.Millimeters - section.OverallWidth) <= 1
        && Math.Abs(outline.Outline.Bounds.Height.Millimeters - section.OverallHeight) <= 1;

    // A circle holds another when it is strictly larger and its ring encloses the other's centre.
    private static bool Holds(CadBar outer, CadBar inner) =>
        outer.Diameter_mm > inner.Diameter_mm
        && outer.Ring.Encloses(inner.Centre);

    /// <summary>Whether a circle's size is that of a single strand, as opposed to the boundary around a group, which is larger.</summary>
    ///
    /// <param name="diameter_mm">The circle's own diameter, in millimetres.</param>
    ///
    /// <returns><see langword="true"/> when <paramref name="diameter_mm"/> lies from <see cref="SmallestStrand_mm"/> to <see cref="LargestStrand_mm"/>; otherwise <see langword="false"/>.</returns>
    internal static bool IsStrandSized(double diameter_mm) =>
        diameter_mm >= SmallestStrand_mm && diameter_mm <= LargestStrand_mm;

    /// <summary>
    /// Strips units, giving plain millimetres to match the section's overall sizes.
    /// </summary>
    private static (double X, double Y) Mm(Point point) => (point.X.Millimeters, point.Y.Millimeters);
}
