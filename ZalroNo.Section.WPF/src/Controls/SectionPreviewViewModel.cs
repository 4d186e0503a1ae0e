/*
 * Keeps the latest section geometry and every display input in private fields and turns them
 * together into WPF geometry for a preview canvas. Each Update method except UpdateBarLabels
 * stores its input and calls Rebuild, so the inputs can arrive in any order. Rebuild combines all
 * stored inputs into one SectionRenderInput, runs it through SectionRenderer, and converts each
 * layer of the resulting model into a Geometry exposed as a reactive property. UpdateSection also
 * sets the canvas size and content bounds from the geometry's overall width and height. Bar labels
 * are computed directly from bars and never go through the renderer.
 */
namespace ZalroNo.Section.WPF.Controls
{
    using ZalroNo.Section.Core.Models;
    using ZalroNo.Section.Core.Services;
    using ZalroNo.Section.Core.State;
    using ZalroNo.Section.Core.Visualization;
    using ZalroNo.Section.WPF.Helpers;
    using ZalroNo.Section.DomainObjects.Geometry;
    using System.Windows;
    using System.Windows.Media;

    using ReactiveUI;
    using ReactiveUI.SourceGenerators;

    using System.Linq;

    /// <summary>
    /// Bridges render models to WPF geometry.
    /// </summary>
    internal sealed partial class SectionPreviewViewModel : ReactiveObject
    {
        /// <summary>
        /// Internal enum to identify the category of bars being updated in the preview.
        /// </summary>
        internal enum BarCategory
        { Primary, Existing, Colliding }

        /// <summary>
        /// These base values seed the matching reactive thickness properties; within this class
        /// only the stirrup thickness is reassigned afterwards.
        /// </summary>
        internal const double BaseSectionStrokeThickness = 2.0;
        internal const double BaseBarStrokeThickness = 1.5;
        internal const double BaseDimensionStrokeThickness = 1.0;
        internal const double BaseCoverLineStrokeThickness = 1.0;
        internal const double BaseSlabClipEdgeStrokeThickness = 1.5;
        internal const double BaseRefusalStrokeThickness = 1.5;
        internal const double BaseHighlightedRefusalStrokeThickness = 2.5;

        /// <summary>
        /// Null means there is no section: Rebuild then clears every figure and draws only refused
        /// boundaries.
        /// </summary>
        private GeometryState? _currentGeometry;
        private StirrupDisplayData _stirrup;
        private bool _showCoverLines;
        /// <summary>
        /// Empty-list defaults let Rebuild read Count and convert every list before its Update
        /// method has ever been called.
        /// </summary>
        private IReadOnlyList<BarDisplayData> _primaryBars = Array.Empty<BarDisplayData>();
        private IReadOnlyList<BarDisplayData> _existingBars = Array.Empty<BarDisplayData>();
        private IReadOnlyList<BarDisplayData> _collidingBars = Array.Empty<BarDisplayData>();
        private IReadOnlyList<StrandDisplayData> _strands = Array.Empty<StrandDisplayData>();
        /// <summary>
        /// Split pieces only take effect when the current geometry kind yields a render outline;
        /// otherwise Rebuild ignores them.
        /// </summary>
        private IReadOnlyList<SectionOutlineInput.Polygon> _pieces = Array.Empty<SectionOutlineInput.Polygon>();
        private IReadOnlyList<DuctDisplayData> _ducts = Array.Empty<DuctDisplayData>();
        private IReadOnlyList<RefusedBoundary> _refusedInput = Array.Empty<RefusedBoundary>();
        /// <summary>
        /// Kept even while cover lines are hidden, so turning them back on restores the last
        /// distance; it reaches the renderer only when _showCoverLines is true.
        /// </summary>
        private double _coverDistance = 40;

