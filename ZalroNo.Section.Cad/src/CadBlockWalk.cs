using System.Collections.Immutable;
using System.Globalization;
using ACadSharp.Entities;
using ACadSharp.Extensions;
using CSMath;

namespace ZalroNo.Section.Cad;

/// <summary>
/// Flattening an Autodesk drawing's block references into the modeler's own geometry, and reading
/// which symbols the designer has placed. This is where an Autodesk drawing is exploded: nothing past
/// this class knows anything about one.
/// </summary>
internal static class CadBlockWalk
{
    /// <summary>
    /// A block inside a block inside a block, and so on.
    /// </summary>
    /// <remarks>
    /// A block a designer has nested that deep has drawn a library, not a component; nothing real is
    /// lost by stopping there, and a drawing cannot make the read run away with it.
    /// </remarks>
    public const int MaximumNesting = 8;

    /// <summary>
    /// One piece of exploded geometry, with the symbols it was placed within and the layer it belongs on.
    /// </summary>
    internal readonly record struct FlattenedEntity(
        Entity Entity,
        bool FromASquashedBlock,
        ImmutableArray<int> Placements,
        string Layer);

    /// <summary>
    /// Opens every block reference in <paramref name="entities"/>, and every block a designer tucked
    /// one inside, until there is nothing of the drawing left unopened; and, as it opens each one,
    /// reads off the symbol the designer had drawn where it was placed.
    /// </summary>
    /// <remarks>
    /// A block drawn with a non-uniform scale is re-drawn explicitly; any other block is exploded by
    /// ACadSharp, and a full ellipse that is really a circle is turned back into one.
    /// </remarks>
    /// <param name="entities">The entities to walk: a drawing's model space, or another block's contents.</param>
    /// <param name="depthLeft">How much further a block reference nested within this pass may still be opened.</param>
    /// <param name="unopened">Everything this pass could not open, accumulated for the output.</param>
    /// <param name="symbols">Every placed symbol read, across every pass, accumulated for the output.</param>
    /// <param name="millimetresPerUnit">One drawing unit, in millimetres; reporting places in the modeler's own count.</param>
    /// <returns>The drawing's geometry, fully exploded.</returns>
    public static IEnumerable<FlattenedEntity> Flatten(
        IEnumerable<Entity> entities,
        int depthLeft,
        ImmutableArray<CadRejection>.Builder unopened,
        ImmutableArray<CadPlacedSymbol>.Builder symbols,
        double millimetresPerUnit)
        => Flatten(entities, depthLeft, unopened, symbols, millimetresPerUnit, [], null);

    /// <summary>
    /// This is an iterator, so symbols and unopened fill only as the result is enumerated, and both
    /// builders are complete only once the caller has read every entity. within holds the symbol
    /// indices of the enclosing references, outermost first. insertLayer is the resolved layer of
    /// the innermost one.
    /// </summary>
    private static IEnumerable<FlattenedEntity> Flatten(
        IEnumerable<Entity> entities,
        int depthLeft,
        ImmutableArray<CadRejection>.Builder unopened,
        ImmutableArray<CadPlacedSymbol>.Builder symbols,
        double millimetresPerUnit,
        ImmutableArray<int> within,
        string? insertLayer)
    {
        foreach (var entity in entities)
        {
            // Layer zero inside a block means "whatever layer the block reference is on", so geometry
            // drawn there takes the layer of the reference that placed it.
            var layer = LayerOf(entity, insertLayer);

            if (entity is not Insert insert)
            {
                yield return new FlattenedEntity(entity, FromASquashedBlock: false, within, layer);
                continue;
            }

            // Whatever else becomes of this block reference - opened, flagged as too nested, or flagged
            // as unopenable - the drawing still placed this symbol here. Read before anything else, so
            // a block reference ACadSharp cannot finish opening does not silently take the reading with it.
            var placements = within.Add(symbols.Count);
            symbols.Add(new CadPlacedSymbol(
                insert.Block?.Name ?? string.Empty,
                layer,
                CadDrawingReader.At(insert.InsertPoint.X, insert.InsertPoint.Y, millimetresPerUnit),
                ShapeOf(insert, millimetresPerUnit)));

            // The reference is already recorded as a symbol above; only what it draws goes unread.
            if (depthLeft <= 0)
            {
                unopened.Add(new CadRejection.Untraced
                {
                    Entity = CadDrawingReader.Name(insert),
                    Reason = $"it is a block nested more than {MaximumNesting} deep, so nothing it draws "
                        + "was read. Flatten the nesting in the drawing.",
                });
                continue;
            }

            var squashed = !IsUniformlyScaled(insert);

            IReadOnlyList<(Entity Entity, bool FromASquashedBlock)> exploded;
            // The explosion is copied into a list inside the try because a yield cannot sit in a
            // try that has a catch. Copying it here also means a failure raised while the exploded
            // sequence is enumerated is caught below.
            try
            {
                exploded = squashed
                    ? [.. ExplodeSquashed(insert)]
                    : [.. insert.Explode().Select(e => (AsCircleIfCircular(e), false))];
            }
            catch (Exception ex)
            {
                // The symbol for this reference was recorded before the attempt, so only its
                // contents are lost.
                unopened.Add(new CadRejection.Untraced
                {
                    Entity = CadDrawingReader.Name(insert),
                    Reason = "this block could not be opened (" + ex.GetType().Name
                        + "), so nothing it draws was read. Explode it in the drawing and save again.",
                });
                continue;
            }

            foreach (var (child, fromSquashed) in exploded)
            {
                if (child is Insert nested)
                {
                    // A nested reference goes through a full pass of its own. It is recorded as a
                    // symbol, resolves layer zero against this reference's resolved layer, and
                    // spends one level of depth.
                    foreach (var read in Flatten(
                        [nested], depthLeft - 1, unopened, symbols, millimetresPerUnit, placements, layer))
                        yield return read;
                    continue;
                }

                yield return new FlattenedEntity(child, fromSquashed, placements, LayerOf(child, layer));
            }
        }
    }

