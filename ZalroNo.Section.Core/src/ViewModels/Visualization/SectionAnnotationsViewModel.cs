using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>
/// Drives the section canvas annotations: the section origin axes, the centroid markers and the
/// dimension lines along the faces of the drawn section. The dimensions are document-space lines
/// whose extension lines follow the section.
/// </summary>
public sealed partial class SectionAnnotationsViewModel : ReactiveObject, IDisposable
{
    // Below this document-space gap the two markers read as one, so the elastic-centroid marker is
    // hidden while the geometric-centroid cross shows.
    private const double CoincidentCentroidToleranceMm = 0.1;

    private readonly CompositeDisposable _subscriptions = new();

    private readonly SectionViewportViewModel _viewport;
    /// <summary>
    /// Empty until SetSection. SetAnalysedSection clears the elastic centroid while it is empty.
    /// </summary>
    private Rect2D _sectionBounds = Rect2D.Empty;
    /// <summary>
    /// Empty until SetSection, so both void tests report false before then.
    /// </summary>
    private IReadOnlyList<IReadOnlyList<Point2D>> _voids = [];

    /// <summary>
    /// When <c>true</c>, draws the section's width, height, core diameter, core pitch and, for an
    /// I-shape, the flange thickness and web width. On by default.
    /// </summary>
    [Reactive] private bool _showSectionDimensions = true;

    /// <summary>
    /// When <c>true</c>, draws the geometric centroid of the section as a cross, together with its
    /// distances to the top and bottom faces. Off by default.
    /// </summary>
    [Reactive] private bool _showCentroid;

    /// <summary>
    /// When <c>true</c>, draws the marker at the elastic centroid of the analysed section, together
    /// with its distances to the top and bottom faces. Off by default.
    /// </summary>
    [Reactive] private bool _showElasticCentroid;

    /// <summary>
    /// When <c>true</c>, draws the coordinate axes through the section origin — the horizontal X and
    /// vertical Y lines crossing at the origin. Off by default; the origin marker itself always shows.
    /// </summary>
    [Reactive] private bool _showOriginAxes;

    /// <summary>X of the section origin relative to the section's top-left corner; updated whenever the section is set.</summary>
    [Reactive] private double _originX;

    /// <summary>Y of the section origin relative to the section's top-left corner; updated whenever the section is set.</summary>
    [Reactive] private double _originY;

    /// <summary>X of the geometric-centroid cross's middle relative to the section's top-left corner; updated whenever the section is set.</summary>
    [Reactive] private double _centroidX;

    /// <summary>Y of the geometric-centroid cross's middle relative to the section's top-left corner; updated whenever the section is set.</summary>
    [Reactive] private double _centroidY;

    /// <summary>
    /// The elastic centroid of the analysed section, in canvas coordinates (millimetres, relative to the
    /// section's top-left corner), or <see langword="null"/> when there is no analysed section or the
    /// section bounds are not known yet.
    /// </summary>
    [Reactive] private Point2D? _elasticCentroid;

    /// <summary>
    /// True when the elastic-centroid marker is shown and known, and either the geometric-centroid
    /// cross is hidden or the two are far enough apart not to overlap.
    /// </summary>
    public bool ShowElasticCentroidMarker =>
        ShowElasticCentroid
        && ElasticCentroid is { } ec
        && (!ShowCentroid || Math.Sqrt(Sq(ec.X - CentroidX) + Sq(ec.Y - CentroidY)) > CoincidentCentroidToleranceMm);

    /// <summary>
    /// Squared distance terms for the centroid gap in ShowElasticCentroidMarker.
    /// </summary>
    private static double Sq(double v) => v * v;

    /// <summary>The dimension line for the elastic centroid distance from the top face; <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _centroidTopDimensionLine;

    /// <summary>The dimension line for the elastic centroid distance to the bottom face; <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _centroidBottomDimensionLine;

