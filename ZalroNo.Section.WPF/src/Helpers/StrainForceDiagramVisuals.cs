/*
 * Converts a toolkit-neutral strain/force render model into frozen WPF geometries, label visuals
 * and small arrow and stress-mark records for the section, strain and force panels. From turns
 * each figure into geometry through SectionFigureGeometry, or ArrowFigureGeometry for arrows, and
 * freezes it. Hatches are then sized from the bounds of the already frozen compression zone and
 * stress block. Optional figures that are missing become null fields, and missing marks become an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// WPF presentation model for <see cref="StrainForceDiagram"/>.
/// The toolkit-agnostic render model stays unchanged; this adapter resolves
/// it to frozen Geometry (hatch groups, arrowheads, marks)
/// plus ready-to-place label geometry, so the diagram control does not build
/// WPF object graphs each frame.
/// </summary>
public sealed record StrainForceDiagramVisuals(
    Geometry? SectionOutline,
    Geometry? CompressionZone,
    Geometry? CompressionHatch,
    Geometry? SectionNeutralAxisLine,
    Geometry? Bars,
    Geometry? Strands,
    Geometry? AbsentStrands,
    Geometry? Uncut,
    DiagramLabelVisual? NeutralAxisLabel,
    Geometry? StrainProfile,
    Geometry? StrainZeroLine,
    Geometry? StrainNeutralAxisLine,
    Geometry? StrainTicks,
    Geometry? StrainConnectors,
    DiagramLabelVisual? StrainTopLabel,
    DiagramLabelVisual? StrainBottomLabel,
    Geometry? StrainLine,
    Geometry? StressBlock,
    Geometry? StressBlockHatch,
    Geometry? ForceNeutralAxisLine,
    Geometry? ForceBaseline,
    IReadOnlyList<StrainForceArrowVisual> Arrows,
    DiagramLabelVisual? StressTopLabel,
    DiagramLabelVisual? StressBottomLabel,
    IReadOnlyList<StressMarkVisual> StressMarks,
    double FigureTop)
{
    /// <summary>
    /// The compression zone and stress block are built before the record because Hatch needs their
    /// geometry, and the same frozen instances are reused as the record's CompressionZone and
    /// StressBlock fields.
    /// </summary>
    public static StrainForceDiagramVisuals From(StrainForceDiagramRenderModel model)
    {
        // A missing compression zone still goes through SectionFigureGeometry, using an empty
        // figure list. Hatch then returns null for it, because the region it receives is null.
        GeometryGroup compressionZone = Freeze(
            SectionFigureGeometry.ToGeometry(
                model.Section.CompressionZone?.Figures ?? []))!;

        // The stress block follows the same rule as the compression zone: a null block uses an
        // empty figure list, and its hatch comes out null.
        GeometryGroup stressBlock = Freeze(
            SectionFigureGeometry.ToGeometry(
                model.Force.StressBlock?.Figures ?? []))!;

        GeometryGroup sectionOutline = Freeze(
            SectionFigureGeometry.ToGeometry(model.Section.Outline))!;

        // Arrows keep the order of model.Force.Arrows. When marks exist, StressMarks always holds
        // two entries, the demand mark first and the limit mark second. Only the demand mark can
        // carry the Fails flag; the limit mark always passes exceeds as false.
        return new StrainForceDiagramVisuals(
            SectionOutline: sectionOutline,
            CompressionZone: compressionZone,
            CompressionHatch: Hatch(
                model.Section.CompressionZone,
                compressionZone,
                model.FigureZoom),
            SectionNeutralAxisLine: Freeze(ToGeometry(model.Section.NeutralAxisLine)),
            Bars: Freeze(
                SectionFigureGeometry.ToGeometry(model.Section.Bars)),
            Strands: Freeze(
                SectionFigureGeometry.ToGeometry(model.Section.Strands)),
            AbsentStrands: Freeze(
                SectionFigureGeometry.ToGeometry(model.Section.AbsentStrands)),
            Uncut: Freeze(
                SectionFigureGeometry.ToGeometry(model.Section.Uncut)),
            NeutralAxisLabel: DiagramLabelVisual.From(model.Section.NeutralAxisLabel),
            StrainProfile: Freeze(ToGeometry(model.Strain.Profile)),
            StrainZeroLine: Freeze(ToGeometry(model.Strain.ZeroLine)),
            StrainNeutralAxisLine: Freeze(ToGeometry(model.Strain.NeutralAxisLine)),
            StrainTicks: Freeze(
                SectionFigureGeometry.ToGeometry(model.Strain.Ticks)),
            StrainConnectors: Freeze(
                SectionFigureGeometry.ToGeometry(model.Strain.Connectors)),
            StrainTopLabel: DiagramLabelVisual.From(model.Strain.TopLabel),
            StrainBottomLabel: DiagramLabelVisual.From(model.Strain.BottomLabel),
            StrainLine: Freeze(ToGeometry(model.Strain.Line)),
            StressBlock: stressBlock,
            StressBlockHatch: Hatch(
                model.Force.StressBlock,
                stressBlock,
                model.FigureZoom),
            ForceNeutralAxisLine: Freeze(ToGeometry(model.Force.NeutralAxisLine)),
            ForceBaseline: Freeze(ToGeometry(model.Force.Baseline)),
            Arrows: [.. model.Force.Arrows.Select(ToVisual)],
            StressTopLabel: DiagramLabelVisual.From(model.Force.TopLabel),
            StressBottomLabel: DiagramLabelVisual.From(model.Force.BottomLabel),
            StressMarks: model.Force.Marks is null
                ? []
                :
                [
                    Mark(
                        model.Force.Marks.DemandTick,
                        model.Force.Marks.DemandLabel,
                        isLimit: false,
                        exceeds: model.Force.Marks.Fails),
                    Mark(
                        model.Force.Marks.LimitLine,
                        model.Force.Marks.LimitLabel,
                        isLimit: true,
                        exceeds: false),
                ],
            FigureTop: model.FigureTop);

        // Each stress mark freezes its segment geometry and copies the label's symbol, index and
        // figure. The label position is split into separate X and Y values.
        StressMarkVisual Mark(
            SectionFigure.Segment line,
            DiagramStressMarkLabel label,
            bool isLimit,
            bool exceeds) => new(
                Freeze(ToGeometry(line))!,
                isLimit,
                exceeds,
                label.Symbol,
                label.Index,
                label.Figure,
                label.Position.X,
                label.Position.Y);
    }

    /// <summary>
    /// The arrow figures become a single frozen path geometry. The label, index, value, compression
    /// flag and strand flag are carried over from the model arrow.
    /// </summary>
    private static StrainForceArrowVisual ToVisual(DiagramForceArrow arrow) => new(
        Freeze(ArrowFigureGeometry.ToPathGeometry(arrow.Figures))!,
        DiagramLabelVisual.From(arrow.Label),
        arrow.Index,
        arrow.Value,
        arrow.IsCompression,
        arrow.IsStrand);

    // Hatch is generated in diagram units (the horizontal hatch is real
    // geometry whose height defines the visible thickness), sized off the
    // frozen materialized region.
    private static Geometry? Hatch(
        DiagramRegion? region,
        Geometry? materialized,
        double figureZoom)
    {
        // No hatch is made without a region or a geometry, or when the geometry covers nothing. An
        // example is a region built from an empty figure list, whose Bounds is Rect.Empty.
        if (region is null || materialized is null ||
            materialized.Bounds.IsEmpty)
        {
            return null;
        }

        // A zero or negative zoom falls back to 1. With zoom 2, the diagonal hatch gets a spacing
        // of 20 and the horizontal hatch a height of 10; with zoom 0 or 1, they get 10 and 5.
        var zoom = figureZoom > 0 ? figureZoom : 1;
        var spacing = 10 * zoom;

        // The diagonal spacing goes through SpacingForScreenPitch with a pitch factor of 1 and a
        // Y-down canvas. Both hatch kinds cover the full bounding rectangle of the materialized
        // region, not its exact shape.
        return region.Hatch switch
        {
            DiagramHatch.Diagonal => HatchGeometry.CreateDiagonalHatchGeometry(
                materialized.Bounds,
                HatchGeometry.SpacingForScreenPitch(spacing, 1),
                HatchCanvas.YDown),
            DiagramHatch.Horizontal => HatchGeometry.CreateHorizontalHatchGeometry(
                materialized.Bounds,
                5 * zoom),
        };
    }

    /// <summary>
    /// A null figure maps to null, so the matching field of the record stays null and no empty
    /// group is created.
    /// </summary>
    private static Geometry? ToGeometry(SectionFigure? figure) => figure is null
        ? null
        : SectionFigureGeometry.ToGeometry(figure);

    /// <summary>
    /// Freezing makes each geometry read-only and lets WPF skip change tracking on it. A null
    /// argument is returned unchanged.
    /// </summary>
    private static T? Freeze<T>(T? geometry) where T : Freezable
    {
        geometry?.Freeze();
        return geometry;
    }
}