    /// <summary>
    /// The layer a piece of geometry actually belongs on: the block reference it is drawn inside, if it
    /// sits on layer zero there.
    /// </summary>
    /// <remarks>
    /// <c>insertLayer</c> is null in the outermost pass, where there is no enclosing block reference and
    /// layer zero really is where the drawing put it.
    /// </remarks>
    private static string LayerOf(Entity entity, string? insertLayer)
        => insertLayer is not null && string.Equals(entity.Layer.Name, "0", StringComparison.Ordinal)
            ? insertLayer
            : entity.Layer.Name;

    /// <summary>
    /// What was drawn where a block reference was placed, in millimetres from the block's base point.
    /// </summary>
    /// <remarks>
    /// Only a block drawn entirely of lines is read by its shape; an empty block, or one holding
    /// anything else, reads as its own name. Each reading is sorted before joining, so the order the
    /// lines are listed in does not tell two drawings apart.
    /// </remarks>
    private static CadSymbolShape ShapeOf(Insert insert, double millimetresPerUnit)
    {
        var blockName = insert.Block?.Name ?? string.Empty;
        var drawn = insert.Block?.Entities.ToList() ?? [];
        if (drawn.Count == 0 || drawn.Any(e => e is not Line))
            return new CadSymbolShape("block " + blockName, "block " + blockName);

        // Block cannot be null here, because a null block gives an empty list, and that case has
        // already returned.
        var basePoint = insert.Block!.BlockEntity.BasePoint;
        // ToLandmarkSpace applies the reference's scale but not its rotation, so a rotated
        // placement reads as the same shape, while a negative scale mirrors it.
        List<(XY Start, XY End)> lines = [.. drawn.Cast<Line>().Select(line => (
            Start: ToLandmarkSpace(line.StartPoint),
            End: ToLandmarkSpace(line.EndPoint)))];

        // A line end within a hundredth of the symbol's own extent counts as being at the insertion point.
        var atTheInsertionPoint = lines
            .Select(line => Math.Max(Magnitude(line.Start), Magnitude(line.End))).Max() / 100d;
        return new CadSymbolShape(
            string.Join(" ", lines.Select(Describe).Order(StringComparer.Ordinal)),
            string.Join(" ", lines.Select(AttachmentOf).Order(StringComparer.Ordinal)));

        // The drawn vertices are in the block's own drawing units; the block's base point and the
        // reference's scale bring them into millimetres here.
        XY ToLandmarkSpace(XYZ point)
            => new(
                (point.X - basePoint.X) * insert.XScale * millimetresPerUnit,
                (point.Y - basePoint.Y) * insert.YScale * millimetresPerUnit);

        static double Magnitude(XY point) => Math.Sqrt(point.X * point.X + point.Y * point.Y);

        // How a line sits against the insertion point: running from it, running through it, or apart
        // from it, with the compass angles that tell one such line from another.
        string AttachmentOf((XY Start, XY End) line)
        {
            // Putting the nearer end first means the reading does not depend on which end the line
            // lists first; on a tie Start is kept.
            var (start, end) = Magnitude(line.Start) <= Magnitude(line.End)
                ? (line.Start, line.End) : (line.End, line.Start);
            // With the farthest end 50 mm out, the tolerance is 0.5 mm. A line from (0,0) to
            // (0,10) reads "from90".
            if (Magnitude(start) <= atTheInsertionPoint)
                return $"from{Compass(end)}";

            var direction = new XY(end.X - start.X, end.Y - start.Y);
            // A line runs through the insertion point when the infinite line passes within the
            // tolerance of it and heads towards it from the near end. Because that end is the
            // nearer one, the point then lies between the two ends. Folding by 180 makes both
            // directions read alike: (-5,0)-(5,0) reads "through0" whichever end is listed first.
            if (Math.Abs(start.X * direction.Y - start.Y * direction.X) / Magnitude(direction) <= atTheInsertionPoint
                && start.X * direction.X + start.Y * direction.Y < 0)
                return $"through{Compass(direction) % 180}";

            return $"apart{Compass(start)}to{Compass(end)}";
        }

        // A line's own two ends, ordered, so the way its vertices happen to be listed does not matter.
        static string Describe((XY Start, XY End) line)
        {
            var ordered = new[] { FormatPoint(line.Start), FormatPoint(line.End) }
                .Order(StringComparer.Ordinal).ToArray();
            return ordered[0] + "-" + ordered[1];
        }
    }

