using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Objects;
using ACadSharp.Objects.Collections;
using ACadSharp.Tables;
using ACadSharp.Types.Units;

using UnitsNet;

using BoundaryRing = ZalroNo.Section.DomainObjects.Geometry.BoundaryRing;
using EllipseFrame = ZalroNo.Section.DomainObjects.Geometry.EllipseFrame;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;
using TracedPath = ZalroNo.Section.DomainObjects.Geometry.TracedPath;
using TracedVertex = ZalroNo.Section.DomainObjects.Geometry.TracedVertex;

namespace ZalroNo.Section.Cad;

/// <summary>
/// Opens a DXF or DWG and decides, boundary by boundary, what the drawing says is a section.
/// </summary>
public static partial class CadDrawingReader
{
    /// <summary>
    /// The same vertex count is used for circles and for ellipses, both full and traced.
    /// </summary>
    private const int CircleVertexCount = 128;
    private const double WholeTurnTolerance = 1e-9;

    // Drawings are parsed one at a time.
    private static readonly Lock AcadSharp = new();

    /// <summary>
    /// Reads a CAD file from disk. Whether it is DXF or DWG is decided by the file itself.
    /// </summary>
    public static CadDrawing Read(string path, CadReadOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(options);

        // The stream is disposed when Read returns, after the drawing has been fully parsed from
        // it.
        using var stream = File.OpenRead(path);
        return Read(stream, Path.GetFileName(path), options);
    }

    /// <summary>
    /// Reads a CAD file from a stream. <paramref name="source"/> is the name used in messages
    /// and in the result, since a stream has none of its own.
    /// </summary>
    public static CadDrawing Read(Stream stream, string source, CadReadOptions options)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentNullException.ThrowIfNull(options);

        // The unit is resolved before any entity is read, so every coordinate below is converted
        // by the same factor. An unstated or unknown unit throws before anything is read.
        var document = Parse(stream, source);
        var resolution = ResolveUnit(document.Header.InsUnits, options.Units, source);
        var millimetresPerUnit = resolution.Unit.MillimetresPerUnit;
                var rings = new List<CadNamedRing>();
        var pieces = new List<CadSegment>();
        var rejections = ImmutableArray.CreateBuilder<CadRejection>();
        var symbols = ImmutableArray.CreateBuilder<CadPlacedSymbol>();
        var annotations = ImmutableArray.CreateBuilder<CadAnnotation>();
        var brokenLines = new List<CadBrokenLine>();

        // Pieces on a layer left out of the reading are not part of any region, but they may
        // still close a ring together with the pieces that are read. What closes that way only
        // takes off placements whose outline was never read.
        var placementsWhoseRingWentUnread = new HashSet<int>();
        var excludedPieces = new List<CadSegment>();

        // Only layers something is actually drawn on are reported.
        var layersDrawnOn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Flatten fills rejections and symbols as it walks. Each entity's placements are positions
        // in that symbols list.
        foreach (var flattened in CadBlockWalk.Flatten(
            document.Entities, 8, rejections, symbols, millimetresPerUnit))
        {
            var (entity, fromASquashedBlock, placements, layer) = flattened;

            // The layer is recorded before the layer filter, so a layer left out of the reading is
            // still listed when something is drawn on it.
            layersDrawnOn.Add(layer);

            if (!options.Layers.Includes(layer))
            {
                // A dashed entity on a left-out layer is dropped whole. It is neither set aside to
                // close rings nor handed to the loop assembly.
                if (!DrawsABrokenLine(entity))
                {
                    SetAsideOnAnUntickedLayer(
                        entity, layer, millimetresPerUnit, fromASquashedBlock,
                        placements, placementsWhoseRingWentUnread, excludedPieces);
                }
                continue;
            }

            // Text is tested before the dashed check, so text drawn with a dashed line type is
            // still kept as an annotation.
            if (Annotation(entity, layer, millimetresPerUnit) is { } annotation)
            {
                annotations.Add(annotation);
                continue;
            }

            // A dashed line is not a boundary. It is how the drawing says "this is construction",
            // "cut short" or "hidden". It is set aside whole and handed to the loop assembly, which
            // reads from it where a boundary was cut short.
            if (DrawsABrokenLine(entity))
            {
                if (BrokenLine(entity, millimetresPerUnit, fromASquashedBlock) is { } gap)
                    brokenLines.Add(gap);
                continue;
            }

            switch (ReadEntity(entity, millimetresPerUnit, fromASquashedBlock))
            {
                case CadEntityReading.Boundary boundary:
                    rings.Add(new CadNamedRing(Name(entity, layer), layer,
                        boundary.Ring, placements, 0.0, null));
                    break;
                case CadEntityReading.Piece piece:
                    pieces.Add(new CadSegment(Name(entity, layer), layer, piece.Corners, placements));
                    break;
                case CadEntityReading.RefusedTraced refusedTraced:
                    rejections.Add(new CadRejection.Traced
                    {
                        Entity = Name(entity, layer),
                        Reason = refusedTraced.Reason,
                        Path = refusedTraced.Path,
                        TheBoundaryWasStillRead = false,
                    });
                    break;
                case CadEntityReading.RefusedUntraced refusedUntraced:
                    rejections.Add(new CadRejection.Untraced
                    {
                        Entity = Name(entity, layer),
                        Reason = refusedUntraced.Reason,
                    });
                    break;
                case CadEntityReading.NotABoundary:
                    break;
            }
        }

