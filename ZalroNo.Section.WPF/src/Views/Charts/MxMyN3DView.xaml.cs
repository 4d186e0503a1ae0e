using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using HelixToolkit.Wpf;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Charts;

public partial class MxMyN3DView : ReactiveUserControl<MxMyN3DViewModel>
{
    private Visual3D? _surfaceVisual;
    private Visual3D? _wireframeVisual;
    private readonly List<Visual3D> _sliceVisuals = new();
    private readonly List<Visual3D> _loadCaseVisuals = new();
    private Visual3D? _selectedSphere;
    private MxMyN3DSceneFactory.AxesVisuals? _axes;
    /// <summary>
    /// Keys are the load-case sphere visuals, which makes them pickable and highlightable.
    /// </summary>
    private readonly Dictionary<Visual3D, Guid> _sphereToLoadCaseId = new();
    private Visual3D? _hoveredSphere;
    /// <summary>
    /// The scale the hovered sphere had before it was enlarged 1.3× for hover.
    /// </summary>
    private double _originalRadius;
    private HoverCardPresenter? _card;
    private Point _mouseDownPosition;

    // In-scene ray visuals (solid inner segment, dashed outer segment).
    private readonly List<Visual3D> _rayVisuals = new();
    // Set true on the first surface rebuild so a user-panned camera isn't
    // snapped back home on later rebuilds.
    private bool _hasFramedSurface;
    // Floating ray labels positioned over Viewport3D by the WPF-side
    // projection overlay.
    private Ray3DLabelOverlay? _rayLabelOverlay;

    public MxMyN3DView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // The overlay lives in the canvas declared in this view's XAML
            // and projects through Viewport3D -- both must exist before it
            // can be constructed, hence here rather than the control ctor.
            _rayLabelOverlay ??= new Ray3DLabelOverlay(Viewport3D, RayLabelCanvas);

            // When the card finishes hiding it calls RestoreHoveredSphere, so the hover
            // enlargement lasts exactly as long as the tooltip.
            _card = new HoverCardPresenter(HoverTooltip, RestoreHoveredSphere);
            _card.DisposeWith(d);

            // This falls back to a VM supplied through DataContext when ViewModel was not set
            // directly. Everything below assumes one exists.
            if (ViewModel is null && DataContext is MxMyN3DViewModel vm) ViewModel = vm;

            var viewModel = ViewModel!;

            // -- Two-way bind the visibility toggles to the VM --
            // These toggle the wireframe, surface, slice and ray visuals.
            this.Bind(ViewModel, x => x.IsWireframeVisible, v => v.WireframeToggle.IsChecked).DisposeWith(d);
            this.Bind(ViewModel, x => x.IsSurfaceVisible, v => v.SurfaceToggle.IsChecked).DisposeWith(d);
            this.Bind(ViewModel, x => x.IsSlicesVisible, v => v.SlicesToggle.IsChecked).DisposeWith(d);
            this.Bind(ViewModel, x => x.IsRayVisible, v => v.RayToggle.IsChecked).DisposeWith(d);

