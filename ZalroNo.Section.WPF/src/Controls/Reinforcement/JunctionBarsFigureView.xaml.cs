using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls.Reinforcement
{
    /// <summary>
    /// Read-only figure of the bars that tie a flange to the element's web: the cropped
    /// cross-section with its bars, and the flange in plan with the bars at their stations.
    /// Caption colours follow their value: the bar label brush once the value is stated,
    /// muted while it is only the shown figure.
    /// </summary>
    public partial class JunctionBarsFigureView : UserControl
    {
        /// <summary>
        /// Redraws only when a new Figure is set; changing the current figure in place does not
        /// trigger a redraw.
        /// </summary>
        public static readonly DependencyProperty FigureProperty = DependencyProperty.Register(
            nameof(Figure), typeof(JunctionBarsFigure), typeof(JunctionBarsFigureView),
            new PropertyMetadata(null, (d, _) => ((JunctionBarsFigureView)d).Redraw()));

        public JunctionBarsFigure? Figure
        {
            get => (JunctionBarsFigure?)GetValue(FigureProperty);
            set => SetValue(FigureProperty, value);
        }

        public JunctionBarsFigureView()
        {
            InitializeComponent();
            // Runs once at construction so that a control with no Figure starts hidden.
            Redraw();
        }

        private const double Inset = 4.0;

        // The thinnest a bar (or its knock-out) may be drawn, so that a bar stays visible
        // however small the figure's scale.
        private const double LeastBarPx = 2.0;

        // The room, in pixels, that the spacing dimension takes above the plan. The plan is
        // fitted into what remains, so the dimension stays on the canvas.
        private const double DimensionRoom = 2 * Inset;

        private void Redraw()
        {
            Visibility = (Figure is not null).ToVisibility();
            // With no figure the control is hidden, and the paths keep whatever they last showed.
            if (Figure is not { } figure) return;

            DrawCrossSection(figure);
            DrawPlan(figure);

            DiameterCaptionText.Text = WebFlangeShearCheckCopy.DiameterCaption(figure.Diameter_mm);
            SpacingCaptionText.Text = WebFlangeShearCheckCopy.SpacingCaption(figure.Spacing_mm);
            // A resource reference, not a fixed brush, so the caption colours follow a theme
            // change.
            DiameterCaptionText.SetResourceReference(
                ForegroundProperty, CaptionBrush(figure.IsDiameterStated));
            SpacingCaptionText.SetResourceReference(
                ForegroundProperty, CaptionBrush(figure.IsSpacingStated));
        }

        private static string CaptionBrush(bool stated) =>
            stated ? "BarLabelTextBrush" : "TextFillColorTertiaryBrush";

        private void DrawCrossSection(JunctionBarsFigure figure)
        {
            var crop = figure.Crop;
            double width = CrossSectionCanvas.Width - 2 * Inset;
            double height = CrossSectionCanvas.Height - 2 * Inset;
            // Uniform scale that fits the crop into the inset square and centres it. For a 400 by
            // 200 mm crop in 152 by 152 px, the scale is 0.38, left is 4 and top is 42.
            double scale = Math.Min(width / crop.Width, height / crop.Height);
            double left = Inset + (width - crop.Width * scale) / 2;
            double top = Inset + (height - crop.Height * scale) / 2;

            // The negative y scale flips model y (upwards) to page y (downwards), so the crop's
            // upper edge, Y + Height, lands on top.
            var transform = new MatrixTransform(
                scale, 0, 0, -scale, left - crop.X * scale, top + (crop.Y + crop.Height) * scale);
            transform.Freeze();

            // The fill and the bars are clipped to the crop's frame on the page.
            var page = new RectangleGeometry(new Rect(left, top, crop.Width * scale, crop.Height * scale));
            var knockOutline = new RectangleGeometry(Rect.Inflate(page.Rect, 1, 1));

            var frame = Transformed(SectionFigureGeometry.ToGeometry(figure.Outline), transform);
            CropFillPath.Data = frame;
            CropFillPath.Clip = page;
            CropOutlinePath.Data = frame;
            // The outline is clipped one pixel past the page so its stroke is not cut in half.
            CropOutlinePath.Clip = knockOutline;

            CropCutPath.Data = Transformed(SectionFigureGeometry.ToGeometry(figure.CropCuts), transform);
            // The cut lines show only inside the section outline.
            CropCutPath.Clip = frame;

            var bars = Transformed(SectionFigureGeometry.ToGeometry(figure.Bars), transform);

            // A bar's stroke is its drawn diameter at the page scale, held at least LeastBarPx.
            double barPx = Math.Max(LeastBarPx, figure.DrawnDiameter_mm * scale);
            ShowBars(figure.IsDiameterStated, bars, barPx,
                CropBarPath, CropBarOutlinePath, CropGhostPath, page);
        }

        // The flange in plan: its edges, the cut lines at both ends, the web faces (dashed
        // unless the flange is a ledge), the bars across the flange between the covers at
        // each station, and the spacing dimension above the first two bars.
        private void DrawPlan(JunctionBarsFigure figure)
        {
            var plan = figure.Plan;

            // The plan is fitted below the room reserved for the spacing dimension.
            double width = PlanCanvas.Width - 2 * Inset;
            double height = PlanCanvas.Height - 2 * Inset;
            const double span = 1000.0;
            // The plan always shows a 1000 mm length of flange. For a 300 mm flange, the scale is
            // min(232/1000, 144/300) = 0.232, and top = 4 + 8 + (144 - 69.6)/2 = 49.2.
            double scale = Math.Min(width / span, (height - DimensionRoom) / plan.FlangeWidth_mm);
            double left = Inset + (width - span * scale) / 2;
            double top = Inset + DimensionRoom + (height - DimensionRoom - plan.FlangeWidth_mm * scale) / 2;

            // Plan distances across the flange are measured downwards from its upper edge.
            double Y(double mm) => top + mm * scale;
            double X(double x) => left + x * scale;

            double right = left + span * scale;
            double bottom = top + plan.FlangeWidth_mm * scale;
            PlanFillPath.Data = new RectangleGeometry(
                new Rect(left, top, right - left, bottom - top));
            PlanEdgePath.Data = Lines(
                (left, top, right, top),
                (left, bottom, right, bottom));
            PlanCutPath.Data = Lines(
                (left, top, left, bottom),
                (right, top, right, bottom));

            // The web faces, dashed unless the flange is a ledge.
            PlanWebPath.Data = Lines(
                (left, Y(plan.WebLeft_mm), right, Y(plan.WebLeft_mm)),
                (left, Y(plan.WebRight_mm), right, Y(plan.WebRight_mm)));
            PlanWebPath.StrokeDashArray = figure.IsLedge ? null : [4, 2];

            // Every bar the plan reports, laid across the flange from cover to cover.
            var stations = plan.Stations_mm.Select(X).ToList();
            var bars = Lines(stations
                .Select(x => (x, Y(plan.Cover_mm), x, Y(plan.FlangeWidth_mm - plan.Cover_mm)))
                .ToArray());

            double barPx = Math.Max(LeastBarPx, figure.DrawnDiameter_mm * scale);
            // The plan bars have no white outline, and they turn solid on IsStated, while the
            // cross-section's turn solid on IsDiameterStated.
            ShowBars(figure.IsStated, bars, barPx, PlanBarsPath, outline: null, PlanGhostPath, clip: null);

            // The spacing as one dimension with end caps between the first two bars.
            bool spacingPresent = stations.Count >= 2 && figure.IsSpacingStated;
            PlanDimensionPath.Data = (!spacingPresent)
                ? null
                : Lines(
                    (stations[0], top - 4, stations[1], top - 4),
                    (stations[0], top - 7, stations[0], top - 1),
                    (stations[1], top - 7, stations[1], top - 1));
        }

        // Stated bars are drawn on the bar path (and its outline, if any); otherwise the same
        // bars go on the ghost path and the bar paths are left empty.
        private static void ShowBars(bool stated, Geometry? bars, double barPx,
            Path bar, Path? outline, Path ghost, Geometry? clip)
        {
            bar.Data = stated ? bars : null;
            // The thickness is set even when a path is emptied, so it is already right when the
            // path is filled again.
            bar.StrokeThickness = barPx;
            bar.Clip = clip;

            if (outline is not null) {
                outline.Data = stated ? bars : null;
                // Two px wider, so that a 1 px white rim shows on each side. The XAML places this
                // path below the bar path.
                outline.StrokeThickness = barPx + 2;
                outline.Clip = clip;
            }

            ghost.Data = stated ? null : bars;
            ghost.StrokeThickness = barPx;
            ghost.Clip = clip;
        }

        private static Geometry? Transformed(Geometry? geometry, System.Windows.Media.Transform transform)
        {
            if (geometry is null) return null;
            // Flattening yields a new geometry, so setting its Transform leaves the source
            // geometry untouched. Curves are flattened in model units, before scaling.
            var placed = geometry.GetFlattenedPathGeometry();
            placed.Transform = transform;
            return placed;
        }

        /// <summary>
        /// Each tuple becomes its own line. An empty list gives an empty group that draws nothing.
        /// </summary>
        private static GeometryGroup Lines(
            params (double X1, double Y1, double X2, double Y2)[] lines)
        {
            var group = new GeometryGroup();
            foreach (var (x1, y1, x2, y2) in lines)
                group.Children.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2)));
            return group;
        }
    }
}
