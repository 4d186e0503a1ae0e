using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
///     One shape the import thinks it has found in a dropped file — a concrete slab's outline, or its label.
///     A candidate already knows whether it could be those things; it doesn't classify, it reports. And it doesn't name
///     the shape either —
///     <see
///         cref="Services.Import.SectionDeclaration" />
///     does, once the candidate is dropped.
/// </summary>
public sealed record ImportCandidate {
    /// <summary>
    ///     The smallest a shape's width or height may be for it to be taken for a section.
    /// </summary>
    public const double SmallestSectionSide_mm = 50;

    /// <summary>
    ///     Holes less solid than this read as lettering rather than voids.
    /// </summary>
    private const double LeastSolidVoid = 0.8;

    /// <summary>
    ///     Annotations at least this long, or running over more than one line, are taken for captions.
    /// </summary>
    private const int ShortestCaption = 25;

    /// <summary>
    ///     What splits a caption over more than one line.
    /// </summary>
    private const char LineBreak = '\n';

    private readonly bool _liesOutsideEveryOutline;

    /// <summary>
    /// Every annotation of the drawing, not only captions; the printed size beside rings is looked
    /// for here.
    /// </summary>
    private readonly IReadOnlyList<CadAnnotation> _drawingText;

    private ImportCandidate(CadRegion region,
        int index,
        IReadOnlyList<CadAnnotation> captionsInside,
        IReadOnlyList<CadAnnotation> drawingText,
        bool insideABoundaryThatWouldNotClose,
        bool liesInAnOutlineThatDoesNotClose,
        bool liesOutsideEveryOutline) {
        Region = region;
        Index = index;
        CaptionsInside = captionsInside;
        _drawingText = drawingText;
        IsInsideABoundaryThatWouldNotClose = insideABoundaryThatWouldNotClose;
        LiesInAnOutlineThatDoesNotClose = liesInAnOutlineThatDoesNotClose;

        _liesOutsideEveryOutline = liesOutsideEveryOutline;
    }

    /// <summary>The shape the import found.</summary>
    public CadRegion Region { get; }

    /// <summary>
    ///     Its place among the drawing's regions — 1 for the first, 2 for the second.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Only captions that lie inside this outline.
    /// </summary>
    private IReadOnlyList<CadAnnotation> CaptionsInside { get; }

    /// <summary>
    /// Set when the first outline point falls inside a boundary cut short; CouldBe refuses such a
    /// shape.
    /// </summary>
    private bool IsInsideABoundaryThatWouldNotClose { get; }

    /// <summary>
    ///     This shape lies inside an outline that wouldn't close — one the drawing's tracing gave up on and did not read.
    /// </summary>
    public bool LiesInAnOutlineThatDoesNotClose { get; }

    /// <summary>
    ///     A bar-shaped, strand-sized outline with no voids or bars of its own, lying outside every other outline of the
    ///     drawing.
    /// </summary>
    public bool IsAStrandOutsideEveryOutline
        => _liesOutsideEveryOutline
           && Region.OutlineIsABar
           && VoidCount == 0
           && BarCount == 0
           && StrandDrawing.IsStrandSized(Width_mm);

    /// <summary>
    ///     The outline's width.
    /// </summary>
    public double Width_mm => Region.Outline.Points.Max(p => p.X.Millimeters) - Region.Outline.Points.Min(p => p.X.Millimeters);

    /// <summary>The outline's height.</summary>
    public double Height_mm => Region.Outline.Points.Max(p => p.Y.Millimeters) - Region.Outline.Points.Min(p => p.Y.Millimeters);

    /// <summary>The section's area, net of its holes.</summary>
    public double Area_mm2 => Region.NetArea.SquareMillimeters;

    /// <summary>The number of voids in the shape.</summary>
    public int VoidCount => Region.Holes.Length;

    /// <summary>The number of bars drawn inside the shape.</summary>
    public int BarCount => Region.Bars.Length;