    /// <summary>
    /// A point as a parenthesised pair, rounded to two decimals. Invariant-culture numbers keep the
    /// reading identical no matter which thread or machine produced it.
    /// </summary>
    private static string FormatPoint(XY point) =>
        string.Create(CultureInfo.InvariantCulture, $"({Math.Round(point.X, 2)},{Math.Round(point.Y, 2)})");

    /// <summary>
    /// A point's compass direction from the insertion point, in degrees counter-clockwise from east,
    /// rounded to the nearest whole degree.
    /// </summary>
    private static int Compass(XY point)
        => ((int)Math.Round(Math.Atan2(point.Y, point.X) * 180 / Math.PI) + 360) % 360;

    /// <summary>
    /// Whether the reference draws its block at one scale in both directions.
    /// </summary>
    /// <remarks>
    /// The two scales must agree to within a relative 1e-9, and a reference with both scales zero is
    /// not uniformly scaled.
    /// </remarks>
    private static bool IsUniformlyScaled(Insert insert)
    {
        var major = Math.Abs(insert.XScale);
        var minor = Math.Abs(insert.YScale);
        // Magnitudes are compared, so a mirrored reference such as XScale 2, YScale -2 counts as
        // uniform and is left to ACadSharp.
        return Math.Max(major, minor) > 0 && Math.Abs(major - minor) <= 1e-9 * Math.Max(major, minor);
    }

    /// <summary>
    /// Turns a full ellipse whose two axes are equal back into the circle it really is.
    /// </summary>
    private static Entity AsCircleIfCircular(Entity entity)
    {
        if (entity is not Ellipse ellipse || !ellipse.IsFullEllipse || Math.Abs(ellipse.RadiusRatio - 1) > 1e-9)
            return entity;
        var circle = new Circle
        {
            Center = ellipse.Center,
            Radius = ellipse.MajorAxis / 2,
            Normal = ellipse.Normal,
        };
        // MatchProperties gives the circle the ellipse's properties, its layer among them, and
        // LayerOf reads that layer afterwards.
        circle.MatchProperties(ellipse);
        return circle;
    }

