using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainThumbnail;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Views.Visualization;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The section with its strain condition, drawn through the strain thumbnail renderer.
/// </summary>
public partial class StrainThumbnailView : System.Windows.Controls.UserControl
{
    /// <summary>The hatch line pitch, in device-independent pixels.</summary>
    private const double HatchPitchDips = 10;

    private StrainThumbnailData? _data;

    /// <summary>Wires the redraw on resize and the theme-following strain shades.</summary>
    public StrainThumbnailView()
    {
        InitializeComponent();
        // The figure is built for the control's actual size, so every resize rebuilds all
        // geometry.
        SizeChanged += (_, _) => Redraw();
        // Shade the strain sides once now, so they are painted from the first frame, and again on
        // each theme change.
        PaintStrainSides();
        ThemeRepaint.Follow(this, PaintStrainSides);
    }

    /// <summary>The unity shades follow the theme.</summary>
    private void PaintStrainSides() => DiagramFills.PaintStrainSides(StrainCompressionSidePath, StrainTensionSidePath);

    /// <summary>Apply one engine answer — hides the figure for a row that draws none.</summary>
    /// <param name="slot">The slot to show.</param>
    public void Show(StrainThumbnailSlot slot)
    {
        // Reserved hides the figure but keeps its layout space. Empty collapses it, so the row
        // gives that space up. Any other slot leaves the data and visibility as they were.
        switch (slot)
        {
            case StrainThumbnailSlot.Drawn drawn:
                _data = drawn.Data;
                Visibility = Visibility.Visible;
                break;
            case StrainThumbnailSlot.Reserved:
                _data = null;
                Visibility = Visibility.Hidden;
                break;
            case StrainThumbnailSlot.Empty:
                _data = null;
                Visibility = Visibility.Collapsed;
                break;
        }

        // Redraw even for a hidden or collapsed row, so the paths are rebuilt from the cleared
        // data and the last figure does not stay in them.
        Redraw();
    }

    /// <summary>Paints the current answer at the current size.</summary>
    private void Redraw()
    {
        // Before the first layout ActualWidth and ActualHeight are zero. The SizeChanged redraw
        // paints again once the real size is known.
        var model = StrainThumbnailRenderer.Build(_data, new System.Windows.Size(ActualWidth, ActualHeight));
        // Each zone geometry is built once and reused as both path data and hatch clip.
        var compressionZone = SectionFigureGeometry.ToGeometry([.. model.CompressionZone]);
        var tensionZone = SectionFigureGeometry.ToGeometry([.. model.TensionZone]);
        var silhouette = SectionFigureGeometry.ToGeometry([.. model.Silhouette]);

        SilhouettePath.Data = silhouette;
        CompressionZonePath.Data = compressionZone;
        // The hatch covers the zone's bounding box, and the clip trims it to the zone's own
        // outline. The two zones pass different HatchCanvas values.
        CompressionHatchPath.Data = Hatch(compressionZone, HatchCanvas.YDown);
        CompressionHatchPath.Clip = compressionZone;
        TensionHatchPath.Data = Hatch(tensionZone, HatchCanvas.YUp);
        TensionHatchPath.Clip = tensionZone;
        // The section edge goes over the hatches only when at least one zone exists.
        HatchedSectionEdgePath.Data = compressionZone is null && tensionZone is null ? null : silhouette;

        StrainCompressionSidePath.Data = Materialize(model.StrainCompressionSide);
        StrainTensionSidePath.Data = Materialize(model.StrainTensionSide);
        StrainProfilePath.Data = Materialize(model.StrainProfile);
        StrainZeroLinePath.Data = Materialize(model.StrainZeroLine);
        BarStrainTicksPath.Data = SectionFigureGeometry.ToGeometry([.. model.BarStrainTicks]);
        StrandsPath.Data = SectionFigureGeometry.ToGeometry([.. model.Strands]);
        RebarsPath.Data = SectionFigureGeometry.ToGeometry([.. model.Rebars]);
        NeutralAxisPath.Data = Materialize(model.NeutralAxis);
    }

    /// <summary>One zone's own hatch — parallel lines in a fixed real-world direction across
    /// nested zones — or nothing for a zone that isn't there.</summary>
    private static Geometry? Hatch(Geometry? zone, HatchCanvas canvas)
        => zone is { Bounds.IsEmpty: false }
            ? HatchGeometry.CreateDiagonalHatchGeometry(
                zone.Bounds,
                HatchGeometry.SpacingForScreenPitch(HatchPitchDips, 1),
                canvas)
            : null;

    /// <summary>One figure's geometry, where it exists.</summary>
    private static Geometry? Materialize(SectionFigure? figure)
        => figure is null ? null : SectionFigureGeometry.ToGeometry(figure);
}