        /// <summary>
        /// Outline geometry in world units.
        /// </summary>
        [Reactive] private Geometry? _sectionPath;
        [Reactive] private Geometry? _toppingGeometry;
        /// <summary>
        /// For split-piece renders, the full non-split outline; null otherwise.
        /// </summary>
        [Reactive] private Geometry? _cutAwayGeometry;
        [Reactive] private Geometry? _slabClipEdgeGeometry;
        [Reactive] private Geometry? _barGeometry;
        [Reactive] private Geometry? _existingBarGeometry;
        [Reactive] private Geometry? _collidingBarGeometry;
        [Reactive] private Geometry? _stirrupGeometry;
        [Reactive] private Geometry? _strandGeometry;
        [Reactive] private Geometry? _ductGeometry;
        [Reactive] private Geometry? _coverLineGeometry;
        [Reactive] private Geometry? _refusalGeometry;
        [Reactive] private Geometry? _highlightedRefusalGeometry;
        [Reactive] private GeometryGroup? _barLabelGeometry;
        [Reactive] private double _canvasWidth;
        [Reactive] private double _canvasHeight;
        [Reactive] private IReadOnlyList<RefusedBoundaryVisual> _refusals = Array.Empty<RefusedBoundaryVisual>();

        /// <summary>
        /// World bounds of the rendered figure. Updated on every <see cref="UpdateSection"/>.
        /// </summary>
        [Reactive] private Rect _contentBounds = Rect.Empty;

        [Reactive] private double _sectionStrokeThickness = BaseSectionStrokeThickness;
        [Reactive] private double _barStrokeThickness = BaseBarStrokeThickness;
        [Reactive] private double _dimensionStrokeThickness = BaseDimensionStrokeThickness;
        [Reactive] private double _coverLineStrokeThickness = BaseCoverLineStrokeThickness;
        [Reactive] private double _slabClipEdgeStrokeThickness = BaseSlabClipEdgeStrokeThickness;
        /// <summary>
        /// Starts at 8.0 and is overwritten by the stirrup stroke's world thickness whenever the
        /// render model supplies one.
        /// </summary>
        [Reactive] private double _stirrupStrokeThickness = 8.0;
        [Reactive] private double _refusalStrokeThickness = BaseRefusalStrokeThickness;
        [Reactive] private double _highlightedRefusalStrokeThickness = BaseHighlightedRefusalStrokeThickness;
        [Reactive] private IReadOnlyList<BarLabelData> _barLabels = Array.Empty<BarLabelData>();

        /// <summary>
        /// Application pipeline: GeometryBuilder → SectionRenderInput → SectionRenderer → SectionRenderModel.
        /// </summary>
        public void UpdateSection(GeometryState? geometry)
        {
            // Stored before Rebuild because Rebuild reads the field, not the parameter.
            _currentGeometry = geometry;

            if (geometry is null)
            {
                CanvasWidth = 0;
                CanvasHeight = 0;
                ContentBounds = Rect.Empty;
            }
            else
            {
                // Bounds are anchored at the origin; a geometry 300 wide and 500 tall gives
                // Rect(0, 0, 300, 500) and a 300 by 500 canvas.
                Rect bounds = new Rect(
                    0,
                    0,
                    geometry.OverallWidth,
                    geometry.OverallHeight);
                ContentBounds = bounds;
                CanvasWidth = bounds.Width;
                CanvasHeight = bounds.Height;
            }

            Rebuild();
        }

        /// <summary>
        /// A category outside the three cases leaves every list unchanged, but the figure is still
        /// rebuilt.
        /// </summary>
        public void UpdateBars(IReadOnlyList<BarDisplayData> bars, BarCategory category)
        {
            // Store bars by category so bars of different
            // treatments are kept in independent state without competing for one slot.
            switch (category)
            {
                case BarCategory.Primary:
                    _primaryBars = bars;
                    break;
                case BarCategory.Existing:
                    _existingBars = bars;
                    break;
                case BarCategory.Colliding:
                    _collidingBars = bars;
                    break;
            }

            Rebuild();
        }

        public void UpdateBarLabels(IReadOnlyList<BarDisplayData> bars, bool showLabels)
        {
            // Labels do not trigger Rebuild, and the renderer is always told not to draw them, so
            // this property is the only label source.
            if (!showLabels || bars.Count == 0)
            {
                BarLabels = Array.Empty<BarLabelData>();
            }
            else
            {
                // Each label sits right of its bar; a bar at (100, 50) with diameter 16 and no
                // Label gives a label at (110, 58) reading Ø16.
                BarLabels = bars
                    .Select(b => new BarLabelData(
                        X: b.X + b.Diameter / 2 + 2,
                        Y: b.Y + b.Diameter / 2,
                        Text: b.Label ?? $"Ø{b.Diameter:0}"))
                    .ToList();
            }
        }

