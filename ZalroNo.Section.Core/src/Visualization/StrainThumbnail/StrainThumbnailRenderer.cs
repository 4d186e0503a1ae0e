/*
 * Builds a drawing model for a small strain thumbnail, with the section silhouette on the left and
 * a strain profile panel beside it, both sharing one vertical depth scale. Build takes a single
 * scale from the silhouette's horizontal extent and the section depth, centres both panels, and
 * defines local mappers from millimetre coordinates to drawing coordinates, which the helpers then
 * receive. The helpers use these mappers to build the compression and tension zones (bands clipped
 * from the silhouette rings), the bar dots, the neutral axis line and the strain panel. Missing
 * data, a non-positive depth or a size too small after padding yields the Empty model.
 */
using System.Windows;
using ZalroNo.Section.Core.Models;
using static ZalroNo.Section.Core.Visualization.SectionFigure;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;

public static class StrainThumbnailRenderer
{
    private const double Padding = 3.0;
    private const double PanelGap = 8.0;
    private const double StrainPanelWidth = 64.0;
    /// <summary>
    /// Caps the strain panel at half the usable width, so narrow thumbnails still leave room for
    /// the section.
    /// </summary>
    private const double StrainPanelMaxShare = 0.5;
    private const double NeutralAxisOverhang = 2.0;

    private const double StrainTickHalfLength = 2.5;
    /// <summary>
    /// Smallest drawn bar radius, so thin bars stay visible at small scales.
    /// </summary>
    private const double MinimumBarRadius = 1.25;

    public static StrainThumbnailRenderModel Build(StrainThumbnailData data, Size size)
    {
        if (data == null || data.SectionDepth_mm <= 0)
        {
            return StrainThumbnailRenderModel.Empty;
        }

        // Usable width excludes padding on both sides and the gap between the two panels.
        var width = size.Width - (Padding * 2) - PanelGap;
        var height = size.Height - (Padding * 2);
        if (width <= 0 || height <= 0)
        {
            return StrainThumbnailRenderModel.Empty;
        }

        // For a 200-wide size the usable width is 186, so strainWidth = min(64, 93) = 64 and
        // sectionWidth = 122; at 100 wide it is min(64, 43) = 43.
        var strainWidth = Math.Min(StrainPanelWidth, width * StrainPanelMaxShare);
        var sectionWidth = width - strainWidth;

        var (uMin, uMax) = HorizontalExtentOf(data);
        var span = uMax - uMin;
        // With no drawable loop the span is zero, and MaxValue leaves the height alone to decide
        // the scale below.
        var unitsPerMillimetre = span > 0 ? sectionWidth / span : double.MaxValue;

        // One scale for both axes keeps the shape undistorted: span 300 mm into 122 gives 0.41,
        // depth 600 mm into 94 gives 0.157, so 0.157 is used.
        var scale = Math.Min(unitsPerMillimetre, height / data.SectionDepth_mm);
        // Centres the section vertically when the width, not the height, limits the scale.
        var yTop = Padding + Math.Max(0, (height - (data.SectionDepth_mm * scale)) / 2);

        var sectionPlotWidth = span > 0 ? span * scale : 0;
        var occupied = sectionPlotWidth + PanelGap + strainWidth;
        // The plotted section can be narrower than sectionWidth, so the whole block is centred and
        // the strain panel starts right after the plotted section.
        var originX = (size.Width - occupied) / 2;
        var strainLeft = originX + sectionPlotWidth + PanelGap;

        // Sections with compression at the bottom are mirrored so the compression block sits on top.
        var flip = data.CompressionAtBottom;
        var uCenter = (uMin + uMax) / 2;
        var sectionCenterX = originX + (sectionPlotWidth / 2);

        // Under flip both mappers mirror, which turns the drawing by 180 degrees about the section
        // centre rather than only reflecting it vertically.
        double MapU(double u_mm) => flip
            ? sectionCenterX - ((u_mm - uCenter) * scale)
            : sectionCenterX + ((u_mm - uCenter) * scale);

        // Without flip depth 0 maps to yTop; with flip it maps to the lower edge and
        // SectionDepth_mm maps to yTop.
        double MapDepth(double depth_mm) => flip
            ? yTop + ((data.SectionDepth_mm - depth_mm) * scale)
            : yTop + (depth_mm * scale);

        IReadOnlyList<Point2D> MapLoop(StrainThumbnailLoop loop)
        {
            var mapped = new List<Point2D>();
            mapped.AddRange(loop.Points.Select(p => new Point2D(MapU(p.U_mm), MapDepth(p.Depth_mm))));
            return mapped;
        }

        // Uses the same three-point rule as HorizontalExtentOf, so the drawn rings and the
        // computed extent agree.
        var rings = data.Silhouette
            .Where(loop => loop.Points.Count >= 3)
            .Select(MapLoop)
            .ToList();

        var silhouette = rings
            .Select(ring => new SectionFigure.Path(ring, IsClosed: true, IsFilled: true))
            .ToList();

        // The panel shares MapDepth, so strain points line up with their depths in the section,
        // including when flipped.
        var (strainProfile, compressionField, tensionField, zeroLine, strainTicks) =
            BuildStrainPanel(data, strainLeft, strainWidth, MapDepth);

        return new StrainThumbnailRenderModel(
            Silhouette: silhouette,
            CompressionZone: CompressionZone(data, silhouette, rings, scale, MapDepth),
            TensionZone: TensionZone(data, silhouette, rings, scale, MapDepth),
            Rebars: Dots(data, ThumbnailBarKind.Rebar, scale, MapU, MapDepth),
            Strands: Dots(data, ThumbnailBarKind.Strand, scale, MapU, MapDepth),
            NeutralAxis: NeutralAxisLine(data, silhouette, strainLeft + strainWidth, MapDepth),
            StrainProfile: strainProfile,
            StrainCompressionSide: compressionField,
            StrainTensionSide: tensionField,
            StrainZeroLine: zeroLine,
            BarStrainTicks: strainTicks);
    }

