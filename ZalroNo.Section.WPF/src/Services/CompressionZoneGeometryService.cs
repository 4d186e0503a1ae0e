using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.WPF.Helpers;
using UnitsNet;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;
using WpfPoint = System.Windows.Point;
using WpfGeometry = System.Windows.Media.Geometry;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Creates WPF geometry for compression zone visualization.
/// </summary>
public static class CompressionZoneGeometryService
{
    /// <summary>
    /// Creates a path geometry representing the compression zone.
    /// Subtracts concrete holes (openings, cut-outs, etc.) from the compression zone.
    /// Returns null when there is no zone to draw.
    /// </summary>
    public static PathGeometry? CreateCompressionZoneGeometry(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle,
        Rect bounds)
    {
        // An empty list means there is no compression zone for this axis, so nothing is drawn.
        var zonePolygons = CompressionZoneMath.GetCompressionZonePolygons(
            sectionGeometry,
            neutralAxisDepth,
            neutralAxisAngle);

        if (zonePolygons.Count == 0)
            return null;

        // Each zone polygon becomes its own figure set, and CreateFromGeometry merges them into
        // one PathGeometry for a single fill.
        var concreteGeometryGroup = new GeometryGroup();

        foreach (var geom in zonePolygons)
        {
            var pathGeometry = ConvertToPathGeometry(geom, bounds);
            if (pathGeometry is not null)
                concreteGeometryGroup.Children.Add(pathGeometry);
        }

        // Every polygon may be dropped for having fewer than three exterior points.
        if (concreteGeometryGroup.Children.Count <= 0)
            return null;

        return PathGeometry.CreateFromGeometry(concreteGeometryGroup);
    }

    /// <summary>
    /// Builds the diagonal hatch across a compression zone's bounds, spaced for the
    /// current zoom level. Returns null for a missing or empty zone.
    /// </summary>
    public static GeometryGroup? CreateCompressionHatch(WpfGeometry zone, double zoomLevel)
    {
        // A null zone and an empty zone both end as Rect.Empty and give null.
        var zoneBounds = zone?.Bounds ?? Rect.Empty;
        if (zoneBounds.IsEmpty) return null;

        // The spacing is recomputed from the snapped zoom step so the hatch pitch stays near 10
        // screen pixels.
        return HatchGeometry.CreateDiagonalHatchGeometry(
            zoneBounds,
            HatchGeometry.SpacingForScreenPitch(HatchGeometry.CompressionHatchPitchPx, HatchGeometry.HatchZoomStep(zoomLevel)),
            HatchCanvas.YUp);
    }