        public void UpdateStirrup(StirrupDisplayData stirrup)
        {
            _stirrup = stirrup;
            Rebuild();
        }

        public void UpdateStrands(IReadOnlyList<StrandDisplayData> strands)
        {
            _strands = strands;
            Rebuild();
        }

        public void UpdatePieces(IReadOnlyList<SectionOutlineInput.Polygon> pieces)
        {
            _pieces = pieces;
            Rebuild();
        }

        public void UpdateDucts(IReadOnlyList<DuctDisplayData> ducts)
        {
            _ducts = ducts;
            Rebuild();
        }

        /// <summary>
        /// Visibility and distance are stored together so one Rebuild sees a consistent pair.
        /// </summary>
        public void UpdateCoverLines(bool show, double coverDistance)
        {
            _showCoverLines = show;
            _coverDistance = coverDistance;
            Rebuild();
        }

        public void UpdateRefusedBoundaries(IReadOnlyList<RefusedBoundary> refusals)
        {
            _refusedInput = refusals;
            Rebuild();
        }

        private void Rebuild()
        {
            // Clearing first removes figures left over from the previous section before anything
            // else is drawn.
            if (_currentGeometry is null)
            {
                Clear();
                // No section, but refusal boundaries may still be drawn on an otherwise empty canvas.
                if (_refusedInput.Count > 0)
                {
                    // Refusals are rendered from an otherwise empty input, so only the refusal
                    // layers of that model are applied.
                    ApplyRefusals(SectionRenderer.Build(SectionRenderInput.Empty with { RefusedBoundaries = _refusedInput }));
                }

                return;
            }

            // Only I-girder, hollow-core and custom-outline states produce a render outline here;
            // every other kind yields null, which also disables the split-piece path below.
            CPGeom? originalGeom = _currentGeometry switch
            {
                RectangularGeometryState _ => null,
                CircularGeometryState _ => null,
                TSectionGeometryState _ => null,
                InvertedTGeometryState _ => null,
                SlabStripGeometryState _ => null,
                IGirderGeometryState _ or HollowCoreGeometryState _ or CustomOutlineGeometryState _
                    => SectionGeometryBuilder.BuildRenderOutline(_currentGeometry),
                _ => null,
            };
            // With pieces and an outline, the frame holds the pieces placed in the outline's
            // frame; otherwise it comes from the geometry state alone.
            SectionOutlineInput frame = _pieces.Count > 0 && originalGeom is not null
                ? SectionRenderInputFactory.PiecesInFrameOf(_pieces, originalGeom)
                : SectionRenderInputFactory.OutlineFromGeometryState(
                    _currentGeometry, true, originalGeom);

            IReadOnlyList<RenderBar> primaryRenderBars = SectionRenderInputFactory.ToRenderBars(_primaryBars);
            IReadOnlyList<RenderBar> existingRenderBars = SectionRenderInputFactory.ToRenderBars(_existingBars);
            IReadOnlyList<RenderBar> collidingRenderBars = SectionRenderInputFactory.ToRenderBars(_collidingBars);
            // Slab layers are always empty here.
            IReadOnlyList<SlabRenderLayer> layers = Array.Empty<SlabRenderLayer>(); // Slab layers do not currently have a plumbed UI data source in SectionPreview
            // The stirrup input takes the raw primary bars and the current geometry, not the
            // converted render bars.
            StirrupRenderInput stirrupRenderInput = SectionRenderInputFactory.ToStirrupRenderInput(_stirrup, _currentGeometry, _primaryBars);
            IReadOnlyList<StrandPlacement> strandPlacements = SectionRenderInputFactory.ToStrandPlacements(_strands);

            // The diameter is taken from the first duct only; with no ducts it is zero.
            double ductDiameterWorld = _ducts.Count > 0 ? _ducts[0].Diameter : 0;

            // Bar labels are disabled in the renderer because the view model supplies BarLabels
            // separately.
            SectionRenderModel model = SectionRenderer.Build(new SectionRenderInput(
                Outline: frame,
                Bars: primaryRenderBars,
                GhostBars: existingRenderBars,
                CollidingBars: collidingRenderBars,
                SlabLayers: layers,
                Stirrup: stirrupRenderInput,
                Strands: strandPlacements,
                DuctDiameter: ductDiameterWorld,
                CoverDistance: _showCoverLines ? _coverDistance : null,
                ShowBarLabels: false,
                RefusedBoundaries: _refusedInput,
                Topping: SectionRenderInputFactory.ToppingOf(_currentGeometry)));
            // The cut-away silhouette is derived from the non-split outline while
            // bars remain positioned inside the split pieces themselves.
            SectionLayer? cutAwaySilhouette = _pieces.Count > 0 && originalGeom is not null
                ? SectionRenderer.Build(SectionRenderInput.Empty with
                {
                    Outline = SectionRenderInputFactory.OutlineFromGeometryState(
                        _currentGeometry, true, originalGeom),
                }).Outline
                : null;
            // The cut-away geometry is null unless split pieces are in use, so the view draws no
            // silhouette for whole sections.
            CutAwayGeometry = cutAwaySilhouette is null ? null : SectionFigureGeometry.ToGeometry(cutAwaySilhouette);
            SectionPath = SectionFigureGeometry.ToGeometry(model.Outline);
            ToppingGeometry = SectionFigureGeometry.ToGeometry(model.Topping);
            SlabClipEdgeGeometry = SectionFigureGeometry.ToGeometry(model.SlabClipEdges);
            // Primary bars and topping mesh share one geometry and therefore one stroke thickness.
            IEnumerable<BarVisual> barGrid = model.PrimaryBars.Concat(model.ToppingMesh);
            BarGeometry = SectionFigureGeometry.ToGeometry(barGrid.ToArray());
            ExistingBarGeometry = SectionFigureGeometry.ToGeometry(model.GhostBars);
            CollidingBarGeometry = SectionFigureGeometry.ToGeometry(model.CollidingBars);
            StirrupGeometry = SectionFigureGeometry.ToGeometry(model.Stirrup);
            StrandGeometry = SectionFigureGeometry.ToGeometry(model.Strands);
            DuctGeometry = SectionFigureGeometry.ToGeometry(model.Ducts);
            CoverLineGeometry = SectionFigureGeometry.ToGeometry(model.CoverLines);
            double? stirrupPen = model.Stirrup.Stroke.WorldThickness;
            // When the stirrup stroke gives no thickness, the previous value is kept rather than
            // reset to the base.
            StirrupStrokeThickness = stirrupPen ?? StirrupStrokeThickness;
            ApplyRefusals(model);
        }

