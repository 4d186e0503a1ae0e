/*
 * Shows a 3D interaction surface in a Helix viewport, rebuilding every visual when the view model
 * signals a surface change and adding or removing individual visuals in place when visibility
 * flags change. Activation wires the bindings, the camera defaults, the ray label overlay and the
 * hover card, and registers each subscription for disposal on deactivation. RebuildScene fills
 * SurfaceContainer and AxesContainer and records which sphere visual belongs to which load-case
 * id, and the click handler uses that map to select a load case. Highlight state (_selectedSphere,
 * _hoveredSphere, _originalRadius) is shared by the rebuild, selection and hover paths, so each
 * path restores scales before it changes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI;
using ZalroNo.UI.Controls;
using HelixToolkit.Wpf;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Charts;

/// <summary>
/// 3D MxMyN interaction surface view with surface, wireframe, slice and ray
/// toggles, selectable load-case spheres with hover cards, and a legend card.
/// </summary>
public partial class StandaloneMxMyN3DView : ReactiveUserControl<MxMyN3DViewModel>
{
    /// <summary>
    /// Kept even while hidden so the surface toggle can re-insert it without a rebuild; null when
    /// the view model has no surface mesh.
    /// </summary>
    Visual3D? _surfaceVisual;
    Visual3D? _wireframeVisual;
    /// <summary>
    /// Sphere currently enlarged as the selection; the hover code never rescales it.
    /// </summary>
    Visual3D? _selectedSphere;
    /// <summary>
    /// Holds every slice built, including hidden ones, so the slices toggle can add or remove them
    /// later.
    /// </summary>
    private readonly List<Visual3D> _sliceVisuals = new();
    private readonly List<Visual3D> _loadCaseVisuals = new();
    /// <summary>
    /// Only load-case spheres are keyed here; SLS context spheres go into _loadCaseVisuals but not
    /// this map, so clicking them selects nothing.
    /// </summary>
    private readonly Dictionary<Visual3D, Guid> _sphereToLoadCaseId = new();
    private MxMyN3DSceneFactory.AxesVisuals? _axes;
    private Visual3D? _hoveredSphere;
    /// <summary>
    /// Scale the hovered sphere had before the hover enlargement, written back when the hover moves
    /// off or ends.
    /// </summary>
    private double _originalRadius;
    private HoverCardPresenter? _card;

    /// <summary>
    /// Recorded on button down and compared on button up to tell a click from a drag.
    /// </summary>
    private Point _mouseDownPosition;
    /// <summary>
    /// Set after the first zoom-to-bounds so later rebuilds keep the user's camera.
    /// </summary>
    private bool _hasFramedSurface;

    /// <summary>
    /// Overlay that projects the ray's 2D labels onto a canvas above the viewport.
    /// </summary>
    private Ray3DLabelOverlay? _rayLabelOverlay;

    public StandaloneMxMyN3DView()
    {
        InitializeComponent();

        // Everything registered with d is disposed on deactivation; _rayLabelOverlay survives
        // across activations while _card is recreated on each one.
        this.WhenActivated(d =>
        {
            // Toggle bindings
            this.Bind(ViewModel, x => x.IsWireframeVisible, v => v.WireframeToggle.IsChecked)
                .DisposeWith(d);
            this.Bind(ViewModel, x => x.IsSurfaceVisible, v => v.SurfaceToggle.IsChecked)
                .DisposeWith(d);
            this.Bind(ViewModel, x => x.IsSlicesVisible, v => v.SlicesToggle.IsChecked)
                .DisposeWith(d);
            this.Bind(ViewModel, x => x.IsRayVisible, v => v.RayToggle.IsChecked)
                .DisposeWith(d);

            // Hide toggle controls when there is no linked load case data
            this.WhenAnyValue(x => x.ViewModel!.HasLoadCases)
                .Subscribe(has =>
                {
                    SlicesToggle.Visibility = has.ToVisibility();
                    RayToggle.Visibility = has.ToVisibility();
                })
                .DisposeWith(d);

            // Show the SLS legend row only when SLS context is present.
            this.WhenAnyValue(x => x.ViewModel!.HasSlsContext)
                .Subscribe(has => LegendCard.SetSlsRowVisible(has))
                .DisposeWith(d);

            // In-flight cue: dim the viewport and show the recompute bar and overlay.
            this.WhenAnyValue(x => x.ViewModel!.IsInFlight)
                .BindInFlightCue(Viewport3D, StandaloneRecomputeBar, LoadingOverlay)
                .DisposeWith(d);

            // Overlay caption follows the ViewModel status message.
            this.OneWayBind(ViewModel, x => x.StatusMessage,
                v => v.LoadingOverlay.Caption)
                .DisposeWith(d);

            // Mark the pop-out as open while active; released on deactivation.
            var viewModel = this.ViewModel!;
            // Paired with the disposable below, so the flag goes back to false when the view
            // deactivates.
            viewModel.SetPopoutOpen(true);
            Disposable.Create(() => viewModel.SetPopoutOpen(false))
                .DisposeWith(d);

            // Subscribe to surface changes for scene rebuilding
            viewModel.SurfaceChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => RebuildScene())
                .DisposeWith(d);

            // Subscribe to visibility changes so toggling works without rebuild
            viewModel.WhenAnyValue(x => x.IsSurfaceVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    // The surface is inserted at index 0, ahead of the wireframe, slices and
                    // spheres that are appended later.
                    if (_surfaceVisual is null) return;
                    if (visible && !SurfaceContainer.Children.Contains(_surfaceVisual))
                        SurfaceContainer.Children.Insert(0, _surfaceVisual);
                    else if (!visible && SurfaceContainer.Children.Contains(_surfaceVisual))
                        SurfaceContainer.Children.Remove(_surfaceVisual);
                })
                .DisposeWith(d);

            // Skip(1) drops the value emitted on subscription, because RebuildScene already
            // applies the current flags when it builds the visuals.
            viewModel.WhenAnyValue(x => x.IsWireframeVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    if (_wireframeVisual is null) return;
                    if (visible && !SurfaceContainer.Children.Contains(_wireframeVisual))
                        SurfaceContainer.Children.Add(_wireframeVisual);
                    else if (!visible && SurfaceContainer.Children.Contains(_wireframeVisual))
                        SurfaceContainer.Children.Remove(_wireframeVisual);
                })
                .DisposeWith(d);

            viewModel.WhenAnyValue(x => x.IsSlicesVisible)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    // Only slices whose mesh existed at the last rebuild are in this list, so a
                    // missing slice mesh is simply absent here.
                    foreach (var slice in _sliceVisuals)
                    {
                        if (visible && !SurfaceContainer.Children.Contains(slice))
                            SurfaceContainer.Children.Add(slice);
                        else if (!visible && SurfaceContainer.Children.Contains(slice))
                            SurfaceContainer.Children.Remove(slice);
                    }
                })
                .DisposeWith(d);

            // No Skip here, so the current selection is highlighted as soon as the view activates;
            // HighlightSelectedSphere clears any earlier highlight first.
            viewModel.WhenAnyValue(x => x.SelectedLoadCase)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => HighlightSelectedSphere())
                .DisposeWith(d);

            // Re-apply the axis labels to the existing axis visuals when they change
            // (no scene rebuild).
            AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Before the first rebuild there are no axis visuals to update, and labels are
                    // applied when BuildAxes creates them.
                    if (_axes is null) return;
                    MxMyN3DSceneFactory.UpdateAxisLabels(_axes);
                })
                .DisposeWith(d);

            // Set initial camera 
            if (Viewport3D.Camera is PerspectiveCamera cam)
            {
                // The defaults are applied on every activation, replacing any orbit the user made
                // before deactivation.
                cam.Position = viewModel.DefaultCameraPosition;
                cam.LookDirection = viewModel.DefaultCameraLookDirection;
                cam.UpDirection = viewModel.DefaultCameraUpDirection;
            }

            // Camera changes drive ray 2D label reprojection
            Viewport3D.CameraChanged += OnCameraChanged;
            // Removing the handler on deactivation keeps a later activation from registering it
            // twice.
            Disposable.Create(() => Viewport3D.CameraChanged -= OnCameraChanged)
                .DisposeWith(d);

            // Ray overlay: created once, updated on ray label changes and
            // reprojected on viewport resize.
            if (_rayLabelOverlay is null)
                _rayLabelOverlay = new Ray3DLabelOverlay(Viewport3D, RayLabelCanvas);

            // Hover card for the load-case spheres.
            _card = new HoverCardPresenter(HoverTooltip, RestoreHoveredSphere);
            // The presenter receives RestoreHoveredSphere as a callback and is disposed with the
            // activation.
            _card.DisposeWith(d);
            viewModel.WhenAnyValue(x => x.RayLabel)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(data => _rayLabelOverlay?.Update(data))
                .DisposeWith(d);
            // Viewport resizes move the projected label positions, so the overlay is reprojected
            // on each one.
            Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                    h => Viewport3D.SizeChanged += h,
                    h => Viewport3D.SizeChanged -= h)
                .Subscribe(_ => _rayLabelOverlay?.Reproject())
                .DisposeWith(d);

            // Initial build
            if (viewModel.SurfaceMesh is not null)
            {
                // Without a mesh, the first build waits for the next SurfaceChanged signal.
                RebuildScene();
            }
        });

    }

    /// <summary>
    /// Rescales the axis arrows for the camera distance and reprojects the ray
    /// 2D labels after any camera movement.
    /// </summary>
    private void OnCameraChanged(object? sender, RoutedEventArgs e)
    {
        if (Viewport3D.Camera is PerspectiveCamera cam)
        {
            // Scale the axis arrows with the camera distance before reprojecting.
            var axes = _axes;
            if (axes is not null)
            {
                // This is the distance from the world origin, not from the data centre; a camera
                // at (3, 4, 0) gives 5.
                double cameraDistance = ((Vector3D)cam.Position).Length;
                MxMyN3DSceneFactory.UpdateArrowScaleForCameraDistance(axes, cameraDistance);
            }
        }

        // Runs for any camera type, while arrow scaling runs only for a perspective camera.
        _rayLabelOverlay?.Reproject();
    }

    /// <summary>
    /// Rebuilds the 3D scene: surface, wireframe, load-case spheres, section
    /// slices and axes. Called only on surface data change, never on toggle.
    /// </summary>
    private void RebuildScene()
    {
        // Rebuilds can arrive through SurfaceChanged after the view model is gone, so a null view
        // model is ignored.
        var viewModel = ViewModel;
        if (viewModel is null) return;

        // Clear containers
        SurfaceContainer.Children.Clear();
        AxesContainer.Children.Clear();
        _sliceVisuals.Clear();
        _loadCaseVisuals.Clear();
        _sphereToLoadCaseId.Clear();
        // Resets the old selection's scale and nulls _selectedSphere so the later highlight does
        // not point at a discarded visual.
        ClearSphereHighlight();

        // Surface
        if (viewModel.SurfaceMesh is not null)
        {
            _surfaceVisual = new ModelVisual3D
            {
                Content = MxMyN3DSceneFactory.CreateSurfaceModel(viewModel.SurfaceMesh),
            };
            // The visual is created even when hidden so the toggle subscription has something to
            // insert.
            if (viewModel.IsSurfaceVisible)
                SurfaceContainer.Children.Add(_surfaceVisual);
        }
        else
        {
            _surfaceVisual = null;
        }

        // Wireframe
        if (viewModel.WireframeMesh is not null)
        {
            _wireframeVisual = new ModelVisual3D
            {
                Content = MxMyN3DSceneFactory.CreateWireframeModel(viewModel.WireframeMesh),
            };
            if (viewModel.IsWireframeVisible)
                SurfaceContainer.Children.Add(_wireframeVisual);
        }
        else
        {
            _wireframeVisual = null;
        }

        // Load case and SLS-context spheres
        foreach (var sphere in viewModel.RenderModel.Spheres)
        {
            var visual = MxMyN3DSceneFactory.BuildLoadCaseSphere(sphere);
            SurfaceContainer.Children.Add(visual);
            _loadCaseVisuals.Add(visual);
            // The visual instance is the key, which is what hit testing returns on click.
            _sphereToLoadCaseId[visual] = sphere.Id;
        }

        foreach (var sls in viewModel.RenderModel.SlsContext)
        {
            var visual = MxMyN3DSceneFactory.BuildSlsContextSphere(sls);
            SurfaceContainer.Children.Add(visual);
            // SLS context spheres are drawn and tracked but get no id entry.
            _loadCaseVisuals.Add(visual);
        }

        // Section curves
        AddSliceVisual(viewModel.SliceConstantNMesh, viewModel.IsSlicesVisible);
        AddSliceVisual(viewModel.SliceConstantMxMesh, viewModel.IsSlicesVisible);
        AddSliceVisual(viewModel.SliceConstantMyMesh, viewModel.IsSlicesVisible);

        // Axes
        _axes = MxMyN3DSceneFactory.BuildAxes(viewModel.RenderModel.Axes);
        if (_axes is not null)
        {
            foreach (var axis in _axes.All)
                AxesContainer.Children.Add(axis);
        }

        // Highlight selected sphere after rebuild
        HighlightSelectedSphere();

        // Zoom to the data bounds on the first build that has data.
        if (!_hasFramedSurface && viewModel.RenderModel.DataBounds is { } bounds)
        {
            // Framing happens only once, on the first rebuild that has bounds; a first rebuild
            // without bounds leaves the flag false so a later one can frame.
            Viewport3D.ZoomExtents(bounds.ToRect3D());
            _hasFramedSurface = true;
        }
    }

    /// <summary>
    /// Builds the slice whether or not it is visible, and adds it to the container only when
    /// visible, so the toggle can show it later.
    /// </summary>
    private void AddSliceVisual(MeshGeometry3D? mesh, bool visible)
    {
        if (mesh is null) return;
        var visual = MxMyN3DSceneFactory.BuildSliceVisual(mesh);
        if (visible)
            SurfaceContainer.Children.Add(visual);
        _sliceVisuals.Add(visual);
    }

    private void HighlightSelectedSphere()
    {
        ClearSphereHighlight();

        var selected = ViewModel?.SelectedLoadCase;
        // SLS load cases are never highlighted; the earlier clear still removes any previous
        // highlight.
        if (selected is null || selected.LimitState.IsSls())
            return;

        if (MxMyN3DSceneFactory.FindSelectedSphere(_sphereToLoadCaseId, selected.Id)
            is { } selectedVisual)
        {
            _selectedSphere = selectedVisual;
            // Selected spheres are set to 15, and ClearSphereHighlight writes back a fixed 10
            // rather than a stored value.
            MxMyN3DSceneFactory.SetSphereScale(selectedVisual, 15.0);
        }
    }

    private void ClearSphereHighlight()
    {
        if (_selectedSphere is null) return;
        // Setting _selectedSphere to null afterwards makes a second call do nothing.
        MxMyN3DSceneFactory.SetSphereScale(_selectedSphere, 10.0);
        _selectedSphere = null;
    }

    private void OnResetViewClick(object sender, RoutedEventArgs e)
    {
        if (Viewport3D.Camera is not PerspectiveCamera camera) return;

        if (ViewModel is null) return;

        // Reset the camera orientation to the defaults, then frame the data.
        camera.LookDirection = ViewModel.DefaultCameraLookDirection;
        // Position is left alone here when bounds exist, because ZoomExtents moves the camera to
        // fit them.
        camera.UpDirection = ViewModel.DefaultCameraUpDirection;

        if (ViewModel.RenderModel.DataBounds is { } resetBounds)
        {
            // Helix ZoomExtents with an animation time of 200 ms.
            Viewport3D.ZoomExtents(resetBounds.ToRect3D(), 200);
        }
        else
        {
            // Without data bounds, the default position completes the reset to the default camera.
            camera.Position = ViewModel.DefaultCameraPosition;
        }
    }

    /// <summary>
    /// Zoom-extents refit onto the current surface+spheres bounding box.
    /// </summary>
    private void OnZoomExtentsClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel?.RenderModel.DataBounds is { } b)
        {
            // Does nothing when there are no data bounds.
            Viewport3D.ZoomExtents(b.ToRect3D(), 200);
        }
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        // The ray label canvas is passed along so the overlay labels appear in the copy; the toast
        // appears only when the copy reports success.
        if (ClipboardHelper.CopyViewport3DToClipboard(Viewport3D, RayLabelCanvas))
        {
            AnchoredToastHelper.Show("Copied 3D Surface to clipboard", sender as FrameworkElement, ToastType.Success);
        }
    }

    private void OnViewportMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _mouseDownPosition = e.GetPosition(Viewport3D);
    }

    private void OnViewportMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel is null) return;

        var currentPos = e.GetPosition(Viewport3D);
        // Threshold of 5 pixels for a click (to distinguish from drag)
        if ((currentPos - _mouseDownPosition).Length > 5)
            return;

        var visuals = Viewport3DHelper.FindHits(Viewport3D.Viewport, currentPos)
            .Select(h => h.Visual)
            .OfType<ModelVisual3D>();

        // The first hit with a string Tag is taken; only hits present in the id map change the
        // selection.
        var hitVisual = visuals.FirstOrDefault(v => v.GetValue(FrameworkElement.TagProperty) is string);
        if (hitVisual is not null && _sphereToLoadCaseId.TryGetValue(hitVisual, out var loadCaseId))
        {
            ViewModel.SelectLoadCase(loadCaseId);
        }
    }

    private void OnViewportMouseMove(object sender, MouseEventArgs e)
    {
        var currentPos = e.GetPosition(Viewport3D);
        var visuals = Viewport3DHelper.FindHits(Viewport3D.Viewport, currentPos)
            .Select(h => h.Visual)
            .OfType<ModelVisual3D>();

        var hitVisual = visuals.FirstOrDefault(v => v.GetValue(FrameworkElement.TagProperty) is string);
        if (hitVisual is not null)
        {
            if (_hoveredSphere != hitVisual)
            {
                // Restores the previously hovered sphere unless it is the selected one, whose 15
                // scale must stay.
                if (_hoveredSphere is not null && _hoveredSphere != _selectedSphere)
                    MxMyN3DSceneFactory.SetSphereScale(_hoveredSphere, _originalRadius);
                
                if (hitVisual != _selectedSphere)
                {
                    _hoveredSphere = hitVisual;
                    // Stores the current scale and enlarges it by 1.3, so a scale of 10 becomes
                    // 13.
                    _originalRadius = MxMyN3DSceneFactory.GetSphereScale(hitVisual);
                    MxMyN3DSceneFactory.SetSphereScale(hitVisual, _originalRadius * 1.3);
                }
                else
                {
                    // Hovering the selected sphere does not enlarge it and stops tracking any
                    // hovered sphere.
                    _hoveredSphere = null;
                }
            }

            if (hitVisual.GetValue(FrameworkElement.TagProperty) is string tooltip)
            {
                // A tag "LC1\nMx: 5\nN: 3" gives the title "LC1" and the rows "Mx: 5" and "N: 3".
                var lines = tooltip.Split('\n');
                HoverTooltip.Title = lines.FirstOrDefault() ?? "";
                // The first line is the card title; the remaining lines become rows.
                HoverCardRows.Set(TooltipGrid, lines.Skip(1));
                // Places the card 15 pixels right of and below the pointer.
                HoverTooltip.Transform.X = currentPos.X + 15;
                HoverTooltip.Transform.Y = currentPos.Y + 15;
                _card?.Show();
            }
        }
        else
        {
            // Moving off any tagged visual asks for a hide, unlike leaving the viewport, which
            // hides at once.
            _card?.RequestHide();
        }
    }

    private void OnViewportMouseLeave(object sender, MouseEventArgs e)
    {
        _card?.HideNow();
    }

    private void RestoreHoveredSphere()
    {
        // The selected sphere keeps its selection scale; in every case hover tracking is cleared.
        if (_hoveredSphere is not null && _hoveredSphere != _selectedSphere)
        {
            MxMyN3DSceneFactory.SetSphereScale(_hoveredSphere, _originalRadius);
        }
        _hoveredSphere = null;
    }
}
