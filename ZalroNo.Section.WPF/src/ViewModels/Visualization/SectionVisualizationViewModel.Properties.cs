using System;
using System.Windows.Media;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.UI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UnitsNet;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

using Geometry = System.Windows.Media.Geometry;

/// <summary>
/// ViewModel for the section visualization UI (2D drawing and 3D model). Sole owner of
/// Stage B: it subscribes to the queue-emitted <see cref="SectionVisualizationService.StageBReady"/>
/// and folds geometry, 3D, and the drawings overlay in via the single dispatcher boundary.
/// </summary>
public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// Folds a strain-force pass result into the presenter state — the
    /// State-yielding pass unwraps to the shapes; <see cref="StrainForcePass.Hold"/>
    /// ghosts the diagram without touching the shapes.
    /// </summary>
    /// <remarks>
    /// Discriminating on the closed pass union, then on the diagram-state level — never on
    /// the legacy strain/force pair — keeps this fold mechanically total.
    /// </remarks>
    private void ApplyStrainForceResult(StrainForcePass pass)
    {
        // A Hold pass only dims the diagram. State, the drawn stage and the capacity forces keep
        // their last settled values, so the previous result stays on screen but ghosted until the
        // next Settled pass arrives.
        if (pass is StrainForcePass.Hold)
        {
            StrainForceDiagram.IsDiagramGhosted = true;
            return;
        }

        // Any pass that is neither Hold nor Settled returns here. It changes neither the ghost
        // flag nor the state.
        if (pass is not StrainForcePass.Settled settled) return;

        // The ghost flag is cleared on every settled pass, whatever its state. A Settled pass that
        // follows a Hold is therefore shown at full weight again, even when it is Withheld or
        // AwaitingInput.
        StrainForceDiagram.IsDiagramGhosted = false;
        // State is assigned before the switch and for every settled state, including any state the
        // switch does not list. A state with no case below updates the diagram state but leaves
        // DrawnState as it was.
        StrainForceDiagram.State = settled.State;
        switch (settled.State)
        {
            case StrainForceDiagramState.Drawn drawn:
                // The stage and the capacity are applied together from one settled pass, so the
                // drawn stage and the capacity forces always come from the same result.
                DrawnState.ApplyDrawnState(drawn.Stage, settled.Capacity);
                break;
            case StrainForceDiagramState.Withheld:
            case StrainForceDiagramState.AwaitingInput:
                // Passing a null capacity clears the capacity forces. Without this, forces from an
                // earlier Drawn pass would remain beside the withheld or awaiting-input placard.
                DrawnState.ApplyCapacityForces(capacity: null);
                break;
        }
    }

    /// <summary>
    /// Raised once when this view model is disposed.
    /// </summary>
    public event EventHandler? Disposed;

    /// <summary>
    /// Raises <see cref="Disposed"/>, then releases the viewport, the strain-force diagram
    /// and the subscriptions this ViewModel set up. Idempotent — safe to call more than once.
    /// </summary>
    public void Dispose()
    {
        // Repeat calls return here, so the event below is raised at most once and each resource is
        // released once.
        if (_disposed) return;

        // The event is raised before the flag is set and before anything is released. Handlers
        // therefore still see a live viewport and diagram while they run.
        Disposed?.Invoke(this, EventArgs.Empty);
        // The flag is set before the releases below. A second call returns at the guard even if
        // one of those releases throws, so that release is not attempted again.
        _disposed = true;

        Viewport.Dispose();
        StrainForceDiagram.Dispose();
        _subscriptions.Dispose();
    }


    /// <summary>
    /// The generator exposes this as a read-only IsReinforcementPageActive backed by an observable
    /// helper. Its value can only come from the observable it is bound to, not from direct
    /// assignment.
    /// </summary>
    [ObservableAsProperty]
    private bool _isReinforcementPageActive;

    /// <summary>
    /// <c>True</c> while a strain-force analysis is currently in flight — drives the
    /// body's progress overlay.
    /// </summary>
    [ObservableAsProperty]
    private bool _isInFlight;

    /// <summary>
    /// Plain-language breakdown of the load path the flexural-capacity result traversed,
    /// rendered in a Diagram Body tooltip. Exposed as a bindable property
    /// in lieu of a direct service read.
    /// </summary>
    [ObservableAsProperty]
    private string _ulsLoadPathSummary = string.Empty;

    /// <summary>
    /// Whether the force arrows are shown on the drawing.
    /// </summary>
    [ObservableAsProperty]
    private bool _showForceArrows;

    /// <summary>
    /// The resolved force arrows as a render model, replacing the flat force doubles so the
    /// body and tooltip can each subscribe to what they consume.
    /// </summary>
    [ObservableAsProperty]
    private ForceArrowsRenderModel _forceArrows = ForceArrowsRenderModel.Empty;



    /// <summary>
    /// No load case has been resolved from the selected combination.
    /// </summary>
    [ObservableAsProperty]
    private bool _noLoadCaseSelected;

    /// <summary>
    /// The empty-state message for the compression-zone / flexure withheld placard — the
    /// single authored source of "this can't render yet".
    /// </summary>
    [ObservableAsProperty]
    private string _compressionEmptyStateMessage = string.Empty;

    /// <summary>
    /// At least one load case has been drawn on the current Stage B geometry. The compression
    /// zone overlay and flexure axis markers key on this.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasLoadCases;

    /// <summary>
    /// The load combination currently selected for the section;
    /// <c>null</c> when none of this section's cases pairs with the current document's
    /// combination.
    /// </summary>
    [ObservableAsProperty]
    private LoadCombinationState? _selectedLoadCase;

    /// <summary>
    /// Geometry the body renders for the section outline.
    /// </summary>
    [Reactive]
    private Geometry _sectionPath = new PathGeometry();

    /// <summary>
    /// Geometry of the slab topping fill — the section area between the cross-section outline
    /// and the top boundary with its bar voids subtracted.
    /// </summary>
    [Reactive]
    private Geometry _toppingGeometry = new PathGeometry();

    /// <summary>
    /// Geometry of the topping mesh interior. Rendered behind the region fills.
    /// </summary>
    [Reactive]
    private Geometry _toppingMeshGeometry = new PathGeometry();

    /// <summary>
    /// Bounds of the geometry the renderer actually drew (overlay line-weight inclusive).
    /// </summary>
    [Reactive]
    private Rect2D _drawnPiecesBounds;

    /// <summary>
    /// The slab topping strip's outer rim. Empty when no topping is exposed above the
    /// cross-section.
    /// </summary>
    [Reactive]
    private Geometry _slabStripEdgeGeometry = new PathGeometry();

    /// <summary>
    /// Geometry of the reinforcement bar ellipses behind the main render.
    /// </summary>
    [Reactive]
    private GeometryGroup _reinforcementGeometry = new();

    /// <summary>
    /// Geometry of the prestressed-strand bars drawn under the section outline. A separate
    /// group from <see cref="ReinforcementGeometry"/> mirroring <see cref="DuctGeometry"/>.
    /// </summary>
    [Reactive]
    private GeometryGroup _strandGeometry = new();

    /// <summary>
    /// Geometry of the post-tensioning sheath (duct) ellipses drawn under the section outline
    /// but above the reinforcement disks.
    /// </summary>
    [Reactive]
    private GeometryGroup _ductGeometry = new();

    /// <summary>
    /// Body text describing the prestressing strands. Mirrors
    /// <see cref="MeshInfo"/>/<see cref="StirrupInfo"/> for parity.
    /// </summary>
    [Reactive]
    private string _strandInfo = string.Empty;

    /// <summary>
    /// Width of the section drawing.
    /// </summary>
    [Reactive]
    private double _sectionWidth;

    /// <summary>
    /// Height of the section drawing.
    /// </summary>
    [Reactive]
    private double _sectionHeight;

    /// <summary>Body text describing the section's intrinsic geometric data (dimensions and area).</summary>
    [Reactive]
    private string _sectionInfo = string.Empty;

    /// <summary>
    /// Body text describing the reinforcement arrangement (rebar count by type, area), or
    /// "No reinforcement".
    /// </summary>
    [Reactive]
    private string _reinforcementInfo = string.Empty;

    /// <summary>
    /// Geometry of the shear-reinforcement group. Empty when the section has no stirrups.
    /// </summary>
    [Reactive]
    private Geometry _stirrupGeometry = new GeometryGroup();

    /// <summary>
    /// Body text describing the shear reinforcement (stirrup count by type and per-type
    /// spacing), or "No shear reinforcement".
    /// </summary>
    [Reactive]
    private string _stirrupInfo = string.Empty;

    /// <summary>
    /// Stroke thickness for the shear reinforcement.
    /// </summary>
    [Reactive]
    private double _stirrupStrokeThickness = 0.0;

    /// <summary>
    /// Outline thickness for the shear reinforcement.
    /// </summary>
    [Reactive]
    private double _stirrupOutlineThickness = 0.0;

    /// <summary>Body text describing the mesh.</summary>
    [Reactive]
    private string _meshInfo = "No mesh";

    /// <summary>
    /// The current drawn mesh-surface state, or <see cref="MeshSurfaceState.CleanSlate"/> with no mesh.
    /// </summary>
    [Reactive]
    private MeshSurfaceState _meshSurface = MeshSurfaceState.Ghost;

    /// <summary>
    /// Geometry of the mesh bar outlines — rendered separately so they can be styled as mesh
    /// without bleeding into the topping fill.
    /// </summary>
    [Reactive]
    private Geometry _meshBarOutlinesGeometry = Geometry.Empty;

    /// <summary>
    /// Geometry of the junction bar disks.
    /// </summary>
    [Reactive]
    private Geometry _junctionBarsGeometry = Geometry.Empty;

    /// <summary>
    /// Stroke thickness of the junction bars.
    /// </summary>
    [Reactive]
    private double _junctionBarsStrokeThickness;

    /// <summary>
    /// The junction bar outline thickness (absolute model units).
    /// </summary>
    [Reactive]
    private double _junctionBarsOutlineThickness;

    /// <summary>
    /// Body text describing the junction bars.
    /// </summary>
    [Reactive]
    private string _junctionBarsInfo = string.Empty;

    /// <summary>
    /// Whether the compression overlay is drawn ghosted.
    /// </summary>
    [Reactive]
    private bool _isCompressionGhosted = true;

    /// <summary>
    /// Index of the active tab in the Body Palette.
    /// </summary>
    [Reactive]
    private int _selectedTabIndex;

    /// <summary>
    /// Geometry of the mesh triangles.
    /// </summary>
    [Reactive]
    private Geometry _meshTriangleGeometry = Geometry.Empty;

    /// <summary>
    /// Geometry for the compression-zone filled region.
    /// </summary>
    [Reactive]
    private PathGeometry _compressionZoneGeometry = new();

    /// <summary>
    /// Geometry for the neutral-axis line in the compression-zone visualization.
    /// </summary>
    [Reactive]
    private Geometry _neutralAxisLine = Geometry.Empty;

    /// <summary>
    /// Geometry for the applied-moment reference line.
    /// </summary>
    [Reactive]
    private Geometry _appliedMomentAxisLine = Geometry.Empty;

    /// <summary>
    /// Toggle for the applied-moment reference line overlay. Orthogonal to
    /// <see cref="ShowCompressionZone"/>.
    /// </summary>
    [Reactive]
    private bool _showAppliedMomentAxis;

    /// <summary>
    /// Eligibility flag for the applied-moment axis toggle.
    /// </summary>
    [Reactive]
    private bool _canShowAppliedMomentAxis;

    /// <summary>
    /// Neutral-axis depth bound to the compression-zone slider.
    /// </summary>
    [Reactive]
    private Length _neutralAxisDepth;

    /// <summary>
    /// Neutral-axis angle bound to the compression-zone angle control.
    /// </summary>
    [Reactive]
    private Angle _neutralAxisAngle;

    /// <summary>
    /// Toggle for the compression-zone overlay geometry. When true,
    /// <see cref="CompressionZoneGeometry"/> renders behind the section/reinforcement primitives.
    /// </summary>
    [Reactive]
    private bool _showCompressionZone;

    /// <summary>
    /// Explanation shown when the compression-zone overlay is withheld.
    /// </summary>
    [Reactive]
    private string _compressionWithheldExplanation = string.Empty;
}