    /// <summary>
    ///     The shape as it demonstrates itself: its size and what it opens up — "1420 × 200 mm, 1 void".
    ///     Never its name; the import can't see that.
    /// </summary>
    public string Label
        => string.Format(CultureInfo.InvariantCulture,
                         "{0:0} × {1:0} mm, {2}{3}{4}",
                         Width_mm,
                         Height_mm,
                         VoidCount switch { 0 => "solid", 1 => "1 void", var n => $"{n} voids" },
                         BarCount switch { 0 => string.Empty, 1 => ", 1 bar", var n => $", {n} bars" },
                         Copies == 1 ? string.Empty : $" ×{Copies}");

    /// <summary>The layers it was drawn on.</summary>
    public string Layers => string.Join(", ", Region.Layers);

    /// <summary>
    ///     The size the drawing prints beside the given rings.
    /// </summary>
    public PrintedDiameter PrintedSizeBeside(IEnumerable<CadBar> rings) => PrintedDiameter.Beside(rings, _drawingText);

    /// <summary>
    ///     Whether this shape could answer to the declaration: big enough to be a slab, not a caption box, its holes not
    ///     lettering, not lying inside a boundary that was cut short, and — for a hollow-core slab — lying flat.
    /// </summary>
    public bool CouldBe(SectionDeclaration declaration)
        => IsBigEnough
           && !IsACaptionBox
           && !ItsInsidesAreLettering
           && !IsInsideABoundaryThatWouldNotClose
           && declaration.Match(_ => true, _ => LiesFlat);

    /// <summary>Wider than it is tall, as a hollow-core slab is drawn.</summary>
    private bool LiesFlat => Width_mm > Height_mm;

    /// <summary>
    /// One side reaching 50 mm is enough, so a 40 × 60 shape passes. Only a shape under 50 mm both
    /// ways fails.
    /// </summary>
    private bool IsBigEnough => Width_mm >= SmallestSectionSide_mm || Height_mm >= SmallestSectionSide_mm;

    /// <summary>
    /// A long caption inside a shape with no voids makes it a caption box. Short, single-line text
    /// doesn't count.
    /// </summary>
    private bool IsACaptionBox => VoidCount == 0 && CaptionsInside.Count > 0;

    /// <summary>
    /// VoidCount / 2 is integer division. With one void, that one hole under 0.8 solidity is
    /// enough. With three voids, two are needed.
    /// </summary>
    private bool ItsInsidesAreLettering
        => VoidCount > 0 && Region.Holes.Count(h => h.Solidity < LeastSolidVoid) > VoidCount / 2;

    /// <summary>How many of the drawing's shapes this candidate stands for.</summary>
    public int Copies { get; private init; } = 1;

    /// <summary>
    ///     Every region of the drawing as a candidate. Shapes that lie on top of one another fuse into one copy, with a
    ///     count.
    /// </summary>
    public static IReadOnlyList<ImportCandidate> From(CadDrawing drawing)
        => [.. EachRegionOf(drawing)
               .GroupBy(c => c.Fingerprint)
               .Select(g => g.First() with { Copies = g.Count() })];