    /// <summary>
    /// Project the neutral axis through the zone to a full section line, in canvas pixels. Falls
    /// back to <c>null</c> if the axis misses the section (degenerate / non-selection input).
    /// </summary>
    public static WpfGeometry? CreateNeutralAxisLine(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle,
        Rect bounds)
    {
        // A zero or negative depth has no neutral axis to draw.
        if (neutralAxisDepth.Meters <= 0) return null;

        // Any failure locating or clipping the axis yields null, so the drawing skips the line
        // instead of faulting.
        try
        {
            var point = CompressionZoneMath.CalculateNeutralAxisPoint(
                sectionGeometry, neutralAxisDepth, neutralAxisAngle);
            return SegmentsInConcrete(sectionGeometry, point, neutralAxisAngle, bounds);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The axis of the applied moment, drawn through the midpoint of the neutral
    /// axis chord across the section, in canvas pixels. Null when the axis lies
    /// within half a degree of the neutral axis or cannot be placed.
    /// </summary>
    public static WpfGeometry? CreateAppliedMomentAxisLine(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle,
        Angle appliedMomentAxis,
        Rect bounds)
    {
        if (neutralAxisDepth.Meters <= 0) return null;

        // Parallel to NA: the neutral axis line already shows it.
        if (Math.Abs(CompressionZoneMath.SmallestAngleBetweenAxes(
            neutralAxisAngle, appliedMomentAxis).Degrees) < 0.5) return null;

        try
        {
            var clip = CompressionZoneMath.FindNaPolygonIntersections(
                sectionGeometry, neutralAxisDepth, neutralAxisAngle);
            // With fewer than two crossings there is no chord. The midpoint uses the first and
            // last crossing, for example 0.1 m and 0.5 m give 0.3 m.
            if (clip.Count < 2) return null;

            var centroid = new Point(
                Length.FromMeters(0.5 * (clip[0].X + clip[^1].X)),
                Length.FromMeters(0.5 * (clip[0].Y + clip[^1].Y)));
            return SegmentsInConcrete(sectionGeometry, centroid, appliedMomentAxis, bounds);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Clip an axis to the section polygon and emit each in-concrete segment as a LineGeometry
    /// in canvas pixels (the right function for a polygon that may be non-convex, where the line
    /// exits and re-enters; one start/end pair would cross the void instead).
    /// </summary>
    private static WpfGeometry? SegmentsInConcrete(
        CPGeom sectionGeometry,
        Point through,
        Angle axisAngle,
        Rect bounds)
    {
        var segments = CompressionZoneMath.ClipAxisToSection(sectionGeometry, through, axisAngle);
        if (segments.Count == 0) return null;

        var group = new GeometryGroup();
        foreach (var (a, b) in segments)
        {
            // Segment ends are in meters. Times 1000 gives millimetres, the same canvas space as
            // ToCanvas: 0.25 m with bounds.X = 50 gives 200.
            group.Children.Add(new LineGeometry(
                new WpfPoint(a.X * 1000.0 - bounds.X,
                              a.Y * 1000.0 - bounds.Y),
                new WpfPoint(b.X * 1000.0 - bounds.X,
                              b.Y * 1000.0 - bounds.Y)));
        }
        return group;
    }

    /// <summary>
    /// Calculate a dimension line for the neutral axis (x) measurement.
    /// Returns the dimension line endpoints for rendering and text label position.
    /// </summary>
    public static DimensionLineData? CalculateDimensionLine(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle,
        Rect bounds,
        double zoomLevel = 1.0,
        string labelSymbol = "x",
        string labelSubscript = "")
    {
        // The bounds offsets are passed so the dimension line lands in the same canvas space as
        // the zone.
        return CompressionZoneMath.CalculateDimensionLine(
            sectionGeometry,
            neutralAxisDepth,
            neutralAxisAngle,
            bounds.X,
            bounds.Y,
            zoomLevel,
            labelSymbol,
            labelSubscript);
    }

    private static PathGeometry? ConvertToPathGeometry(CPGeom geom, Rect bounds)
    {
        // Fewer than three points cannot enclose an area.
        if (geom.ExteriorPoints.Count < 3) return null;

        // EvenOdd so the hole figures are cut out of the exterior figure.
        var path = new PathGeometry { FillRule = FillRule.EvenOdd };
        path.Figures.Add(ClosedFigure(geom.ExteriorPoints, bounds));

        foreach (var hole in geom.Holes)
            path.Figures.Add(ClosedFigure(hole, bounds));

        return path;
    }

    private static PathFigure ClosedFigure(IReadOnlyList<Point> ring, Rect bounds)
    {
        var figure = new PathFigure
        {
            StartPoint = ToCanvas(ring[0], bounds),
            IsClosed = true,
            IsFilled = true
        };
        for (var i = 1; i < ring.Count; i++)
        {
            // Edges are not stroked; only the fill of the figure shows.
            figure.Segments.Add(new LineSegment(ToCanvas(ring[i], bounds), false));
        }
        return figure;
    }

    /// <summary>
    /// Canvas coordinates are millimetres relative to the bounds corner. For example, X = 120 mm
    /// with bounds.X = -200 gives 320.
    /// </summary>
    private static WpfPoint ToCanvas(Point point, Rect bounds) =>
        new(point.X.Millimeters - bounds.X, point.Y.Millimeters - bounds.Y);
}