    /// <summary>The dimension line for the geometric centroid distance from the top face (depth to centroid); <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _cgTopDimensionLine;

    /// <summary>The dimension line for the geometric centroid distance to the bottom face (depth beneath centroid); <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _cgBottomDimensionLine;

    /// <summary>The dimension line for the section width; <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _widthDimensionLine;

    /// <summary>The dimension line for the section height; <see langword="null"/> when the section has no size.</summary>
    [Reactive] private DimensionLineData? _heightDimensionLine;

    /// <summary>The dimension line for the core diameter; <see langword="null"/> when the section has no cores.</summary>
    [Reactive] private DimensionLineData? _coreDiameterDimensionLine;

    /// <summary>The dimension line for the core pitch; <see langword="null"/> when the section has no pitched cores.</summary>
    [Reactive] private DimensionLineData? _corePitchDimensionLine;

    /// <summary>The dimension line for the I-shape flange thickness; <see langword="null"/> when there is no flange and web.</summary>
    [Reactive] private DimensionLineData? _flangeThicknessDimensionLine;

    /// <summary>The dimension line for the I-shape web width; <see langword="null"/> when there is no flange and web.</summary>
    [Reactive] private DimensionLineData? _webWidthDimensionLine;

    /// <summary>
    /// None until SetCores, so the core lines stay null before then.
    /// </summary>
    private HollowCoreCoreDimensions _cores = HollowCoreCoreDimensions.None;

    // The composition's far extent, so a part left hanging clear of the section's end steers the height
    // dimension to the opposite face.
    private Rect2D _drawnPieces = Rect2D.Empty;
    /// <summary>
    /// Null means no flange and web. Width then runs along y = 0, and the flange-and-web lines are
    /// cleared.
    /// </summary>
    private FlangeAndWebDimensions? _flangeAndWeb;

    /// <summary>
    /// The dimension lines currently drawn for the shown toggles. Concatenates all feeds rather than
    /// letting one overwrite another; the result is array-backed, so the canvas sees a plain list.
    /// </summary>
    public IReadOnlyList<DimensionLineData> DrawnDimensions =>
        [..(ShowSectionDimensions ? new DimensionLineData?[] { WidthDimensionLine, HeightDimensionLine, CoreDiameterDimensionLine, CorePitchDimensionLine, FlangeThicknessDimensionLine, WebWidthDimensionLine } : Array.Empty<DimensionLineData?>()).OfType<DimensionLineData>()
            .Concat((ShowElasticCentroid ? new DimensionLineData?[] { CentroidTopDimensionLine, CentroidBottomDimensionLine } : Array.Empty<DimensionLineData?>()).OfType<DimensionLineData>())
            .Concat((ShowCentroid ? new DimensionLineData?[] { CgTopDimensionLine, CgBottomDimensionLine } : Array.Empty<DimensionLineData?>()).OfType<DimensionLineData>())];

    /// <summary>Whether the point of the drawn centroid sits inside a drawn void — see <see cref="VoidHitTest"/>.</summary>
    public bool CentroidOverVoid => VoidHitTest.IsOverVoid(new Point2D(CentroidX + _sectionBounds.X, CentroidY + _sectionBounds.Y), _voids);

    /// <summary>Whether the elastic centroid's point sits inside a drawn void; <see langword="false"/> when there is no elastic centroid.</summary>
    public bool ElasticCentroidOverVoid => ElasticCentroid is { } ec && VoidHitTest.IsOverVoid(new Point2D(ec.X + _sectionBounds.X, ec.Y + _sectionBounds.Y), _voids);