    // Horizontal extent of the rendered shape, taken over every silhouette loop with at least three points.
    private static (double UMin, double UMax) HorizontalExtentOf(StrainThumbnailData data)
    {
        var uMin = double.PositiveInfinity;
        var uMax = double.NegativeInfinity;
        foreach (var loop in data.Silhouette)
        {
            if (loop.Points.Count < 3)
            {
                continue;
            }

            foreach (var p in loop.Points)
            {
                uMin = Math.Min(uMin, p.U_mm);
                uMax = Math.Max(uMax, p.U_mm);
            }
        }

        // No qualifying loop gives (0, 0), so Build sees a zero span.
        return double.IsInfinity(uMin)
            ? (0.0, 0.0)
            : (uMin, uMax);
    }

    // The compression block: from the extreme compression fibre down to the neutral axis.
    private static IReadOnlyList<SectionFigure.Path> CompressionZone(
        StrainThumbnailData data,
        IReadOnlyList<SectionFigure.Path> silhouette,
        IReadOnlyList<IReadOnlyList<Point2D>> rings,
        double scale,
        Func<double, double> mapDepth)
    {
        // Written as a negated comparison so that NaN is rejected as well as zero and negative
        // depths.
        if (!(data.DepthNA_mm > 0))
        {
            return Array.Empty<SectionFigure.Path>();
        }

        // A neutral axis at or below the full depth compresses the whole section, so the
        // silhouette is reused unclipped.
        if (data.DepthNA_mm >= data.SectionDepth_mm)
        {
            return silhouette;
        }

        // The Min picks the upper edge whatever the flip: with flip, depth 600, NA 200, scale 0.1,
        // yTop 3, the ends map to 63 and 43, giving the band 43 to 63.
        var from = Math.Min(mapDepth(0), mapDepth(data.DepthNA_mm));
        return RingBandClip.Paths(rings, from, from + (data.DepthNA_mm * scale));
    }

    // The working-concrete block: from the neutral axis down to the concrete working depth, bounded by
    // the section's far edge.
    private static IReadOnlyList<SectionFigure.Path> TensionZone(
        StrainThumbnailData data,
        IReadOnlyList<SectionFigure.Path> silhouette,
        IReadOnlyList<IReadOnlyList<Point2D>> rings,
        double scale,
        Func<double, double> mapDepth)
    {
        // Clamps the band to the section: the top is never above depth 0 and the bottom never
        // below the section depth.
        var top = Math.Max(data.DepthNA_mm, 0);
        var bottom = Math.Min(data.ConcreteWorkingDepth_mm, data.SectionDepth_mm);
        // Also rejects NaN bounds and empty or inverted bands.
        if (!(bottom > top))
        {
            return Array.Empty<SectionFigure.Path>();
        }

        // A band spanning the full depth needs no clipping.
        if (top == 0 && bottom == data.SectionDepth_mm)
        {
            return silhouette;
        }

        var from = Math.Min(mapDepth(top), mapDepth(bottom));
        return RingBandClip.Paths(rings, from, from + ((bottom - top) * scale));
    }

    private static IReadOnlyList<Circle> Dots(
        StrainThumbnailData data,
        ThumbnailBarKind kind,
        double scale,
        Func<double, double> mapU,
        Func<double, double> mapDepth)
    {
        var dots = new List<Circle>();
        dots.AddRange(data.Bars
            .Where(bar => bar.Kind == kind)
            .Select(bar => new Circle(
                new Point2D(mapU(bar.U_mm), mapDepth(bar.Depth_mm)),
                2 * Math.Max((bar.Diameter_mm / 2) * scale, MinimumBarRadius))));
        return dots;
    }