    /// <summary>
    ///     Every region of the drawing as a candidate, each with the captions lying inside it, whether it lies inside a
    ///     boundary that was cut short or left open, and whether it lies outside every other region.
    /// </summary>
    public static IReadOnlyList<ImportCandidate> EachRegionOf(CadDrawing drawing)
    {
        ArgumentNullException.ThrowIfNull(drawing);

        // Only text of 25 or more characters, or with a line break, counts as a caption.
        List<CadAnnotation> captions =
            drawing.Annotations
                   .Where(a => a.Text.Length >= ShortestCaption || a.Text.Contains(LineBreak))
                   .ToList<CadAnnotation>();

        // A path with fewer than three corners encloses nothing, so it is dropped before the
        // enclosure tests.
        var cutFragments = drawing.BoundariesCutShort
                                  .Select(path => path.Resolve())
                                  .Where(corners => corners.Count >= 3)
                                  .ToList();

        // Built once, so the rejected paths are resolved once rather than for every region.
        Func<Point, bool> inAnOutlineThatDoesNotClose = InAnOutlineThatDoesNotClose(drawing);

        // Index is 1-based. Only the outline's first point stands for the shape in the cut-short
        // and open-outline tests, so every outline needs at least one point. A region is outside
        // every outline only if no other region, an identical copy included, encloses its centre.
        return [.. drawing.Regions.Select((region, i) => new ImportCandidate(
                                              region,
                                              i + 1,
                                              [.. captions.Where(c => region.Outline.Encloses(c.Position))],
                                              drawing.Annotations,
                                              cutFragments.Any(f => Encloses(f, region.Outline.Points[0])),
                                              inAnOutlineThatDoesNotClose(region.Outline.Points[0]),
                                              !drawing.Regions.Where((_, j) => j != i)
                                                      .Any(other => other.Outline.Encloses(new CadBar(
                                                                                               region
                                                                                                   .Outline,
                                                                                               "")
                                                                                           .Centre))))];
    }

    /// <summary>
    ///     The boundary-that-wouldn't-close test: whether a point lies inside any traced path the drawing rejected without
    ///     reading its boundary.
    /// </summary>
    public static Func<Point, bool> InAnOutlineThatDoesNotClose(CadDrawing drawing)
    {
        ArgumentNullException.ThrowIfNull(drawing);

        // Rejected paths whose boundary was still read don't count as open.
        var leftOpen = drawing.Rejections
                              .OfType<CadRejection.Traced>()
                              .Where(rejection => !rejection.TheBoundaryWasStillRead)
                              .Select(rejection => rejection.Path.Resolve())
                              .Where(corners => corners.Count >= 3)
                              .ToList();

        // With no rejected paths left, this is always false.
        return point => leftOpen.Any(corners => Encloses(corners, point));
    }

    /// <summary>
    ///     What the candidate is made of — its outline from the bottom-left origin, voids, bars, area, layers and whether
    ///     it could be a section — so that identical shapes share it.
    /// </summary>
    private string Fingerprint
        => string.Create(CultureInfo.InvariantCulture,
                         $"{string.Join(';', Region.OnBottomLeftOrigin().Outline.Points.Select(p => string.Create(CultureInfo.InvariantCulture, $"{p.X.Millimeters:0.00},{p.Y.Millimeters:0.00}")))}|"
                         + $"{VoidCount}|{BarCount}|{Area_mm2:0.0}|{Layers}|{CouldBe(new SectionDeclaration.CustomOutline())}");

    private static bool Encloses(IReadOnlyList<Point> corners, Point point)
    {
        var inside = false;

        // j starts at the last corner, so the first edge runs from the last corner back to the
        // first and closes the ring.
        for (int i = 0, j = corners.Count - 1; i < corners.Count; j = i++)
        {
            double xi = corners[i].X.Millimeters, yi = corners[i].Y.Millimeters;
            double xj = corners[j].X.Millimeters, yj = corners[j].Y.Millimeters;

            // Ray casting, even-odd rule: an edge counts only if it straddles the point's height,
            // which also keeps yj − yi from being zero. Each edge crossed to the right of the
            // point flips the answer.
            if (yi > point.Y.Millimeters != yj > point.Y.Millimeters
                && point.X.Millimeters < ((xj - xi) * (point.Y.Millimeters - yi) / (yj - yi)) + xi)
            {
                // Square (0,0),(10,0),(10,10),(0,10) with point (5,5): only the edges at x=10 and
                // x=0 straddle y=5. Only 5 < 10 flips, so there is one crossing and the point is
                // inside.
                inside = !inside;
            }
        }

        return inside;
    }
}
