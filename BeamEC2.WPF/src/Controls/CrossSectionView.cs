/*
 * Renders a concrete cross-section onto a SkiaSharp surface and overlays WPF annotation elements
 * on a Canvas stacked in the same Grid. Repaints are requested in two ways: a reactive
 * subscription on the view model's DrawingInfo, and change callbacks on six of the dependency
 * properties that call InvalidateVisual on the Skia element. Each paint scales the canvas to the
 * device pixel density and clears both layers. It then builds a CrossSectionSkiaDrawing from the
 * current property values and resizes both layers to the size the drawing reports, using either a
 * fixed-scale path or a fit-to-area path.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.WPF.Extensions;
using BeamEC2.WPF.ViewModels.Reinforcement;
using ReactiveUI;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace BeamEC2.WPF.Controls
{
    public class CrossSectionView : Grid
    {
        /// <summary>
        /// Holds the DrawingInfo subscription; it is reset whenever CrossSectionViewModel changes,
        /// so redraws follow the view model that is currently set.
        /// </summary>
        private readonly LoadedSubscription _redraw;
        private readonly SKElement _skElement = new();
        private readonly Canvas _annotationCanvas = new();

        public CrossSectionView()
        {
            // The factory reads CrossSectionViewModel each time it runs and yields null when no
            // view model is set. WhenAnyValue emits the current DrawingInfo on subscribe and again
            // on every change. ObserveOn moves each emission to the UI thread, because
            // InvalidateVisual must be called there. Errors in the stream are only logged by
            // message.
            _redraw = new LoadedSubscription(this, () =>
            {
                return CrossSectionViewModel?
                    .WhenAnyValue(x => x.DrawingInfo)
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Do(_ => _skElement.InvalidateVisual())
                    .Subscribe(
                        _ => { },
                        ex => Log.Error(ex.Message));
            });

            // The canvas redraws whenever the drawing info of the linked view model changes

            // Set scaling modes
            RenderOptions.SetBitmapScalingMode(_skElement, BitmapScalingMode.NearestNeighbor);

            // Set event handler for painting
            _skElement.PaintSurface += SkElement_PaintSurface;

            // Set other visual properties
            _skElement.UseLayoutRounding = true;
            _skElement.SnapsToDevicePixels = true;

            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            // Layer both elements on top of each other
            Children.Add(_skElement);
            // The annotation canvas is added after the Skia element, so it renders above it and
            // WPF annotation elements appear over the Skia bitmap.
            Children.Add(_annotationCanvas);

            // Keeps the control at least 50 by 50 units, even while the drawing has not yet
            // reported a size.
            MinWidth = 50;
            MinHeight = 50;
        }

        // Optional custom styling properties
        public ICrossSectionViewModel<IConcreteSection>? CrossSectionViewModel
        {
            get => (ICrossSectionViewModel<IConcreteSection>?)GetValue(CrossSectionViewModelProperty);
            set => SetValue(CrossSectionViewModelProperty, value);
        }

        /// <summary>
        /// The cast assumes the sender is a CrossSectionView, which holds because the property is
        /// registered only on this type. Resetting the subscription makes the redraw stream follow
        /// the new view model instead of the old one.
        /// </summary>
        private static void OnCrossSectionViewModelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var view = (CrossSectionView)sender;
            view._redraw.Reset();
        }

        public static readonly DependencyProperty CrossSectionViewModelProperty =
            DependencyProperty.Register(
                nameof(CrossSectionViewModel),
                typeof(ICrossSectionViewModel<IConcreteSection>),
                typeof(CrossSectionView),
                new PropertyMetadata(null, OnCrossSectionViewModelChanged)
            );

        public bool DrawReinforcement
        {
            get => (bool)GetValue(DrawReinforcementProperty);
            set => SetValue(DrawReinforcementProperty, value);
        }

        private static void OnDrawReinforcementChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Each of these boolean toggles only invalidates the Skia element; its new value is
            // read when the drawing is rebuilt in the next paint.
            if (sender is CrossSectionView view)
                view._skElement.InvalidateVisual();
        }

        public static readonly DependencyProperty DrawReinforcementProperty =
            DependencyProperty.Register(
                nameof(DrawReinforcement),
                typeof(bool), typeof(CrossSectionView),
                new PropertyMetadata(false, OnDrawReinforcementChanged));

        // Toggle whether reinforcement bar labels are visible
        public bool DrawReinforcementLabels
        {
            get => (bool)GetValue(DrawReinforcementLabelsProperty);
            set => SetValue(DrawReinforcementLabelsProperty, value);
        }

        private static void OnDrawReinforcementLabelsChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is CrossSectionView view)
                view._skElement.InvalidateVisual();
        }

        public static readonly DependencyProperty DrawReinforcementLabelsProperty =
            DependencyProperty.Register(
                nameof(DrawReinforcementLabels),
                typeof(bool), typeof(CrossSectionView),
                new PropertyMetadata(false, OnDrawReinforcementLabelsChanged));

        // Toggle whether section annotations are visible
        public bool DrawAnnotations
        {
            get => (bool)GetValue(DrawAnnotationsProperty);
            set => SetValue(DrawAnnotationsProperty, value);
        }

        private static void OnDrawAnnotationsChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is CrossSectionView view)
                view._skElement.InvalidateVisual();
        }

        public static readonly DependencyProperty DrawAnnotationsProperty =
            DependencyProperty.Register(
                nameof(DrawAnnotations),
                typeof(bool), typeof(CrossSectionView),
                new PropertyMetadata(true, OnDrawAnnotationsChanged));

        /// <summary>
        /// The upper and lower edge reinforcement share one change callback, and each is passed to
        /// the drawing as is; null is allowed.
        /// </summary>
        public CrossSectionReinforcement? UpperEdgeReinforcement
        {
            get => (CrossSectionReinforcement?)GetValue(UpperEdgeReinforcementProperty);
            set => SetValue(UpperEdgeReinforcementProperty, value);
        }

        public CrossSectionReinforcement? LowerEdgeReinforcement
        {
            get => (CrossSectionReinforcement?)GetValue(LowerEdgeReinforcementProperty);
            set => SetValue(LowerEdgeReinforcementProperty, value);
        }

        private static void OnReinforcementChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is CrossSectionView view)
                view._skElement.InvalidateVisual();
        }

        public static readonly DependencyProperty UpperEdgeReinforcementProperty =
            DependencyProperty.Register(
                nameof(UpperEdgeReinforcement),
                typeof(CrossSectionReinforcement),
                typeof(CrossSectionView),
                new PropertyMetadata(null, OnReinforcementChanged));

        public static readonly DependencyProperty LowerEdgeReinforcementProperty =
            DependencyProperty.Register(
                nameof(LowerEdgeReinforcement),
                typeof(CrossSectionReinforcement),
                typeof(CrossSectionView),
                new PropertyMetadata(null, OnReinforcementChanged));

        // Changing this value is not reactive!
        public double DefaultWidth
        {
            get => (double)GetValue(DefaultWidthProperty);
            set => SetValue(DefaultWidthProperty, value);
        }

        // Changing this value is not reactive!
        public double DefaultHeight
        {
            get => (double)GetValue(DefaultHeightProperty);
            set => SetValue(DefaultHeightProperty, value);
        }

        // Override the section shown
        public IConcreteSection? SectionOverride
        {
            get => (IConcreteSection?)GetValue(SectionOverrideProperty);
            set => SetValue(SectionOverrideProperty, value);
        }

        private static void OnSectionOverrideChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is CrossSectionView view)
                view._skElement.InvalidateVisual();
        }

        /// <summary>
        /// Both defaults are 180 units and set the area handed to the drawing in either paint path.
        /// Neither has a change callback, so a new value shows only at the next repaint that
        /// something else triggers.
        /// </summary>
        public static readonly DependencyProperty DefaultWidthProperty = DependencyProperty.Register(
            nameof(DefaultWidth),
            typeof(double), typeof(CrossSectionView),
            new PropertyMetadata(180.0)
        );

        public static readonly DependencyProperty DefaultHeightProperty = DependencyProperty.Register(
            nameof(DefaultHeight),
            typeof(double), typeof(CrossSectionView),
            new PropertyMetadata(180.0)
        );

        public static readonly DependencyProperty SectionOverrideProperty = DependencyProperty.Register(
            nameof(SectionOverride),
            typeof(IConcreteSection),
            typeof(CrossSectionView),
            new PropertyMetadata(null, OnSectionOverrideChanged)
        );

        /// <summary>
        /// The default of 0 turns the fixed-scale path off. BaselineEdge is read only on that path.
        /// Neither property has a change callback.
        /// </summary>
        public double MaxSectionHeight
        {
            get => (double)GetValue(MaxSectionHeightProperty);
            set => SetValue(MaxSectionHeightProperty, value);
        }

        public BaselineEdge BaselineEdge
        {
            get => (BaselineEdge)GetValue(BaselineEdgeProperty);
            set => SetValue(BaselineEdgeProperty, value);
        }

        public static readonly DependencyProperty MaxSectionHeightProperty =
            DependencyProperty.Register(
                nameof(MaxSectionHeight),
                typeof(double), typeof(CrossSectionView),
                new PropertyMetadata(0.0)
            );

        public static readonly DependencyProperty BaselineEdgeProperty =
            DependencyProperty.Register(nameof(BaselineEdge), typeof(BaselineEdge), typeof(CrossSectionView),
                new PropertyMetadata(BaselineEdge.TopFlat)
            );

        // Rendering
        private void SkElement_PaintSurface(object? sender, SKPaintSurfaceEventArgs args)
        {
            // Painting stops before anything is cleared or drawn when there is no view model, its
            // DrawingInfo is null, or the SvgPath is blank.
            var viewModel = CrossSectionViewModel?.DrawingInfo;
            if (viewModel is not { } info)
                return;
            if (string.IsNullOrWhiteSpace(info.SvgPath))
                return;

            var canvas = args.Surface.Canvas;

            // Scale the canvas to match the device density
            var (pixelDensityX, pixelDensityY) = GetPixelDensity();
            // After this scale, drawing code works in device-independent units. At 150% scaling
            // the density is (1.5, 1.5), so a 180-unit area covers 270 pixels.
            canvas.Scale(pixelDensityX, pixelDensityY);

            // Annotation elements are rebuilt on every paint, so the old ones are removed first to
            // keep them from piling up across repaints.
            _annotationCanvas.Children.Clear();
            // Clear previous drawing
            canvas.Clear(SKColors.Transparent);

            // Build the drawing
            var drawing = new CrossSectionSkiaDrawing(
                CrossSectionViewModel,
                _annotationCanvas,
                UpperEdgeReinforcement,
                LowerEdgeReinforcement,
                DrawAnnotations,
                DrawReinforcement,
                DrawReinforcementLabels,
                SectionOverride);

            // When MaxSectionHeight is set, use the fixed-scale path and size the element
            // to the rendered width and the default height plus a small margin.
            if (MaxSectionHeight > 0 && SectionOverride is not null)
            {
                // This path runs only when both MaxSectionHeight is positive and SectionOverride
                // is set. With the default MaxSectionHeight of 0, the fit-to-area path below is
                // used instead.
                var areaSize = new SKRect(0f, 0f, (float)DefaultWidth, (float)DefaultHeight);
                var rendered = drawing.DrawWithFixedScale(canvas, areaSize, (float)MaxSectionHeight, BaselineEdge);

                // Height follows the fixed default plus a 2-unit margin (182 with the default of
                // 180), while width follows what the drawing actually rendered.
                const float margin = 2f;
                _skElement.Height = DefaultHeight + margin;
                _annotationCanvas.Height = DefaultHeight + margin;

                _skElement.Width = rendered.Width;
                _annotationCanvas.Width = rendered.Width;
            }
            else
            {
                // Default path: fit to bounding box
                var availableArea = new SKRect(0, 0, (float)DefaultWidth, (float)DefaultHeight);
                // The drawing receives the pixel densities as well as the scaled canvas, and the
                // bounds it returns set both layers' size. The control therefore shrinks or grows
                // to the section's bounding box.
                var bounds = drawing.DrawAndReturnBounds(canvas, availableArea, pixelDensityX, pixelDensityY);

                _skElement.Height = bounds.Height;
                _annotationCanvas.Height = bounds.Height;

                _skElement.Width = bounds.Width;
                _annotationCanvas.Width = bounds.Width;
            }
        }

        /// <summary>
        /// TransformToDevice maps device-independent units to physical pixels, so M11 and M22 are
        /// the horizontal and vertical scale factors. At 144 DPI both are 1.5.
        /// </summary>
        private (float X, float Y) GetPixelDensity()
        {
            var visualSource = PresentationSource.FromVisual(this);
            var compositionTarget = visualSource?.CompositionTarget;
            // With no presentation source, for example before the control is connected to a
            // window, no transform exists and a density of 1 is assumed.
            if (compositionTarget == null)
                return (1f, 1f);

            var matrix = compositionTarget.TransformToDevice;
            return ((float)matrix.M11, (float)matrix.M22);
        }
    }
}
