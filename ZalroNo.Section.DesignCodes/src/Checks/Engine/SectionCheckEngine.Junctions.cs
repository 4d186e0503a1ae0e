using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>The outline's leftmost edge at a level: where a horizontal line at <paramref name="level"/> first meets it.</summary>
    private static Length WebLeftFaceAt(CPGeom outline, Length level)
    {
        var envelope = outline.Polygon.EnvelopeInternal;
        var line = new LineString([new Coordinate(envelope.MinX - 1, level.Meters), new Coordinate(envelope.MaxX + 1, level.Meters)]);
        var cut = outline.Polygon.Intersection(line);
        return Length.FromMeters(cut.IsEmpty ? envelope.MinX : cut.Coordinates.Min(c => c.X));
    }

    /// <summary>
    /// A flange band joined to the web band: the flange's width and thickness, its band limits, the web's left face
    /// and the flange's left outstand measured at its own mid-height. Flanges are named top or bottom by where they
    /// sit against the web, numbered where a side has more than one.
    /// </summary>
    private static FlangeJunction JunctionOf(CrackControlBand flange, CrackControlBand web, Length webMidpoint, Length webLeftFace,
        CPGeom outline, IReadOnlyList<CrackControlBand> flanges)
    {
        var atTop = flange.Lower >= webMidpoint;
        var side = flanges.Where(other => (other.Lower >= webMidpoint) == atTop).OrderBy(other => other.Lower.Meters).ToList();
        var name = (atTop ? "Top flange" : "Bottom flange") + (side.Count > 1 ? $" {side.IndexOf(flange) + 1}" : "");
        var flangeLeft = WebLeftFaceAt(outline, (flange.Lower + flange.Upper) / 2);
        return new FlangeJunction(name, flange.Width, web.Width, flange.Upper - flange.Lower, flange.Lower, flange.Upper, atTop,
            webLeftFace, webLeftFace - flangeLeft);
    }
}