        // Open pieces on the read layers are joined into rings under the closure policy; the
        // dashed lines tell where a boundary was cut short.
        var (assembled, assemblyRejections, refused) = CadLoopAssembly.Assemble(
            pieces, options.Closure, brokenLines);
        rings.AddRange(assembled);
        rejections.AddRange(assemblyRejections);

        // Placements whose pieces close a ring only together with the pieces left out drew an
        // outline as well.
        var closedOnTheUntickedLayers = PlacementsClosedOnUntickedLayers(
            pieces, excludedPieces, options.Closure);
        placementsWhoseRingWentUnread.UnionWith(closedOnTheUntickedLayers);

        var (nested, regionRejections) = CadRegionNesting.Group(rings);
        rejections.AddRange(regionRejections);

        // A symbol placement that drew a ring is part of an outline, not a mark inside one. The
        // same holds for a placement whose outline was drawn on a layer left out.
        var symbolsThatDrewARing = rings
            .SelectMany(r => r.Placements)
            .ToHashSet();
        // A placement whose outline closed only with left-out pieces is treated the same as one
        // that drew a read ring.
        symbolsThatDrewARing.UnionWith(placementsWhoseRingWentUnread);

        // A placement is an index into the symbols list, so this filter must see the full list in
        // its original order. Removing or reordering symbols before it would take off the wrong
        // marks.
        var marks = symbols
            .Where((symbol, i) => !symbolsThatDrewARing.Contains(i)
                && options.Layers.Includes(symbol.Layer))
            .ToList();

        // Read on the flattened drawing rather than in block coordinates, so a mark drawn
        // inside a block lands in the outline its eye is drawn in.
        nested = nested
            .Select(r => r with { Marks = CadRegionNesting.MarksInside(r, marks) })
            .ToImmutableArray();

        // The reported symbols include placements that drew part of an outline. Only the marks
        // used inside regions leave those out.
        var placedOnTickedLayers = symbols
            .Where(s => options.Layers.Includes(s.Layer))
            .ToImmutableArray();