    private static Segment? NeutralAxisLine(
        StrainThumbnailData data,
        IReadOnlyList<SectionFigure.Path> silhouette,
        double strainRight,
        Func<double, double> mapDepth)
    {
        // Drawn only when the axis lies strictly inside the section.
        if (!(data.DepthNA_mm > 0) || !(data.DepthNA_mm < data.SectionDepth_mm))
        {
            return null;
        }

        // Starts at the leftmost silhouette point (or Padding without one), extends by the
        // overhang, and runs to the strain panel's right edge.
        var left = silhouette.Count == 0
            ? Padding
            : silhouette.SelectMany(p => p.Points).Min(p => p.X);
        var y = mapDepth(data.DepthNA_mm);
        return new Segment(new Point2D(left - NeutralAxisOverhang, y), new Point2D(strainRight, y));
    }

    // Strain profile beside the section, on the section's depth scale. Positive (compressive) strain lies
    // to the right of the zero-strain line, tension to its left; a profile that straddles zero is split at
    // the crossing into a compression field and a tension field.
    private static (SectionFigure.Path? Profile, SectionFigure.Path? CompressionField,
        SectionFigure.Path? TensionField, Segment? ZeroLine, IReadOnlyList<Segment> Ticks)
        BuildStrainPanel(
            StrainThumbnailData data,
            double left,
            double width,
            Func<double, double> mapDepth)
    {
        var near = data.ConcreteStrainAtExtremeFibre;
        var far = data.StrainAtExtremeTensionFibre;
        if (!double.IsFinite(near) || !double.IsFinite(far) || width <= 0)
        {
            return (null, null, null, null, Array.Empty<Segment>());
        }

        // Including zero in the range keeps the zero line inside the panel: near 0.0035 and far
        // -0.01 give range 0.0135, putting zero at about 74% of the width.
        var min = Math.Min(0, Math.Min(near, far));
        var max = Math.Max(0, Math.Max(near, far));
        var range = max - min;
        // Only possible when both strains are zero.
        if (range <= 0)
        {
            return (null, null, null, null, Array.Empty<Segment>());
        }

        double MapStrain(double ε) => left + ((ε - min) / range * width);

        var zeroX = MapStrain(0);
        // The profile is linear, from the near strain at depth 0 to the far strain at the full
        // section depth.
        var nearY = mapDepth(0);
        var farY = mapDepth(data.SectionDepth_mm);

        var nearOnZero = new Point2D(zeroX, nearY);
        var nearPoint = new Point2D(MapStrain(near), nearY);
        var farPoint = new Point2D(MapStrain(far), farY);
        var farOnZero = new Point2D(zeroX, farY);

        // A quadrilateral between the zero line and the profile.
        var profile = Filled(nearOnZero, nearPoint, farPoint, farOnZero);
        var (compressionField, tensionField) =
            SplitAtZeroStrain(profile, near, far, nearOnZero, nearPoint, farPoint, farOnZero);
        var zeroLine = new Segment(new Point2D(zeroX, nearY), new Point2D(zeroX, farY));
        // Bars without a strain get no tick; each tick is a short horizontal mark at the bar's
        // strain and depth.
        var ticks = data.Bars
            .Where(bar => bar.Strain != null)
            .Select(bar =>
            {
                var x = MapStrain(bar.Strain!.Value);
                var y = mapDepth(bar.Depth_mm);
                return new Segment(
                    new Point2D(x - StrainTickHalfLength, y),
                    new Point2D(x + StrainTickHalfLength, y));
            })
            .ToList();

        return (profile, compressionField, tensionField, zeroLine, ticks);
    }

    private static (SectionFigure.Path? CompressionField, SectionFigure.Path? TensionField) SplitAtZeroStrain(
        SectionFigure.Path profile,
        double near,
        double far,
        Point2D nearOnZero,
        Point2D nearPoint,
        Point2D farPoint,
        Point2D farOnZero)
    {
        // An end strain of exactly zero falls into one of these one-sided cases, so the split
        // below sees strictly opposite signs and a non-zero denominator.
        if (near >= 0 && far >= 0)
        {
            return (profile, null);
        }

        if (near <= 0 && far <= 0)
        {
            return (null, profile);
        }

        // Linear interpolation along depth: near 0.0035 and far -0.0105 give 0.25, so the crossing
        // sits a quarter of the way from nearY to farY.
        var farCrossingY = nearOnZero.Y + ((near / (near - far)) * (farOnZero.Y - nearOnZero.Y));
        var farCrossing = new Point2D(nearOnZero.X, farCrossingY);

        var nearSide = Filled(nearOnZero, nearPoint, farCrossing);
        var farSide = Filled(farCrossing, farPoint, farOnZero);

        // The triangle at the near end is the compression field when the near strain is positive,
        // and the tension field otherwise.
        return near > 0 ? (nearSide, farSide) : (farSide, nearSide);
    }

    private static SectionFigure.Path Filled(params Point2D[] points) => new(points, IsClosed: true, IsFilled: true);
}