            // -- Context-dependent toggle visibility --
            // Slices + ray toggles only apply when the profile has load cases.
            this.WhenAnyValue(x => x.ViewModel!.HasLoadCases)
                .Subscribe(has =>
                {
                    SlicesToggle.Visibility = has.ToVisibility();
                    RayToggle.Visibility = has.ToVisibility();
                })
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel!.HasSlsContext)
                .Subscribe(has => LegendCard.SetSlsRowVisible(has))
                .DisposeWith(d);

            // In-flight feedback: while a computation runs the viewport is
            // dimmed and the recompute bar / loading overlay are shown.
            ZalroNo.Section.WPF.Helpers.InFlightDimHelper.BindInFlightCue(
                this.WhenAnyValue(x => x.ViewModel!.IsInFlight),
                Viewport3D, MxMyN3DRecomputeBar, LoadingOverlay, 0.45).DisposeWith(d);

            // Mirror the VM's status caption into the overlay -- one-way
            // [Wired: PropertyBindingMixins.OneWayBind].
            this.OneWayBind(viewModel, vm => vm.StatusMessage,
                v => v.LoadingOverlay.Caption)
                .DisposeWith(d);

            // Initial camera setup
            if (Viewport3D.Camera is PerspectiveCamera cam)
            {
                cam.Position = viewModel.DefaultCameraPosition;
                cam.LookDirection = viewModel.DefaultCameraLookDirection;
                cam.UpDirection = viewModel.DefaultCameraUpDirection;
            }

            // Scene objects belong to the UI thread, so rebuilds are marshalled there whatever
            // thread raises SurfaceChanged.
            viewModel.SurfaceChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => RebuildScene()).DisposeWith(d);

            // Build initial scene if mesh already present
            if (viewModel.SurfaceMesh is not null)
                RebuildScene();

            // Re-apply surface visibility when toggled
            this.WhenAnyValue(x => x.ViewModel!.IsSurfaceVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    // The surface is inserted at index 0 so it stays ahead of the wireframe, which
                    // is appended last. The Skip(1) above leaves the initial value to
                    // RebuildScene.
                    if (_surfaceVisual is null) return;
                    // The Contains checks keep a visual from being added twice or removed when it
                    // is absent.
                    if (visible && !SurfaceContainer.Children.Contains(_surfaceVisual))
                        SurfaceContainer.Children.Insert(0, _surfaceVisual);
                    else if (!visible && SurfaceContainer.Children.Contains(_surfaceVisual))
                        SurfaceContainer.Children.Remove(_surfaceVisual);
                })
                .DisposeWith(d);

            // Re-apply wireframe visibility when toggled
            this.WhenAnyValue(x => x.ViewModel!.IsWireframeVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    if (_wireframeVisual is null) return;
                    if (visible && !SurfaceContainer.Children.Contains(_wireframeVisual))
                        // Add at the end so the wireframe renders on top of the
                        // surface.
                        SurfaceContainer.Children.Add(_wireframeVisual);
                    else if (!visible && SurfaceContainer.Children.Contains(_wireframeVisual))
                        SurfaceContainer.Children.Remove(_wireframeVisual);
                })
                .DisposeWith(d);

            // Re-apply slice visibility when toggled
            this.WhenAnyValue(x => x.ViewModel!.IsSlicesVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    // Hidden slices stay in _sliceVisuals, so showing them again needs no rebuild.
                    foreach (var sliceVisual in _sliceVisuals)
                    {
                        if (visible && !SurfaceContainer.Children.Contains(sliceVisual))
                            SurfaceContainer.Children.Add(sliceVisual);
                        else if (!visible && SurfaceContainer.Children.Contains(sliceVisual))
                            SurfaceContainer.Children.Remove(sliceVisual);
                    }
                })
                .DisposeWith(d);

            // Ray label change drives overlay content + visual rebuild.
            this.WhenAnyValue(x => x.ViewModel!.RayLabel)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(data =>
                {
                    // Geometry is rebuilt first, then the floating label is updated from the same
                    // RayLabel value.
                    RebuildRayVisuals();
                    _rayLabelOverlay?.Update(data);
                })
                .DisposeWith(d);

            // Re-apply ray visibility when toggled.
            this.WhenAnyValue(x => x.ViewModel!.IsRayVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => RebuildRayVisuals())
                .DisposeWith(d);

            // Re-paint the chosen-LC sphere highlight when the selected
            // LoadCase changes.
            this.WhenAnyValue(x => x.ViewModel!.SelectedLoadCase)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => HighlightSelectedSphere())
                .DisposeWith(d);

            // When the axis label texts change, update the axis labels.
            AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (_axes is null) return;
                    MxMyN3DSceneFactory.UpdateAxisLabels(_axes);
                })
                .DisposeWith(d);

            // This is a plain .NET event, so it is unhooked explicitly on deactivation to avoid
            // stacking handlers on each re-activation.
            Viewport3D.CameraChanged += OnCameraChanged;
            d.Add(Disposable.Create(() => Viewport3D.CameraChanged -= OnCameraChanged));

            // Re-project the ray labels whenever the viewport resizes so they
            // keep tracking their anchors.
            Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                h => Viewport3D.SizeChanged += h,
                h => Viewport3D.SizeChanged -= h)
                .Subscribe(_ => _rayLabelOverlay?.Reproject())
                .DisposeWith(d);
        });
    }

    // -----------------------------------------------------------------------
    // Scene rebuild
    // -----------------------------------------------------------------------

    private void RebuildScene()
    {
        if (ViewModel is not { } viewModel)
            return;

        // Everything is torn down and rebuilt from the VM, so the lists and the id map must be
        // emptied along with the containers. Otherwise they would keep visuals that are no longer
        // in the scene.
        SurfaceContainer.Children.Clear();
        AxesContainer.Children.Clear();
        _sliceVisuals.Clear();
        _loadCaseVisuals.Clear();
        _sphereToLoadCaseId.Clear();
        _rayVisuals.Clear();
        // This resets the old selected sphere and nulls the reference, so HighlightSelectedSphere
        // below targets the new instances and not a discarded one.
        ClearSphereHighlight();

        // Build surface + wireframe only when mesh is ready
        if (viewModel.SurfaceMesh is not null)
        {
            _surfaceVisual = new ModelVisual3D
            {
                Content = MxMyN3DSceneFactory.CreateSurfaceModel(viewModel.SurfaceMesh)
            };
            if (viewModel.IsSurfaceVisible)
                SurfaceContainer.Children.Add(_surfaceVisual);
        }
        else
        {
            _surfaceVisual = null;
        }

        if (viewModel.WireframeMesh is not null)
        {
            _wireframeVisual = new ModelVisual3D
            {
                Content = MxMyN3DSceneFactory.CreateWireframeModel(viewModel.WireframeMesh)
            };
            if (viewModel.IsWireframeVisible)
                // Add at the end so the wireframe renders on top of the
                // surface.
                SurfaceContainer.Children.Add(_wireframeVisual);
        }
        else
        {
            _wireframeVisual = null;
        }

        foreach (var sphereVisual in viewModel.RenderModel.Spheres)
        {
            ModelVisual3D sphere = MxMyN3DSceneFactory.BuildLoadCaseSphere(sphereVisual);
            SurfaceContainer.Children.Add(sphere);
            _loadCaseVisuals.Add(sphere);
            // The id map holds only load-case spheres, and both picking and the selection
            // highlight depend on it.
            _sphereToLoadCaseId[sphere] = sphereVisual.Id;
        }

        foreach (var slsPoint in viewModel.RenderModel.SlsContext)
        {
            ModelVisual3D sphere = MxMyN3DSceneFactory.BuildSlsContextSphere(slsPoint);
            SurfaceContainer.Children.Add(sphere);
            _loadCaseVisuals.Add(sphere);
        }

        // Build the slicing planes at fixed N / Mx / My levels.
        AddSliceVisual(viewModel.SliceConstantNMesh, viewModel.IsSlicesVisible);
        AddSliceVisual(viewModel.SliceConstantMxMesh, viewModel.IsSlicesVisible);
        AddSliceVisual(viewModel.SliceConstantMyMesh, viewModel.IsSlicesVisible);

        _axes = MxMyN3DSceneFactory.BuildAxes(viewModel.RenderModel.Axes);
        // BuildAxes can yield null, and every later use of _axes guards for that.
        if (_axes is not null)
        {
            foreach (var child in _axes.All)
                AxesContainer.Children.Add(child);
        }

        // Ray geometry is 3D scene content; only the label stays in the
        // WPF-side overlay (Ray3DLabelOverlay).
        RebuildRayVisuals();

        // Re-apply the chosen-LC highlight after a rebuild (the new
        // sphere instances need scaling to match SelectedLoadCase).
        HighlightSelectedSphere();

        // Frame the surface on the FIRST successful build only, so a
        // user-panned camera isn't snapped back home on later rebuilds.
        // DataBounds drives the framing -- the ray is excluded.
        if (!_hasFramedSurface && viewModel.RenderModel.DataBounds is { } b)
        {
            // Animation time 0 = an instant framing shot, not an animated
            // camera glide over the freshly built scene.
            Viewport3D.ZoomExtents(b.ToRect3D(), animationTime: 0);
            // Set only after an actual framing, so a build without DataBounds still lets the next
            // one frame the camera.
            _hasFramedSurface = true;
        }
    }

    /// <summary>Adds a slice visual when its mesh exists; shows it only if <paramref name="visible"/>.</summary>
    private void AddSliceVisual(MeshGeometry3D? mesh, bool visible)
    {
        if (mesh is null)
            return;

        var visual = MxMyN3DSceneFactory.BuildSliceVisual(mesh);
        if (visible)
            SurfaceContainer.Children.Add(visual);
        // Slices are tracked even when hidden so the Slices toggle can add them later without a
        // rebuild.
        _sliceVisuals.Add(visual);
    }

    private void RebuildRayVisuals()
    {
        if (ViewModel is not { } viewModel)
            return;

        // Only the ray visuals are removed, so the ray can be redrawn on its own without
        // rebuilding the surface.
        foreach (var v in _rayVisuals)
            SurfaceContainer.Children.Remove(v);
        _rayVisuals.Clear();

        // The label is a floating WPF-side overlay (Ray3DLabelOverlay),
        // NOT a 3D visual. The 3D visuals here are geometry only.
        if (viewModel.RayLabel is not { } r || !viewModel.IsRayVisible)
            return;

        // The ray runs solid from start to innerEnd, then dashed from innerEnd to outerEnd.
        var (start, innerEnd, outerEnd) = r.Line;

        var innerLines = MxMyN3DSceneFactory.BuildSolidRaySegment(start, innerEnd, r.Color);
        SurfaceContainer.Children.Add(innerLines);
        _rayVisuals.Add(innerLines);

        if (MxMyN3DSceneFactory.NeedsDashedSegment(innerEnd, outerEnd))
        {
            var outerLines = MxMyN3DSceneFactory.BuildDashedRaySegment(innerEnd, outerEnd, r.Color);
            // The dashed builder may still return null, in which case only the solid part is
            // drawn.
            if (outerLines is not null)
            {
                SurfaceContainer.Children.Add(outerLines);
                _rayVisuals.Add(outerLines);
            }
        }
    }

    // -----------------------------------------------------------------------
    // Load-case sphere selection highlight
    // -----------------------------------------------------------------------

    /// <summary>
    /// Scales the sphere whose load case matches <see cref="MxMyN3DViewModel.SelectedLoadCase"/>
    /// to 1.5× so the design point stands out when the user has picked one.
    /// No-op when no LC or an SLS case is selected. Re-applied at the end of
    /// <see cref="RebuildScene"/>.
    /// </summary>
    // [Wired: RebuildScene, SelectedLoadCase subscription]
    private void HighlightSelectedSphere()
    {
        ClearSphereHighlight();
        LoadCombinationState? chosen = ViewModel?.SelectedLoadCase;
        // SLS cases are never highlighted. Their spheres are also not in the id map, so no match
        // could be found.
        if (chosen is null ||
            ZalroNo.Section.DomainObjects.LoadCases.LimitStateExtensions.IsSls(chosen.LimitState))
            return;

        Visual3D? match = MxMyN3DSceneFactory.FindSelectedSphere(
            _sphereToLoadCaseId, chosen.Id);
        if (match is null)
            return;

        _selectedSphere = match;
        // Original LoadCase sphere scale is 10. Selection scales to 15 (1.5×).
        MxMyN3DSceneFactory.SetSphereScale(match, 15.0);
    }

    private void ClearSphereHighlight()
    {
        if (_selectedSphere is null)
            return;
        MxMyN3DSceneFactory.SetSphereScale(_selectedSphere, 10.0);
        _selectedSphere = null;
    }

    private void OnCameraChanged(object sender, RoutedEventArgs e)
    {
        // Scale axis arrow radii with camera distance so arrows appear the same size on screen.
        // Helix OnCameraChanged fires AFTER the new camera transform is applied, so this
        // handler reads the new Position correctly.
        if (Viewport3D.Camera is PerspectiveCamera cam)
        {
            var axes = _axes;
            if (axes is not null)
            {
                // This is the distance from the world origin, not from the look target. For
                // example, a camera at (30, 40, 0) gives 50.
                var distance = ((Vector3D)cam.Position).Length;
                MxMyN3DSceneFactory.UpdateArrowScaleForCameraDistance(axes, distance);
            }
        }

        // Camera changed → re-project the ray labels.
        _rayLabelOverlay?.Reproject();
    }

    // -----------------------------------------------------------------------
    // Toolbar handlers
    // -----------------------------------------------------------------------

    private void OnResetViewClick(object sender, RoutedEventArgs e)
    {
        // A reset only applies to a perspective camera with a VM, and otherwise does nothing.
        if (Viewport3D.Camera is PerspectiveCamera cam && ViewModel is not null)
        {
            // Restore BOTH the look and up direction to the defaults.
            // Setting only Position would inherit the current rotation,
            // leaving the user at the right nominal position but in a
            // visually-confusing orientation.
            cam.LookDirection = ViewModel.DefaultCameraLookDirection;
            cam.UpDirection = ViewModel.DefaultCameraUpDirection;

            // Centre the camera on the actual curve data, not the union with
            // the ray. ZoomExtents(Rect3D) in Helix sets Position to
            // (bounds.centre + lookDir * distance), so the bounds we pass
            // become the new camera target.
            if (ViewModel.RenderModel.DataBounds is { } b)
            {
                // This glides over 200 ms, unlike the instant framing on first build. Without
                // DataBounds the camera falls back to the default position.
                Viewport3D.ZoomExtents(b.ToRect3D(), animationTime: 200);
            }
            else
            {
                cam.Position = ViewModel.DefaultCameraPosition;
            }
        }
    }

    /// <summary>
    /// Fit-all: frames the data bounds of the surface (via
    /// <see cref="MxMyN3DViewModel.RenderModel"/>'s <c>DataBounds</c>). Keeps the
    /// current camera angle — no home-orientation reset.
    /// [Wired: toolbar button]
    /// </summary>
    private void OnZoomExtentsClick(object sender, RoutedEventArgs e)
    {
        // Frame the mesh, not the whole bounds including the ray's dashed
        // segments, so the mesh isn't left a small dot in the corner.
        if (ViewModel?.RenderModel.DataBounds is { } b)
        {
            Viewport3D.ZoomExtents(b.ToRect3D(), animationTime: 200);
        }
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        // The copy must match what the user sees: overlay the ray
        // labels onto the capture as on-screen text.
        if (ClipboardHelper.CopyViewport3DToClipboard(Viewport3D, RayLabelCanvas))
            AnchoredToastHelper.Show("Copied 3D Surface to clipboard", sender as FrameworkElement, ToastType.Success);
    }

    /// <summary>
    /// Detaches the 3D surface into its own floating window. The pop-out
    /// command is declared on the ViewModel (<c>PopOutCommand</c>) and invoked here.
    /// [Wired: MxMyN3DView.xaml Pop Out Button.Click]
    /// </summary>
    private void OnPopOutClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { } vm)
            return;
        // A ReactiveCommand runs only when its Execute observable is subscribed.
        vm.PopOutCommand.Execute().Subscribe();
    }

    private void OnViewportMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The press position is kept only so the release handler can tell a click from a drag.
        _mouseDownPosition = e.GetPosition(Viewport3D);
    }

    private void OnViewportMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel is not null)
        {
            // Check if it was a click and not a drag (pan/rotate)
            var upPosition = e.GetPosition(Viewport3D);
            var dist = (upPosition - _mouseDownPosition).Length;
            // A press and release more than 5 DIPs apart is treated as a camera drag rather than a
            // pick. For example, a move of (3, 4) is exactly 5 and still counts as a click.
            if (dist > 5)
                return;

            var hits = Viewport3D.Viewport.FindHits(upPosition);
            // Only visuals carrying a string Tag count as pickable, so the surface, slices, axes
            // and ray are ignored by the hit test.
            var hitModel = hits.Select(h => h.Visual)
                               .OfType<ModelVisual3D>()
                               .FirstOrDefault(v => v.GetValue(FrameworkElement.TagProperty) is string);

            // SLS context spheres are never put in the id map, so clicking one selects nothing.
            if (hitModel is not null && _sphereToLoadCaseId.TryGetValue(hitModel, out var caseId))
            {
                ViewModel.SelectLoadCase(caseId);
            }
        }
    }

    // -----------------------------------------------------------------------
    // Hover tooltip
    // -----------------------------------------------------------------------

    private void OnViewportMouseMove(object sender, MouseEventArgs e)
    {
        var pos = e.GetPosition(Viewport3D);
        var hits = Viewport3D.Viewport.FindHits(pos);

        var hitModel = hits.Select(h => h.Visual)
                           .OfType<ModelVisual3D>()
                           .FirstOrDefault(v => v.GetValue(FrameworkElement.TagProperty) is string);

        if (hitModel is not null)
        {
            // Moving onto a different sphere first shrinks the previously hovered one back to its
            // saved scale. The selected sphere is skipped so its 1.5× highlight is not undone.
            if (_hoveredSphere != hitModel)
            {
                if (_hoveredSphere is not null && _hoveredSphere != _selectedSphere)
                {
                    MxMyN3DSceneFactory.SetSphereScale(_hoveredSphere, _originalRadius);
                }

                if (hitModel != _selectedSphere)
                {
                    _hoveredSphere = hitModel;
                    // Remember the scale before enlarging, so that leaving restores it exactly.
                    // For example, a sphere at 10 grows to 13 and later returns to 10.
                    _originalRadius = MxMyN3DSceneFactory.GetSphereScale(hitModel);
                    MxMyN3DSceneFactory.SetSphereScale(hitModel, _originalRadius * 1.3);
                }
                else
                {
                    // The selected sphere is not hover-scaled, so the hover state is dropped
                    // rather than letting a later restore overwrite its highlight scale of 15.
                    _hoveredSphere = null;
                }
            }

            if (hitModel.GetValue(FrameworkElement.TagProperty) is string tag)
            {
                // The first tag line becomes the card title and the remaining lines become rows.
                // For example, "A\nB\nC" gives title A and rows B and C. An empty tag gives an
                // empty title and no rows.
                var lines = tag.Split('\n');
                HoverTooltip.Title = lines.FirstOrDefault() ?? "";
                HoverCardRows.Set(TooltipGrid, lines.Skip(1));
                // Offset by 15 DIPs so the card does not sit under the cursor and cover the
                // hovered sphere.
                HoverTooltip.Transform.X = pos.X + 15;
                HoverTooltip.Transform.Y = pos.Y + 15;
                _card?.Show();
            }
        }
        else
        {
            // The card is asked to hide rather than hidden at once, while leaving the viewport
            // entirely hides it immediately.
            _card?.RequestHide();
        }
    }

    private void OnViewportMouseLeave(object sender, MouseEventArgs e)
    {
        _card?.HideNow();
    }

    private void RestoreHoveredSphere()
    {
        // The selected sphere keeps its highlight scale, and only a plain hovered sphere is shrunk
        // back.
        if (_hoveredSphere is not null && _hoveredSphere != _selectedSphere)
        {
            MxMyN3DSceneFactory.SetSphereScale(_hoveredSphere, _originalRadius);
        }
        _hoveredSphere = null;
    }
}