        return new CadDrawing
        {
            Source = source,
            Unit = resolution,
            Layers = LayersOf(document, layersDrawnOn, symbols),
            Regions = nested.ToImmutableArray(),
            Rejections = rejections.ToImmutable(),
            EntitiesDrawnDashed = brokenLines.Count,
            BoundariesCutShort = refused,
            Symbols = [.. placedOnTickedLayers],
            Annotations = annotations.ToImmutable(),
            SheetFields = SheetFieldsOf(document, options),
        };
    }

    /// <summary>
    /// Reads an entity on a layer left out of the reading: its open pieces are kept in
    /// <paramref name="excludedPieces"/> to close rings with, and the placements of a closed
    /// boundary are noted as having drawn an outline.
    /// </summary>
    private static void SetAsideOnAnUntickedLayer(
        Entity entity, string layer, double millimetresPerUnit, bool fromASquashedBlock,
        ImmutableArray<int> placements, HashSet<int> placementsWhoseRingWentUnread,
        List<CadSegment> excludedPieces)
    {
        // Refusals on a left-out layer are not reported. Only what can close or mark a ring is
        // kept.
        switch (ReadEntity(entity, millimetresPerUnit, fromASquashedBlock))
        {
            case CadEntityReading.Boundary:
                // A boundary on a layer left out still drew its placements' outline.
                if (!placements.IsEmpty)
                    placementsWhoseRingWentUnread.UnionWith(placements);
                break;
            case CadEntityReading.Piece piece:
                excludedPieces.Add(new CadSegment(
                    Name(entity, layer), layer, piece.Corners, placements));
                break;
            case CadEntityReading.RefusedTraced:
            case CadEntityReading.RefusedUntraced:
            case CadEntityReading.NotABoundary:
                break;
        }
    }

    /// <summary>
    /// The placements of the rings that close among <paramref name="excludedPieces"/>, and of
    /// those that close when they are added to <paramref name="pieces"/>. The rings are only
    /// read for their placements and never added to the drawing.
    /// </summary>
    private static IEnumerable<int> PlacementsClosedOnUntickedLayers(
        List<CadSegment> pieces, List<CadSegment> excludedPieces,
        CadClosurePolicy closure)
    {
        var withPlacements = excludedPieces.Where(p => !p.Placements.IsEmpty).ToList();
        // && binds tighter than ||, so this returns nothing when no piece was left out, or when no
        // piece on either side came from a symbol placement. Without placements on any piece, no
        // ring closed here could take off a mark.
        if (excludedPieces.Count == 0 || withPlacements.Count == 0 &&
            !pieces.Any(p => !p.Placements.IsEmpty))
            return [];

        var onUntickedLayers = ClosureOnTheUntickedLayers(closure);

        // Two passes. The first closes rings among the left-out pieces that carry placements. The
        // second closes rings that mix read and left-out pieces. The same index may come back more
        // than once, which the set it is unioned into absorbs.
        return
        [
            .. PlacementsOfRingsClosedBy(withPlacements, onUntickedLayers),
            .. PlacementsOfRingsClosedBy([.. pieces, .. excludedPieces], onUntickedLayers),
        ];
    }

    private static IEnumerable<int> PlacementsOfRingsClosedBy(
        List<CadSegment> pieces, CadClosurePolicy closure)
    {
        // No dashed lines are passed, so nothing is read as cut short. The rejections are dropped
        // because these rings never reach the drawing.
        var (rings, _, _) = CadLoopAssembly.Assemble(pieces, closure, []);
        return rings.SelectMany(r => r.Placements);
    }

    /// <summary>
    /// The closure policy used together with the pieces left out. Boundaries closed by name are
    /// named on the read layers only, so there an open boundary is refused instead.
    /// </summary>
    private static CadClosurePolicy ClosureOnTheUntickedLayers(CadClosurePolicy closure) => closure switch
    {
        CadClosurePolicy.RefuseAnOpenBoundary => closure,
        CadClosurePolicy.SnapANearlyClosedBoundary => closure,
        CadClosurePolicy.CloseTheseNamedBoundaries => new CadClosurePolicy.RefuseAnOpenBoundary(),
    };

    /// <summary>
    /// A coordinate of 200 at 10 mm per unit gives 2000 mm.
    /// </summary>
    internal static Point At(double x, double y, double millimetresPerUnit) =>
        new(Length.FromMillimeters(x * millimetresPerUnit),
            Length.FromMillimeters(y * millimetresPerUnit));

    private static ImmutableArray<string> LayersOf(
        CadDocument document,
        HashSet<string> layersDrawnOn,
        ImmutableArray<CadPlacedSymbol>.Builder symbols)
    {
        // The set is copied so the caller's set is not changed, and it keeps its case-insensitive
        // comparer. The result follows the order of the layer table, and blank names are dropped.
        var drawnOn = new HashSet<string>(layersDrawnOn, layersDrawnOn.Comparer);
        drawnOn.UnionWith(symbols.Select(s => s.Layer));
        return document.Layers.Select(l => l.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n) && drawnOn.Contains(n))
            .ToImmutableArray();
    }

    private static CadDocument Parse(Stream stream, string source)
    {
        try
        {
            using var scope = AcadSharp.EnterScope();

            if (LooksLikeDwg(stream))
            {
                using var dwg = new DwgReader(stream);
                return dwg.Read();
            }

            using var dxf = new DxfReader(stream);
            return dxf.Read();
        }
        catch (Exception e) when (e is not CadReadException)
        {
            // Only exceptions other than CadReadException get here, so a message already written
            // for the user is never wrapped a second time.
            throw new CadReadException(
                $"{source} could not be read as a CAD drawing ({e.GetType().Name}: {e.Message}). " +
                "Re-save it from the CAD program that produced it, or send it as a DXF.",
                e);
        }
    }

    private static bool LooksLikeDwg(Stream stream)
    {
        Span<byte> magic = stackalloc byte[6];
        // The six bytes are only peeked and the position is put back for the real reader, so the
        // stream must be seekable. A stream that is not seekable fails inside the try in Parse and
        // is reported as unreadable.
        var position = stream.Position;
        // A file shorter than six bytes returns fewer bytes here instead of throwing, and is
        // handed to the DXF reader.
        var read = stream.ReadAtLeast(magic, magic.Length, throwOnEndOfStream: false);
        stream.Position = position;

        // A DWG file starts with its version string, such as "AC1015".
        return read == magic.Length
            && magic[0] == 'A'
            && magic[1] == 'C'
            && magic[2] == '1'
            && char.IsAsciiDigit((char)magic[3]);
    }

    /// <summary>
    /// Reads one entity as the domain sees it. What an entity is <em>read from</em> is decided here,
    /// once, for the whole program.
    /// </summary>
    private static CadEntityReading ReadEntity(Entity entity, double millimetresPerUnit, bool fromASquashedBlock)
    {
        // A block scaled unevenly in X and Y turns a circle into an ellipse and an arc into part
        // of one, which a radius or a bulge read in block coordinates does not describe. Refuse
        // rather than read a curve the drawing does not draw.
        if (fromASquashedBlock && DrawsACurve(entity))
            return new CadEntityReading.RefusedUntraced(
                "it is drawn by a block scaled unevenly in X and Y, and the curve that survives " +
                "that scaling is not the one the drawing draws. Scale the block evenly, or draw " +
                "the shape outside the block.");

        return entity switch
        {
            // A closed lightweight polyline is the shape a boundary is almost always drawn
            // as; the bulge of each segment is the arc that reaches the next point.
            LwPolyline polyline => FromCorners(polyline.IsClosed,
                [.. polyline.Vertices.Select(v => Corner(v.Location.X, v.Location.Y, v.Bulge, millimetresPerUnit))]),

            // An old-style polyline is read the same way, bulges included.
            Polyline2D polyline => FromCorners(polyline.IsClosed,
                [.. polyline.Vertices.Select(v => Corner(v.Location.X, v.Location.Y, v.Bulge, millimetresPerUnit))]),

            Arc arc => new CadEntityReading.Piece(ArcCorners(arc, millimetresPerUnit)),

            // Rarely drawn as a boundary on its own, but traced as its two ends so it is
            // not reported as unreadable.
            Line line => new CadEntityReading.Piece(
                [Corner(line.StartPoint.X, line.StartPoint.Y, 0, millimetresPerUnit),
                 Corner(line.EndPoint.X, line.EndPoint.Y, 0, millimetresPerUnit)]),

            // A circle is one continuous line, so it is read as one exact boundary: its
            // diameter is the clear dimension, taken from the drawing rather than from the
            // number of sides it happens to be drawn with.
            Circle circle => new CadEntityReading.Boundary(BoundaryRing.Circle(
                new Point(
                    Length.FromMillimeters(circle.Center.X * millimetresPerUnit),
                    Length.FromMillimeters(circle.Center.Y * millimetresPerUnit)),
                Length.FromMillimeters(2 * circle.Radius * millimetresPerUnit),
                CircleVertexCount)),

            Ellipse ellipse => ReadEllipse(ellipse, millimetresPerUnit),

            // A spline is refused rather than traced through its control points, which would
            // give a shape the drawing does not draw.
            Spline => new CadEntityReading.RefusedUntraced(
                "a spline is not one of the shapes a boundary is read from. " +
                "Trace it as a polyline with arcs."),

            _ => CadEntityReading.NotABoundary.Instance,
        };
    }

    /// <summary>
    /// Whether the entity draws a curve: a circle or an arc, an ellipse, or a polyline with a
    /// bulge in it.
    /// </summary>
    private static bool DrawsACurve(Entity entity) => entity switch
    {
        Circle => true,
        Ellipse => true,
        LwPolyline polyline => polyline.Vertices.Any(v => v.Bulge != 0),
        Polyline2D polyline => polyline.Vertices.Any(v => v.Bulge != 0),
        _ => false,
    };

    private static CadEntityReading ReadEllipse(Ellipse ellipse, double millimetresPerUnit)
    {
        // The end of the major axis is given relative to the centre, so its length is the
        // semi-major axis.
        var ex = ellipse.MajorAxisEndPoint.X;
        var ey = ellipse.MajorAxisEndPoint.Y;

        // With a major-axis end point of (3, 4) in a drawing in metres, this is 5 × 1000 = 5000
        // mm. The frame below is given the full axis of 10000 mm.
        var semiMajor = Math.Sqrt(ex * ex + ey * ey) * millimetresPerUnit;
        if (semiMajor <= 0 || ellipse.RadiusRatio <= 0)
            return new CadEntityReading.RefusedUntraced(
                "its axes have no length in the plane of the section, so it bounds no area.");

        var frame = EllipseFrame.Of(
            At(ellipse.Center.X, ellipse.Center.Y, millimetresPerUnit),
            Length.FromMillimeters(2 * semiMajor),
            // A ratio above one is clamped, so the minor axis is never longer than the major.
            Math.Min(ellipse.RadiusRatio, 1),
            Angle.FromRadians(Math.Atan2(ey, ex)),
            ellipse.Normal.Z >= 0);

        // The sweep is brought into (0, 2π]. Equal start and end parameters give a whole turn.
        // Start 5.5 and end 0.5 give −5 + 2π ≈ 1.283.
        var sweep = ellipse.EndParameter - ellipse.StartParameter;
        while (sweep <= 0)
            sweep += 2 * Math.PI;

        // A sweep within 1e-9 of a whole turn is read as the full ellipse even when the entity
        // does not say it is full.
        if (!ellipse.IsFullEllipse && sweep < 2 * Math.PI - WholeTurnTolerance)
            return new CadEntityReading.Piece(
                TracedPath.EllipticalArc(frame, ellipse.StartParameter, ellipse.StartParameter + sweep).Corners);

        try
        {
            // If BoundaryRing.Ellipse throws an ArgumentException, the reading becomes a refusal
            // that still carries the traced outline.
            return new CadEntityReading.Boundary(BoundaryRing.Ellipse(frame, CircleVertexCount));
        }
        catch (ArgumentException e)
        {
            return new CadEntityReading.RefusedTraced(
                CadRefusalMessage.Of(e), TracedPath.Ellipse(frame, CircleVertexCount));
        }
    }

    /// <summary>
    /// A closed polyline always goes to CadRingCorners, whatever its corner count. An open one with
    /// fewer than two corners joins nothing.
    /// </summary>
    private static CadEntityReading FromCorners(bool isClosed, ImmutableArray<TracedVertex> corners) =>
        isClosed
            ? CadRingCorners.Ring(corners) switch
            {
                CadRingResult.Built built => new CadEntityReading.Boundary(built.Ring),
                CadRingResult.RefusedTraced traced => new CadEntityReading.RefusedTraced(traced.Reason, traced.Path),
                CadRingResult.RefusedUntraced untraced => new CadEntityReading.RefusedUntraced(untraced.Reason),
            }
            : corners.Length < 2
                ? CadEntityReading.NotABoundary.Instance
                : new CadEntityReading.Piece(corners);

    private static ImmutableArray<TracedVertex> ArcCorners(Arc arc, double millimetresPerUnit)
    {
        // As with the ellipse, equal start and end angles give a whole turn rather than an empty
        // arc. The angles are used as radians.
        var sweep = arc.EndAngle - arc.StartAngle;
        while (sweep <= 0)
            sweep += 2 * Math.PI;

        // The bulge is tan(sweep / 4), set on the start corner. A quarter arc gives tan(π/8) ≈
        // 0.414 and a half circle gives 1. The end corner has no bulge because the piece ends
        // there.
        return
        [
            Corner(arc.Center.X + arc.Radius * Math.Cos(arc.StartAngle),
                   arc.Center.Y + arc.Radius * Math.Sin(arc.StartAngle),
                   Math.Tan(sweep / 4),
                   millimetresPerUnit),
            Corner(arc.Center.X + arc.Radius * Math.Cos(arc.EndAngle),
                   arc.Center.Y + arc.Radius * Math.Sin(arc.EndAngle),
                   0,
                   millimetresPerUnit),
        ];
    }

    private static TracedVertex Corner(double x, double y, double bulge, double millimetresPerUnit) =>
        new(At(x, y, millimetresPerUnit), bulge);

    internal static string Name(Entity entity) => Name(entity, entity.Layer.Name);

    /// <summary>
    /// The handle is written in hexadecimal, so the name matches the handle as it is written in the
    /// drawing.
    /// </summary>
    internal static string Name(Entity entity, string layer) =>
        $"{entity.ObjectName} {entity.Handle:X} on layer {layer}";

    /// <summary>
    /// Decides what a distance read off this drawing is worth, so the rest of the program
    /// only ever sees millimetres.
    /// </summary>
    private static CadUnitResolution ResolveUnit(
        UnitsType declared, CadUnitPolicy policy, string source)
    {
        // A unit declared in the file wins over the caller's policy, even when the caller chose a
        // unit to assume.
        if (MillimetreEquivalent(declared) is { } readFromTheFile)
            return new CadUnitResolution.Declared(readFromTheFile);

        // A declared unit that cannot be converted is refused whatever the policy. Only a drawing
        // with no unit falls through to the policy.
        if (declared != UnitsType.Unitless)
            throw new CadReadException(
                $"{source} declares its drawing unit as {declared}, which this reader cannot convert " +
                "to millimetres. Re-save it in millimetres, metres, centimetres, decimetres, inches or feet.");

        return policy switch
        {
            // The caller chose the unit for drawings that state none.
            CadUnitPolicy.AssumeWhenUnstated assumed => new CadUnitResolution.Assumed(assumed.Unit),

            CadUnitPolicy.RefuseAnUnstatedUnit => throw new CadUnitNotStatedException(
                $"{source} does not say what unit its coordinates are in, so a boundary drawn 200 across " +
                "could be 200 mm or 200 m. State the unit and read it again."),
        };
    }

    /// <summary>
    /// The unit a drawing declares, in millimetres, when the file carries one that a width can
    /// be read in.
    /// </summary>
    private static CadUnit? MillimetreEquivalent(UnitsType declared) => declared switch
    {
        UnitsType.Millimeters => CadUnit.Millimetres,
        UnitsType.Centimeters => CadUnit.Centimetres,
        UnitsType.Decimeters => CadUnit.Decimetres,
        UnitsType.Meters => CadUnit.Metres,
        UnitsType.Inches => CadUnit.Inches,
        UnitsType.Feet => CadUnit.Feet,
        _ => null,
    };

    /// <summary>
    /// Whether an entity is drawn with a line type made of dashes rather than with a continuous
    /// line, as the drawing's own line types say. ByLayer takes the layer's line type, ByBlock is
    /// read as continuous, and "Continuous" has no segments and so falls out below on its own.
    /// </summary>
    private static bool DrawsABrokenLine(Entity entity)
    {
        static bool IsByLayer(string name) => name.Equals("ByLayer", StringComparison.OrdinalIgnoreCase);
        static bool IsByBlock(string name) => name.Equals("ByBlock", StringComparison.OrdinalIgnoreCase);

        var type = entity.LineType;
        if (type is null || IsByBlock(type.Name))
            return false;
        if (IsByLayer(type.Name))
            type = entity.Layer.LineType;

        // ByLayer resolves through the entity's layer. If the layer's own line type is ByLayer or
        // ByBlock, the line is read as continuous. Any line type with segments counts as dashed.
        return type is not null
            && !IsByLayer(type.Name) && !IsByBlock(type.Name)
            && type.Segments.Any();
    }

    /// <summary>
    /// The points of a dashed line, from which the loop assembly tells where a boundary was cut
    /// short. Null when the entity is not read as a boundary or a piece.
    /// </summary>
    private static CadBrokenLine? BrokenLine(Entity entity, double millimetresPerUnit, bool fromASquashedBlock) =>
        ReadEntity(entity, millimetresPerUnit, fromASquashedBlock) switch
        {
            CadEntityReading.Boundary boundary =>
                new CadBrokenLine([.. boundary.Ring.Points]),
            CadEntityReading.Piece piece =>
                new CadBrokenLine([.. piece.Corners.Select(c => c.Position)]),
            CadEntityReading.NotABoundary or
            CadEntityReading.RefusedTraced or
            CadEntityReading.RefusedUntraced =>
                null,
        };

    /// <summary>
    /// The attribute values of the block references in paper space, where a drawing's title block
    /// lives. An attribute without a tag or a value says nothing and is dropped; values are read
    /// as plain text.
    /// </summary>
    private static ImmutableArray<CadSheetField> SheetFieldsOf(CadDocument document, CadReadOptions options)
    {
        var fields = ImmutableArray.CreateBuilder<CadSheetField>();

        foreach (var layout in document.Layouts)
        {
            if (!layout.IsPaperSpace || layout.AssociatedBlock is null)
                continue;

            // The block name carries over within a layout. A loose attribute after an insert is
            // filed under that insert's block, and one before any insert gets an empty name.
            string name = string.Empty;
            foreach (var entity in layout.AssociatedBlock.Entities)
            {
                // The layers chosen for the reading apply to the sheet as well.
                if (!options.Layers.Includes(entity.Layer.Name))
                    continue;

                switch (entity)
                {
                    // The attributes of an insert are kept or skipped by the insert's layer, not
                    // by their own.
                    case Insert insert:
                        name = insert.Block?.Name ?? string.Empty;
                        foreach (var attribute in insert.Attributes)
                            AddIfWritten(layout.Name, name, attribute, ref fields);
                        break;

                    case AttributeEntity attribute:
                        AddIfWritten(layout.Name, name, attribute, ref fields);
                        break;
                }
            }
        }

        return fields.ToImmutable();

        static void AddIfWritten(
            string layoutName, string blockName, AttributeEntity attribute,
            ref ImmutableArray<CadSheetField>.Builder fields)
        {
            if (string.IsNullOrWhiteSpace(attribute.Tag) || string.IsNullOrWhiteSpace(attribute.Value))
                return;

            fields.Add(new CadSheetField(layoutName, blockName, attribute.Tag, PlainText(attribute.Value)));
        }
    }

    // Text on a read layer is kept as an annotation at its insertion point. Attributes are read
    // as sheet fields, not here.
    private static CadAnnotation? Annotation(Entity entity, string layer, double millimetresPerUnit)
    {
        return entity switch
        {
            MText mtext => new CadAnnotation(layer,
                At(mtext.InsertPoint.X, mtext.InsertPoint.Y, millimetresPerUnit),
                PlainText(mtext.Value)),
            TextEntity text when text is not AttributeBase => new CadAnnotation(layer,
                At(text.InsertPoint.X, text.InsertPoint.Y, millimetresPerUnit),
                PlainText(text.Value)),
            _ => null,
        };
    }

    /// <summary>
    /// Resolves the formatting codes AutoCAD writes into mtext: paragraph breaks become new lines,
    /// formatting codes and grouping braces are dropped, and the %% codes become their symbols.
    /// Each line is trimmed.
    /// </summary>
    private static string PlainText(string raw)
    {
        if (string.IsNullOrEmpty(raw))
            return string.Empty;

        // Paragraph breaks become new lines before the codes are stripped. The codes are stripped
        // before the braces, so a code inside a group goes with its group.
        var text = raw.Replace(@"\P", "\n", StringComparison.Ordinal)
                       .Replace("\r\n", "\n", StringComparison.Ordinal);

        // Codes that are followed by an argument run to the ';' that ends them.
        text = FormattingWithAnArgument().Replace(text, string.Empty);
        // The ones that switch underline, overline or strike-through on or off.
        text = FormattingToggle().Replace(text, string.Empty);

        text = text.Replace("{", string.Empty, StringComparison.Ordinal)
                   .Replace("}", string.Empty, StringComparison.Ordinal)
                   .Replace("%%c", "Ø", StringComparison.OrdinalIgnoreCase)
                   .Replace("%%d", "°", StringComparison.OrdinalIgnoreCase)
                   .Replace("%%p", "±", StringComparison.OrdinalIgnoreCase);

        // Every line is trimmed, so spaces left where a code was removed do not remain at either
        // end.
        return string.Join('\n', text.Split('\n').Select(line => line.Trim()));
    }

    /// <summary>
    /// A backslash, a code letter, and everything up to the closing ';' without another backslash.
    /// For example, "{\C1;Red}" becomes "{Red}" here, and then "Red" once the braces go.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\\[ACcFfHQTWp][^;\\]*;")]
    private static partial System.Text.RegularExpressions.Regex FormattingWithAnArgument();

    /// <summary>
    /// Toggles take no argument. For example, "\Lword\l" becomes "word".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\\[LlOoKk]")]
    private static partial System.Text.RegularExpressions.Regex FormattingToggle();
}