    /// <summary>
    /// Creates the view model. <paramref name="viewport"/> is held as read-only state: the dimensions
    /// are rebuilt whenever its zoom level or content bounds change.
    /// </summary>
    public SectionAnnotationsViewModel(SectionViewportViewModel viewport)
    {
        // The viewport is only read and observed. Dispose releases the subscriptions and leaves
        // the viewport alone.
        _viewport = viewport;

        // Shared by three pipelines, and each Subscribe makes its own subscription to the
        // viewport.
        IObservable<Unit> viewChanged = viewport.WhenAnyValue(v => v.ZoomLevel, v => v.ContentBounds)
            .Select(_ => Unit.Default);

        // Rebuilds the section dimensions when their toggle, the view or either centroid toggle
        // changes. The centroid toggles matter because they set how many staggers the left-face
        // height and flange-thickness lines take. Skip(1) drops the current-value emission
        // WhenAnyValue makes on subscribe, since the ShowSectionDimensions feed already triggers
        // that first build. While the toggle is off nothing rebuilds, and DrawnDimensions leaves
        // the old lines out.
        this.WhenAnyValue(x => x.ShowSectionDimensions)
            .Select(_ => Unit.Default)
            .Merge(this.WhenAnyValue(x => x.ShowCentroid, x => x.ShowElasticCentroid).Skip(1)
                .Select(_ => Unit.Default))
            .Merge(viewChanged)
            .Where(_ => ShowSectionDimensions)
            .Subscribe(_ => UpdateSectionDimensions())
            .DisposeWith(_subscriptions);

        // ShowElasticCentroidMarker is computed, so it must be raised for every value it reads.
        this.WhenAnyValue(x => x.ShowElasticCentroid, x => x.ShowCentroid,
                x => x.CentroidX, x => x.CentroidY, x => x.ElasticCentroid)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ShowElasticCentroidMarker)))
            .DisposeWith(_subscriptions);

        // CentroidOverVoid is computed from the centroid, so its change is raised here. Void
        // changes are raised in SetSection.
        this.WhenAnyValue(x => x.CentroidX, x => x.CentroidY)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CentroidOverVoid)))
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.ElasticCentroid)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ElasticCentroidOverVoid)))
            .DisposeWith(_subscriptions);

        // CentroidX and CentroidY are watched as well as ElasticCentroid because
        // ShowElasticCentroidMarker decides which centroid's height the lines measure from.
        // ShowCentroid is watched because it sets the stagger.
        this.WhenAnyValue(x => x.ShowElasticCentroid, x => x.ShowCentroid, x => x.CentroidX, x => x.CentroidY, x => x.ElasticCentroid)
            .Select(_ => Unit.Default)
            .Merge(viewChanged)
            .Where(_ => ShowElasticCentroid)
            .Subscribe(_ => UpdateEcDimensions())
            .DisposeWith(_subscriptions);

        // Only CentroidY is watched, because these lines sit at x = 0 and never read CentroidX.
        this.WhenAnyValue(x => x.ShowCentroid, x => x.CentroidY)
            .Select(_ => Unit.Default)
            .Merge(viewChanged)
            .Where(_ => ShowCentroid)
            .Subscribe(_ => UpdateCgDimensions())
            .DisposeWith(_subscriptions);

        // DrawnDimensions is computed, so every input it reads must raise its change: the three
        // toggles and all ten lines. They are split over several WhenAnyValue calls and merged.
        Observable.Merge(
            this.WhenAnyValue(x => x.ShowSectionDimensions, x => x.ShowElasticCentroid, x => x.ShowCentroid)
                .Select(_ => Unit.Default),
            this.WhenAnyValue(
                    x => x.WidthDimensionLine, x => x.HeightDimensionLine,
                    x => x.CoreDiameterDimensionLine, x => x.CorePitchDimensionLine)
                .Select(_ => Unit.Default),
            this.WhenAnyValue(x => x.FlangeThicknessDimensionLine, x => x.WebWidthDimensionLine)
                .Select(_ => Unit.Default),
            this.WhenAnyValue(
                    x => x.CentroidTopDimensionLine, x => x.CentroidBottomDimensionLine,
                    x => x.CgTopDimensionLine, x => x.CgBottomDimensionLine)
                .Select(_ => Unit.Default))
            .Subscribe(_ => this.RaisePropertyChanged(nameof(DrawnDimensions)))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Sets the section the overlays are measured against. <paramref name="sectionBounds"/> is the
    /// section's document-space bounds (the centroid is expressed relative to its origin), and
    /// <paramref name="geometricCentroid"/> is the section's geometric centroid in document space.
    /// </summary>
    /// <param name="sectionBounds">The section's document-space bounds.</param>
    /// <param name="geometricCentroid">The section's geometric centroid in document space.</param>
    /// <param name="voids">The section's void loops in document space — empty when it has none. Not drawn here;
    /// kept only to tell whether a centroid sits in a void (see <see cref="CentroidOverVoid"/> and
    /// <see cref="ElasticCentroidOverVoid"/>).</param>
    public void SetSection(
        Rect2D sectionBounds,
        Point2D geometricCentroid,
        IReadOnlyList<IReadOnlyList<Point2D>> voids)
    {
        _sectionBounds = sectionBounds;
        _voids = voids;
        // The origin is the section's corner negated. For example, bounds at (-300, -100) put the
        // origin at (300, 100), and a geometric centroid at (0, 50) lands at (300, 150).
        OriginX = -sectionBounds.X;
        OriginY = -sectionBounds.Y;
        CentroidX = geometricCentroid.X - sectionBounds.X;
        CentroidY = geometricCentroid.Y - sectionBounds.Y;
        // Raised explicitly because the voids may change while the centroid coordinates stay
        // equal, and WhenAnyValue would then not fire.
        this.RaisePropertyChanged(nameof(CentroidOverVoid));
        this.RaisePropertyChanged(nameof(ElasticCentroidOverVoid));
    }

    /// <summary>
    /// Publishes the analysed section's elastic centroid (<see cref="ConcreteSection.ElasticCentroid"/>),
    /// expressed relative to the drawn section's top-left corner once the section's document-space
    /// bounds are known; resets it on a <see langword="null"/> section or while the bounds are empty.
    /// </summary>
    public void SetAnalysedSection(ConcreteSection? section)
    {
        // SetSection must come first. While _sectionBounds is still empty the elastic centroid is
        // cleared. A later SetSection does not recompute it, so this must be called again after
        // the bounds change.
        if (section is null || _sectionBounds.IsEmpty)
        {
            ElasticCentroid = null;
            return;
        }

        var ec = section.ElasticCentroid;
        // Moves the centroid from document space to the section's corner. For example, an elastic
        // centroid at X = 0 mm with bounds X = -300 gives 300.
        ElasticCentroid = new Point2D(ec.X.Millimeters - _sectionBounds.X,
            ec.Y.Millimeters - _sectionBounds.Y);
    }

    /// <summary>
    /// Builds the dimension lines measuring from the elastic centroid's height to the top and bottom
    /// faces for the current view. With no content bounds both are cleared. The lines are staggered
    /// away from the face only while the geometric-centroid dimensions are shown too.
    /// </summary>
    private void UpdateEcDimensions()
    {
        // These lines are measured against the viewport's content bounds, not _sectionBounds. With
        // none, both are cleared.
        Rect2D bounds = _viewport.ContentBounds;
        if (bounds.IsEmpty)
        {
            CentroidTopDimensionLine = null;
            CentroidBottomDimensionLine = null;
            return;
        }

        // While its own marker is drawn the dimensions measure from the elastic centroid; otherwise
        // they measure from the geometric cross it coincides with.
        double cy = ShowElasticCentroidMarker ? ElasticCentroid!.Value.Y : CentroidY;
        double height = bounds.Height;
        const double cx = 0.0;
        // Faces sit at y = 0 and y = height of the content bounds, and cy shares that origin. For
        // example, height 400 and cy 150 give 250 to the top and 150 to the bottom. The "0.#"
        // label keeps at most one decimal and drops a trailing zero, so 150.0 reads "150" and
        // 150.44 reads "150.4".
        double topValue = height - cy;
        double bottomValue = cy;
        // This is the same maximum dimension the section lines use, so the centroid lines take the
        // same threshold and stagger size.
        double pairedMaxDim = Math.Max(bounds.Width, bounds.Height);

        // Staggered from the face only while both centroid pairs are drawn, so they do not overlap.
        double stagger = ShowCentroid
            ? DimensionLineConstants.CalculateCentroidStagger(pairedMaxDim)
            : 0.0;

        CentroidTopDimensionLine = DimensionLineCalculator.Create(
            new Point2D(cx, height), new Point2D(cx, cy),
            _viewport.ZoomLevel,
            $"{topValue:0.#} mm", pairedMaxDim,
            DimensionSide.Right,
            additionalOffset: stagger);
        CentroidBottomDimensionLine = DimensionLineCalculator.Create(
            new Point2D(cx, cy), new Point2D(cx, 0.0),
            _viewport.ZoomLevel,
            $"{bottomValue:0.#} mm", pairedMaxDim,
            DimensionSide.Right,
            additionalOffset: stagger);
    }

    /// <summary>
    /// Builds the dimension lines measuring from the geometric centroid's height to the top and bottom
    /// faces for the current view. With no content bounds both are cleared. The value shows the
    /// centroid's distance to each face; the lines hug the face.
    /// </summary>
    private void UpdateCgDimensions()
    {
        Rect2D bounds = _viewport.ContentBounds;
        if (bounds.IsEmpty)
        {
            CgTopDimensionLine = null;
            CgBottomDimensionLine = null;
            return;
        }

        double height = bounds.Height;
        const double cx = 0.0;
        double topValue = height - CentroidY;
        double bottomValue = CentroidY;
        double dimThreshold = Math.Max(bounds.Width, bounds.Height);

        // Offset 0 keeps these lines on the face. The elastic-centroid lines stagger past them
        // while both are shown.
        CgTopDimensionLine = DimensionLineCalculator.Create(
            new Point2D(cx, height), new Point2D(cx, CentroidY),
            _viewport.ZoomLevel,
            $"{topValue:0.#} mm", dimThreshold,
            DimensionSide.Right,
            additionalOffset: 0.0);
        CgBottomDimensionLine = DimensionLineCalculator.Create(
            new Point2D(cx, CentroidY), new Point2D(cx, 0.0),
            _viewport.ZoomLevel,
            $"{bottomValue:0.#} mm", dimThreshold,
            DimensionSide.Right,
            additionalOffset: 0.0);
    }

    /// <summary>
    /// Sets the core crossings the section's core diameter and pitch dimensions are measured over.
    /// Live: if the section dimensions are currently shown, the core dimensions update immediately.
    /// </summary>
    public void SetCores(HollowCoreCoreDimensions cores)
    {
        // Null is rejected. Pass HollowCoreCoreDimensions.None for a section without cores.
        ArgumentNullException.ThrowIfNull(cores);
        _cores = cores;
        if (ShowSectionDimensions)
        {
            UpdateSectionDimensions();
        }
    }

    /// <summary>
    /// Sets the flange and web dimensions for an I-shaped cross-section, which drives the
    /// thickness and web-width dimension lines. Pass <see langword="null"/> when the section has
    /// no flange and web. Live: if the section dimensions are currently shown, the
    /// dimension lines update immediately.
    /// </summary>
    public void SetFlangeAndWeb(FlangeAndWebDimensions? flangeAndWeb)
    {
        // Null is accepted and clears both flange-and-web lines on the next rebuild.
        _flangeAndWeb = flangeAndWeb;
        if (ShowSectionDimensions)
        {
            UpdateSectionDimensions();
        }
    }

    /// <summary>
    /// Builds the section dimension lines — width, height, core diameter and pitch, flange thickness
    /// and web width — for the current view, each labelled with its value in millimetres. When the
    /// section has no size all lines are cleared.
    /// </summary>
    private void UpdateSectionDimensions()
    {
        Rect2D bounds = _viewport.ContentBounds;
        if (bounds.IsEmpty)
        {
            WidthDimensionLine = null;
            HeightDimensionLine = null;
            CoreDiameterDimensionLine = null;
            CorePitchDimensionLine = null;
            FlangeThicknessDimensionLine = null;
            WebWidthDimensionLine = null;
            return;
        }

        // Calculate the maximum bounding rectangle dimension of all lines annotated on the Section tab
        double sectionMaxDim = Math.Max(bounds.Width, bounds.Height);

        // The centroid stagger follows the same maximum dimension for every side and line.
        double stagger = DimensionLineConstants.CalculateCentroidStagger(sectionMaxDim);

        // A composition part hanging past the section's right end steers the height dimension to the left face.
        bool heightOnTheLeft = PiecesReachOnlyPastTheRightFace(bounds);

        UpdateCoreDimensions(bounds, sectionMaxDim);

        // Flange and web: thickness and web width, on top of the overall width and height.
        UpdateFlangeAndWebDimensions(bounds, sectionMaxDim, stagger, heightOnTheLeft);

        // Width: along the y = 0 edge, or along the opposite edge for a flange-and-web section.
        WidthDimensionLine = _flangeAndWeb is null
            ? DimensionLineCalculator.Create(new Point2D(bounds.Width, 0.0), new Point2D(0.0, 0.0),
                _viewport.ZoomLevel, $"{bounds.Width:F0} mm", sectionMaxDim,
                DimensionSide.Left,
                additionalOffset: 0.0)
            : DimensionLineCalculator.Create(
                new Point2D(0.0, bounds.Height), new Point2D(bounds.Width, bounds.Height),
                _viewport.ZoomLevel, $"{bounds.Width:F0} mm", sectionMaxDim,
                DimensionSide.Left,
                additionalOffset: 0.0);

        // Height: along the right face by default, but steered to the left face while a part hangs
        // past the right end; there it is staggered clear of the centroid dimensions.
        HeightDimensionLine = heightOnTheLeft
            ? DimensionLineCalculator.Create(new Point2D(0.0, bounds.Height), new Point2D(0.0, 0.0),
                _viewport.ZoomLevel, $"{bounds.Height:F0} mm", sectionMaxDim,
                DimensionSide.Right,
                additionalOffset: CentroidDimensionsOnTheLeft() * DimensionLineConstants.CalculateCentroidStagger(sectionMaxDim))
            : DimensionLineCalculator.Create(
                new Point2D(bounds.Width, bounds.Height), new Point2D(bounds.Width, 0.0),
                _viewport.ZoomLevel, $"{bounds.Height:F0} mm", sectionMaxDim,
                DimensionSide.Left,
                additionalOffset: 0.0);
    }

    /// <summary>
    /// Builds the flange thickness and web width dimension lines for an I-shaped cross-section:
    /// the flange thickness along the left face, and the web width across the centred web.
    /// Cleared when there is no flange and web.
    /// </summary>
    private void UpdateFlangeAndWebDimensions(Rect2D bounds, double sectionMaxDim, double stagger,
        bool heightOnTheLeft)
    {
        if (_flangeAndWeb is not { } fw)
        {
            FlangeThicknessDimensionLine = null;
            WebWidthDimensionLine = null;
            return;
        }

        // The web is taken as centred. For example, height 600 and flange 150 give yFlangeTop 450.
        // Width 1200 and web 200 put the web at x = 500 to 700.
        double yFlangeTop = bounds.Height - fw.FlangeThickness_mm;
        double xLeftWeb = (bounds.Width - fw.WebWidth_mm) / 2.0;
        double xRightWeb = xLeftWeb + fw.WebWidth_mm;

        // Web width: the single bottom line (read right to left), over the web's own section.
        WebWidthDimensionLine = DimensionLineCalculator.Create(
            new Point2D(xRightWeb, 0.0), new Point2D(xLeftWeb, 0.0),
            _viewport.ZoomLevel, $"{fw.WebWidth_mm:F0} mm", sectionMaxDim,
            DimensionSide.Left,
            additionalOffset: 0.0);

        // Flange thickness: along the left face, staggered past the centroid dimensions and,
        // while the height dimension is on the left too, past that as well.
        FlangeThicknessDimensionLine = DimensionLineCalculator.Create(
            new Point2D(0.0, bounds.Height), new Point2D(0.0, yFlangeTop),
            _viewport.ZoomLevel, $"{fw.FlangeThickness_mm:F0} mm", sectionMaxDim,
            DimensionSide.Right,
            additionalOffset: (CentroidDimensionsOnTheLeft() + (heightOnTheLeft ? 1 : 0)) * stagger);
    }

    /// <summary>
    /// Sets the composition's drawn extent — its far edges may reach past the section's envelope. Live: if
    /// the section dimensions are currently shown, the height dimension re-steers immediately.
    /// </summary>
    public void SetDrawnPieces(Rect2D drawnPieces)
    {
        _drawnPieces = drawnPieces;
        if (ShowSectionDimensions)
        {
            UpdateSectionDimensions();
        }
    }

    /// <summary>
    /// Whether a part of the composition hangs past the section's right end while the drawn extent
    /// does not start left of the section.
    /// </summary>
    private bool PiecesReachOnlyPastTheRightFace(Rect2D bounds) =>
        !_drawnPieces.IsEmpty
        && _drawnPieces.X + _drawnPieces.Width > bounds.Width
        && _drawnPieces.X >= 0;

    /// <summary>
    /// How many of the centroid distances — geometric and elastic — are drawn along the left
    /// face: two when both are shown, else one or none. One centroid stagger is reserved per
    /// present member.
    /// </summary>
    private int CentroidDimensionsOnTheLeft() =>
        (ShowCentroid ? 1 : 0) + (ShowElasticCentroid ? 1 : 0);

    /// <summary>
    /// Lays the core diameter and pitch dimension lines over the current core crossings.
    /// Either is cleared when there is no such crossing.
    /// </summary>
    private void UpdateCoreDimensions(Rect2D bounds, double sectionMaxDim)
    {
        // Spans the core's centre ± half its diameter. For example, centre X 300 and Ø200 give 200
        // to 400. CreateThrough takes no threshold or side.
        CoreDiameterDimensionLine = _cores.Diameter is { } diameter
            ? DimensionLineCalculator.CreateThrough(
                new Point2D(diameter.CenterX_mm - diameter.Diameter_mm / 2.0, diameter.CenterY_mm),
                new Point2D(diameter.CenterX_mm + diameter.Diameter_mm / 2.0, diameter.CenterY_mm),
                _viewport.ZoomLevel,
                $"Ø{diameter.Diameter_mm:F0} mm")
            : null;

        // The offset is the distance from the core row to the y = height edge. For example, height
        // 400 and centre Y 150 give 250.
        CorePitchDimensionLine = _cores.Pitch is { } pitch
            ? DimensionLineCalculator.Create(
                new Point2D(pitch.LeftCenterX_mm, pitch.CenterY_mm),
                new Point2D(pitch.RightCenterX_mm, pitch.CenterY_mm),
                _viewport.ZoomLevel,
                $"c/c {pitch.Pitch_mm:F0} mm", sectionMaxDim,
                DimensionSide.Left,
                additionalOffset: bounds.Height - pitch.CenterY_mm)
            : null;
    }

    /// <summary>Releases the subscriptions.</summary>
    public void Dispose() => _subscriptions.Dispose();
}