    /// <summary>
    /// Re-draws a block placed with a non-uniform scale: arcs, circles and bulged polylines become the
    /// ellipses and lines they really draw; everything else is copied and carried through the
    /// reference's transform.
    /// </summary>
    private static IEnumerable<(Entity Entity, bool FromASquashedBlock)> ExplodeSquashed(Insert insert)
    {
        var transform = insert.GetTransform();
        var cos = Math.Cos(insert.Rotation);
        var sin = Math.Sin(insert.Rotation);
        var xScale = insert.XScale;
        var yScale = insert.YScale;

        foreach (var entity in insert.Block.Entities)
        {
            switch (entity)
            {
                case Arc arc:
                {
                    // Only the centre's X and Y are read, so the arc is taken to lie in the
                    // block's plane.
                    var drawn = BuildEllipse(
                        transform, cos, sin, xScale, yScale,
                        arc.Center.X, arc.Center.Y, arc.Radius, arc.StartAngle, arc.EndAngle);
                    drawn.MatchProperties(arc);
                    yield return (drawn, false);
                    break;
                }
                case Circle circle:
                {
                    var drawn = BuildEllipse(
                        transform, cos, sin, xScale, yScale,
                        circle.Center.X, circle.Center.Y, circle.Radius, null, null);
                    drawn.MatchProperties(circle);
                    yield return (drawn, false);
                    break;
                }
                // Only a polyline with at least one bulge is split. One made only of straight
                // segments falls to the default branch and is copied whole.
                case LwPolyline polyline when polyline.Vertices.Any(v => v.Bulge != 0):
                    foreach (var piece in ExplodeBulgedPolyline(
                        transform, cos, sin, xScale, yScale, polyline, polyline.IsClosed,
                        polyline.Vertices.Select(v => (v.Location.X, v.Location.Y, v.Bulge))))
                        yield return (piece, false);
                    break;
                case Polyline2D polyline when polyline.Vertices.Any(v => v.Bulge != 0):
                    foreach (var piece in ExplodeBulgedPolyline(
                        transform, cos, sin, xScale, yScale, polyline, polyline.IsClosed,
                        polyline.Vertices.Select(v => (v.Location.X, v.Location.Y, v.Bulge))))
                        yield return (piece, false);
                    break;
                default:
                {
                    var copy = entity.CloneTyped();
                    copy.ApplyTransform(transform);
                    // Only a copied ellipse is flagged; the ellipses built here from arcs, circles
                    // and bulged segments are not.
                    yield return (copy, entity is Ellipse);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A polyline's segments as lines and, where a segment bulges, as the elliptical arc the
    /// reference's scale makes of it.
    /// </summary>
    private static IEnumerable<Entity> ExplodeBulgedPolyline(
        Transform transform,
        double cos,
        double sin,
        double xScale,
        double yScale,
        Entity source,
        bool isClosed,
        IEnumerable<(double X, double Y, double Bulge)> vertices)
    {
        var verts = vertices.ToArray();
        // An open polyline has one segment fewer than it has vertices, and the last vertex's bulge
        // is ignored. A closed one adds the segment back to the first vertex through the modulo.
        var segments = isClosed ? verts.Length : verts.Length - 1;
        for (var i = 0; i < segments; i++)
        {
            var (startX, startY, bulge) = verts[i];
            var (endX, endY, _) = verts[(i + 1) % verts.Length];

            if (bulge == 0)
            {
                var line = new Line(
                    transform.ApplyTransform(new XYZ(startX, startY, 0), true),
                    transform.ApplyTransform(new XYZ(endX, endY, 0), true));
                line.MatchProperties(source);
                yield return line;
                continue;
            }

            var chord = Math.Sqrt((endX - startX) * (endX - startX) + (endY - startY) * (endY - startY));
            // Bulge is the tangent of a quarter of the sweep. Bulge 1 over a chord of 10 sweeps
            // half a turn with radius 5 and offset 0, so the centre sits at the chord's midpoint.
            var sweep = 4 * Math.Atan(bulge);
            var radius = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
            var alongX = (endX - startX) / chord;
            var alongY = (endY - startY) / chord;
            var normalX = -alongY;
            var normalY = alongX;
            // A bulge above 1 sweeps more than half a turn, which makes the cosine negative and
            // moves the centre to the far side of the chord.
            var offset = Math.Sign(sweep) * radius * Math.Cos(sweep / 2);
            var centreX = (startX + endX) / 2 + offset * normalX;
            var centreY = (startY + endY) / 2 + offset * normalY;
            // The far end is the start plus the signed sweep. A negative bulge runs clockwise, so
            // its two ends are swapped to draw the same arc counter-clockwise.
            var startAngle = Math.Atan2(startY - centreY, startX - centreX);

            var arc = BuildEllipse(
                transform, cos, sin, xScale, yScale, centreX, centreY, radius,
                sweep < 0 ? startAngle + sweep : startAngle,
                sweep < 0 ? startAngle : startAngle + sweep);
            arc.MatchProperties(source);
            yield return arc;
        }
    }

    /// <summary>
    /// The ellipse a circle or arc of the block becomes once the reference's rotation and scale are
    /// applied; a full ellipse when no angles are given.
    /// </summary>
    private static Ellipse BuildEllipse(
        Transform transform,
        double cos,
        double sin,
        double xScale,
        double yScale,
        double localCenterX,
        double localCenterY,
        double radius,
        double? startAngleLocal,
        double? endAngleLocal)
    {
        (double X, double Y) alongX = (radius * xScale * cos, radius * xScale * sin);
        (double X, double Y) alongY = (-radius * yScale * sin, radius * yScale * cos);
        // alongX and alongY are where the block's local x and y radii land. Rotation and per-axis
        // scale keep them perpendicular, so the longer is the major axis. Radius 5 with XScale 2,
        // YScale 1 and no rotation gives (10,0) and (0,5), a ratio of 0.5.
        var lengthX = Math.Sqrt(alongX.X * alongX.X + alongX.Y * alongX.Y);
        var lengthY = Math.Sqrt(alongY.X * alongY.X + alongY.Y * alongY.Y);

        var (major, minor, semiMajor, semiMinor) = lengthX >= lengthY
            ? (alongX, alongY, lengthX, lengthY)
            : (alongY, alongX, lengthY, lengthX);

        // The normal's sign makes the ellipse's minor direction, the normal crossed with the major
        // axis, point along the minor vector. This holds whichever local axis became major, and
        // also when a negative scale mirrors them.
        var counterClockwise = major.X * minor.Y - major.Y * minor.X > 0;
        var center = transform.ApplyTransform(new XYZ(localCenterX, localCenterY, 0), true);
        var ellipse = new Ellipse
        {
            Center = center,
            MajorAxisEndPoint = new XYZ(major.X, major.Y, 0),
            RadiusRatio = Math.Clamp(semiMinor / semiMajor, 1e-9, 1),
            Normal = new XYZ(0, 0, counterClockwise ? 1 : -1),
        };

        if (startAngleLocal is not double startAngle || endAngleLocal is not double endAngle)
        {
            ellipse.StartParameter = 0;
            ellipse.EndParameter = 2 * Math.PI;
            return ellipse;
        }

        var rotation = Math.Atan2(major.Y, major.X);
        var minorSign = counterClockwise ? 1 : -1;
        // With XScale 2, YScale 1, no rotation and a local angle of a quarter turn, the point is
        // (0,5) from the centre, so the parameter is atan2(5/5, 0/10), a quarter turn.
        ellipse.StartParameter = EllipseParameter(alongX, alongY, rotation, semiMajor, semiMinor, minorSign, startAngle);
        ellipse.EndParameter = EllipseParameter(alongX, alongY, rotation, semiMajor, semiMinor, minorSign, endAngle);
        return ellipse;
    }

    /// <summary>
    /// The ellipse's own parameter, between zero and a full turn, of the point a block's local angle
    /// lands on.
    /// </summary>
    private static double EllipseParameter(
        (double X, double Y) candidate1,
        (double X, double Y) candidate2,
        double rotation,
        double semiMajor,
        double semiMinor,
        int minorSign,
        double localAngle)
    {
        var x = Math.Cos(localAngle) * candidate1.X + Math.Sin(localAngle) * candidate2.X;
        var y = Math.Cos(localAngle) * candidate1.Y + Math.Sin(localAngle) * candidate2.Y;
        var rotationCos = Math.Cos(rotation);
        var rotationSin = Math.Sin(rotation);
        // minorSign counts the minor coordinate in the ellipse's own sense when its normal points
        // down.
        var parameter = Math.Atan2(
            (-x * rotationSin + y * rotationCos) / (semiMinor * minorSign),
            (x * rotationCos + y * rotationSin) / semiMajor);
        // Atan2 returns values from minus a half turn to a half turn; this folds them into zero to
        // a full turn.
        return parameter < 0 ? parameter + 2 * Math.PI : parameter;
    }
}