        /// <summary>
        /// Sets the refusal visuals and splits their paths by IsHighlighted into two geometries, so
        /// each boundary lands in exactly one of them and can be drawn at its own thickness (1.5 or
        /// 2.5 by default).
        /// </summary>
        private void ApplyRefusals(SectionRenderModel model)
        {
            Refusals = model.RefusedBoundaries;
            // Normal and highlighted refusals are separate geometries.
            List<SectionFigure> refusalFigures = new List<SectionFigure>();
            refusalFigures.AddRange(model.RefusedBoundaries.Where(r => !r.IsHighlighted).Select(r => r.Path));
            RefusalGeometry = SectionFigureGeometry.ToGeometry(refusalFigures);

            List<SectionFigure> highlightedRefusalFigures = new List<SectionFigure>();
            highlightedRefusalFigures.AddRange(model.RefusedBoundaries.Where(r => r.IsHighlighted).Select(r => r.Path));
            HighlightedRefusalGeometry = SectionFigureGeometry.ToGeometry(highlightedRefusalFigures);
        }

        /// <summary>
        /// Resets figures, labels and refusals only; canvas size, bounds, thicknesses and stored
        /// inputs stay, so a later section is rebuilt with the inputs already stored.
        /// </summary>
        private void Clear()
        {
            SectionPath = null;
            ToppingGeometry = null;
            CutAwayGeometry = null;
            SlabClipEdgeGeometry = null;
            BarGeometry = null;
            ExistingBarGeometry = null;
            CollidingBarGeometry = null;
            StirrupGeometry = null;
            StrandGeometry = null;
            DuctGeometry = null;
            CoverLineGeometry = null;
            BarLabels = Array.Empty<BarLabelData>();
            RefusalGeometry = null;
            HighlightedRefusalGeometry = null;
            Refusals = Array.Empty<RefusedBoundaryVisual>();
        }
    }
}
