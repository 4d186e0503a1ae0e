/*
 * Shows an editor for reinforcement bars in a rectangular section. It draws the section and its
 * bars on a canvas, turns canvas clicks into bar placements in Place mode, and rebuilds a side
 * panel whose content depends on the editor mode. All view-model subscriptions are made on
 * activation. UpdateLayoutInternal computes the shared pixel mapping (_scale, _offsetX, _offsetY),
 * which RedrawPreview and the click handler then read, so layout has to run before any redraw.
 * Buttons in the side panel hold their click subscriptions in _panelDisposables, which each panel
 * builder disposes and replaces before it adds new buttons.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Views.Reinforcement;

public partial class ReinforcementEditorView : ReactiveUserControl<ReinforcementEditorViewModel>
{
    /// <summary>
    /// Canvas pixels per section millimetre. It starts at 1.0 and keeps its last value whenever
    /// UpdateLayoutInternal returns early.
    /// </summary>
    private double _scale = 1.0;
    /// <summary>
    /// Canvas pixel position of the section's top-left corner. It is written only by
    /// UpdateLayoutInternal and read by drawing and hit mapping.
    /// </summary>
    private double _offsetX;
    private double _offsetY;
    /// <summary>
    /// Owns the click subscriptions of the side panel currently shown. It is kept apart from the
    /// activation disposables because it is replaced every time the panel is rebuilt, not once per
    /// activation.
    /// </summary>
    private CompositeDisposable _panelDisposables = new();

    public ReinforcementEditorView()
    {
        InitializeComponent();

        // Everything registered with d lives only while the view is active and is disposed on
        // deactivation.
        this.WhenActivated(d =>
        {
            // ViewModel → DataContext
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d);

            // WhenAnyValue emits the current values as soon as it is subscribed, so each of these
            // setups renders its initial state straight away.
            BindModeSelector(d);
            SetupCanvasSubscriptions(d);
            SetupModePanel(d);
        });
    }

    private void BindModeSelector(CompositeDisposable d)
    {
        // This is a two-way binding. The observable pushes the view model's mode into the toggle,
        // and the callback writes the user's choice back. It assumes ViewModel is set whenever the
        // toggle changes.
        ModeToggle.Bind(this.WhenAnyValue(x => x.ViewModel.CurrentMode),
            value => ViewModel!.CurrentMode = value)
            .DisposeWith(d);

        this.WhenAnyValue(x => x.ViewModel.CurrentMode)
            .Subscribe(mode =>
            {
                // These switch expressions have no discard arm, so a mode outside the three listed
                // would throw a SwitchExpressionException instead of leaving the text unchanged.
                ModeDescriptionText.Text = mode switch
                {
                    EditorPanelMode.Place => "Add bars to the section",
                    EditorPanelMode.Edit => "Select and modify existing bars",
                    EditorPanelMode.Review => "Review and export your design"
                };
                CanvasHintText.Text = mode switch
                {
                    EditorPanelMode.Place => "Click on the section to place bars",
                    EditorPanelMode.Edit => "Click bars to select them",
                    EditorPanelMode.Review => "Design review mode"
                };
            })
            .DisposeWith(d);
    }

    private void SetupCanvasSubscriptions(CompositeDisposable d)
    {
        // The pixel mapping depends on the canvas size, so a resize must recompute scale and
        // offsets before anything is redrawn.
        this.Events().SizeChanged
            .Subscribe(_ =>
            {
                UpdateLayoutInternal();
                RedrawPreview();
            })
            .DisposeWith(d);

        // Clicks are ignored unless the editor is in Place mode. Edit and Review never place bars
        // from the canvas.
        PreviewCanvas.Events().MouseLeftButtonDown
            .Where(_ => ViewModel?.CurrentMode == EditorPanelMode.Place)
            .Subscribe(e =>
            {
                var pos = e.GetPosition(PreviewCanvas);
                // This inverts the mapping used in RedrawPreview. X is measured from the section's
                // left edge, and Y is flipped so millimetres count upward from the bottom.
                // Example: scale 2, offsets (100, 50), height 300, click (160, 450) gives x = 30
                // and y = 300 − 200 = 100.
                var xMm = (pos.X - _offsetX) / _scale;
                var yMm = ViewModel!.SectionHeight - (pos.Y - _offsetY) / _scale;
                ViewModel.PlaceBar(xMm, yMm);
            })
            .DisposeWith(d);

        // This fires once with the current values, then whenever any of the four properties
        // reports a change. The Bars property must raise a change notification for the preview and
        // stats to refresh.
        this.WhenAnyValue(
                x => x.ViewModel.Bars,
                x => x.ViewModel.CurrentMode,
                x => x.ViewModel.SectionWidth,
                x => x.ViewModel.SectionHeight)
            .Subscribe(_ =>
            {
                UpdateLayoutInternal();
                RedrawPreview();
                UpdateStats();
            })
            .DisposeWith(d);
    }

    /// <summary>
    /// Fits the section into the canvas with uniform scaling and centres it. It returns without
    /// changes when there is no view model or the canvas has not been measured yet.
    /// </summary>
    private void UpdateLayoutInternal()
    {
        if (ViewModel is null || PreviewCanvas.ActualWidth == 0 || PreviewCanvas.ActualHeight == 0)
            return;

        var canvasW = PreviewCanvas.ActualWidth;
        // The bottom 50 px of the canvas are left out of the fitting height. Together with the −20
        // shift below, this keeps the drawing clear of the lower strip.
        var canvasH = PreviewCanvas.ActualHeight - 50;
        const int padding = 40;

        var availableWidth = canvasW - 2 * padding;
        var availableHeight = canvasH - 2 * padding;
        // When padding consumes the whole canvas, the previous scale and offsets stay in use.
        if (availableWidth <= 0 || availableHeight <= 0)
            return;

        var scaleX = availableWidth / ViewModel.SectionWidth;
        var scaleY = availableHeight / ViewModel.SectionHeight;
        // Taking the smaller scale keeps the aspect ratio true and the whole section visible.
        // Example: canvas 600×450 gives 520×320 available. A section 300×500 then gives scaleX ≈
        // 1.73 and scaleY = 0.64, so the scale is 0.64.
        _scale = System.Math.Min(scaleX, scaleY);

        var drawnW = ViewModel.SectionWidth * _scale;
        var drawnH = ViewModel.SectionHeight * _scale;
        // Continuing the example: the drawn size is 192×320 px, so offsetX = (600−192)/2 = 204 and
        // offsetY = (400−320)/2 − 20 = 20.
        _offsetX = (canvasW - drawnW) / 2;
        _offsetY = (canvasH - drawnH) / 2 - 20;
    }

    private void RedrawPreview()
    {
        // Every shape is rebuilt from scratch. Clearing happens before the guard, so the canvas is
        // left empty when there is no view model or the canvas has no width.
        PreviewCanvas.Children.Clear();
        if (ViewModel is null || PreviewCanvas.ActualWidth == 0) return;

        var secW = ViewModel.SectionWidth;
        var secH = ViewModel.SectionHeight;

        // Section rectangle
        var rect = new Rectangle
        {
            Width = secW * _scale,
            Height = secH * _scale,
            Stroke = (System.Windows.Media.Brush)FindResource("BrandPrimaryBrush"),
            StrokeThickness = 2,
            Fill = (System.Windows.Media.Brush)FindResource("BrandPrimarySubtleBrush")
        };
        Canvas.SetLeft(rect, _offsetX);
        Canvas.SetTop(rect, _offsetY);
        PreviewCanvas.Children.Add(rect);

        // Cursor for place mode
        PreviewCanvas.Cursor = ViewModel.CurrentMode == EditorPanelMode.Place
            ? System.Windows.Input.Cursors.Cross
            : System.Windows.Input.Cursors.Arrow;

        // A single fixed semi-transparent brush is shared by every bar ellipse in this redraw.
        var barFill = new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromArgb(200, 128, 0, 128));
        var barStroke = (System.Windows.Media.Brush)FindResource("BrandPrimaryBrush");

        foreach (var bar in ViewModel.Bars)
        {
            // Each bar's X and Y are its centre in section millimetres with Y measured upward.
            // Ellipses are positioned by their top-left corner, so half the pixel diameter is
            // subtracted. Example with scale 0.64, offsets (204, 20), height 500: a bar at (50,
            // 40) with diameter 16 gives centre (236, 314.4) and left/top (230.88, 309.28).
            var diameterPx = bar.Diameter * _scale;
            var halfPx = diameterPx / 2;
            var cx = _offsetX + bar.X * _scale;
            var cy = _offsetY + (secH - bar.Y) * _scale;
            var left = cx - halfPx;
            var top = cy - halfPx;

            var circle = new Ellipse
            {
                Width = diameterPx,
                Height = diameterPx,
                Fill = barFill,
                Stroke = barStroke,
                StrokeThickness = 1.5
            };
            Canvas.SetLeft(circle, left);
            Canvas.SetTop(circle, top);
            PreviewCanvas.Children.Add(circle);
        }
    }

    /// <summary>
    /// Refreshes the three summary texts from the bar count and the summed bar areas.
    /// </summary>
    private void UpdateStats()
    {
        if (ViewModel is null) return;
        var bars = ViewModel.Bars;
        if (bars.Count == 0)
        {
            BarCountText.Text = "0 bars";
            TotalAreaText.Text = "0 mm²";
            QuickStatsText.Text = "0 bars | 0 mm²";
        }
        else
        {
            var count = bars.Count;
            // Area comes from the catalog lookup per bar diameter, not from the drawn geometry.
            var totalArea = bars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
            // "bar" is singular only when the count is exactly 1.
            BarCountText.Text = $"{count} bar{(count == 1 ? "" : "s")}";
            TotalAreaText.Text = $"{totalArea:F0} mm²";
            QuickStatsText.Text = $"{count} bars | {totalArea:F0} mm²";
        }
    }

    // ══════════════════════════════════════════════════════════════════════
    // SIDE PANEL (dynamic content per mode with icons)
    // ══════════════════════════════════════════════════════════════════════

    private void SetupModePanel(CompositeDisposable d)
    {
        // A mode change updates the icon, title and subtitle, and then rebuilds the panel body for
        // that mode.
        this.WhenAnyValue(x => x.ViewModel.CurrentMode)
            .Subscribe(mode =>
            {
                PanelIcon.Glyph = mode switch
                {
                    EditorPanelMode.Place => Icons.Add,
                    EditorPanelMode.Edit => Icons.Edit,
                    EditorPanelMode.Review => Icons.Checkmark
                };
                PanelTitle.Text = mode switch
                {
                    EditorPanelMode.Place => "Place mode",
                    EditorPanelMode.Edit => "Edit mode",
                    EditorPanelMode.Review => "Review mode"
                };
                PanelSubtitle.Text = mode switch
                {
                    EditorPanelMode.Place => "Tools for adding bars",
                    EditorPanelMode.Edit => "Modify existing bars",
                    EditorPanelMode.Review => "Summary and export"
                };

                switch (mode)
                {
                    case EditorPanelMode.Place:
                        BuildPlacePanel();
                        break;
                    case EditorPanelMode.Edit:
                        BuildEditPanel();
                        break;
                    case EditorPanelMode.Review:
                        BuildReviewPanel();
                        break;
                }
            })
            .DisposeWith(d);

        // Refresh Edit/Review when bars change
        this.WhenAnyValue(x => x.ViewModel.Bars)
            .Where(_ => ViewModel?.CurrentMode is EditorPanelMode.Edit or EditorPanelMode.Review)
            .Subscribe(_ =>
            {
                // The filter above already limits this to Edit or Review, so the else branch is
                // Review. The Place panel shows no bar data and is not rebuilt when bars change.
                if (ViewModel!.CurrentMode == EditorPanelMode.Edit)
                    BuildEditPanel();
                else
                    BuildReviewPanel();
            })
            .DisposeWith(d);
    }

    /// <summary>
    /// Disposing the old container unsubscribes every click handler of the previous panel's
    /// buttons. A new container is needed because a disposed CompositeDisposable immediately
    /// disposes anything added to it later.
    /// </summary>
    private void ResetPanelDisposables()
    {
        _panelDisposables.Dispose();
        _panelDisposables = new CompositeDisposable();
    }

    /// <summary>
    /// Builds the diameter picker, the quick-place buttons and a line showing the selected diameter
    /// with its area.
    /// </summary>
    private void BuildPlacePanel()
    {
        if (ViewModel is null) return;
        ResetPanelDisposables();
        PanelContent.Children.Clear();

        PanelContent.Children.Add(new TextBlock
        {
            Text = "Select Diameter",
            FontSize = 12, FontWeight = System.Windows.FontWeights.Medium,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // The 10.0 literal makes the whole array double, matching SelectedDiameter.
        var diameters = new[] { 10.0, 12, 14, 16, 20, 25, 32 };
        var grid = new WrapPanel { Margin = new Thickness(0, 0, 0, 16) };
        foreach (var dia in diameters)
        {
            var btn = new Button
            {
                Content = $"Ø{dia:F0}",
                Margin = new Thickness(0, 0, 4, 4),
                Padding = new Thickness(10, 4, 10, 4)
            };
            // The selected diameter is matched with a 0.1 tolerance rather than exact equality,
            // because both values are doubles. The style is attached as a resource reference, so
            // it follows later resource changes.
            btn.SetResourceReference(FrameworkElement.StyleProperty,
                System.Math.Abs(dia - ViewModel!.SelectedDiameter) < 0.1 ? "PrimaryButtonStyle" : "SecondaryButtonStyle");
            var d = dia;
            // The click stores the diameter and rebuilds the whole panel, so the highlighted
            // button and the info line update. That rebuild also disposes the subscription that is
            // currently running.
            btn.Events().Click.Subscribe(_ => { ViewModel.SelectedDiameter = d; BuildPlacePanel(); })
                .DisposeWith(_panelDisposables);
            grid.Children.Add(btn);
        }
        PanelContent.Children.Add(grid);

        PanelContent.Children.Add(new TextBlock
        {
            Text = "Quick Place",
            FontSize = 12, FontWeight = System.Windows.FontWeights.Medium,
            Margin = new Thickness(0, 0, 0, 8)
        });

        var quickPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
        var btnBottom = new Button { Content = "Add Bottom Row", HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 4) };
        btnBottom.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
        // Each quick-place button delegates to the view model. Placement rules live there, not in
        // the view.
        btnBottom.Events().Click.Subscribe(_ => ViewModel.AddRow(SlabFaceRegion.Bottom)).DisposeWith(_panelDisposables);
        quickPanel.Children.Add(btnBottom);

        var btnTop = new Button { Content = "Add Top Row", HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 4) };
        btnTop.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
        btnTop.Events().Click.Subscribe(_ => ViewModel.AddRow(SlabFaceRegion.Top)).DisposeWith(_panelDisposables);
        quickPanel.Children.Add(btnTop);

        var btnCorners = new Button { Content = "Add 4 Corners", HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
        btnCorners.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
        btnCorners.Events().Click.Subscribe(_ => ViewModel.AddCorners()).DisposeWith(_panelDisposables);
        quickPanel.Children.Add(btnCorners);

        PanelContent.Children.Add(quickPanel);

        // Shows the catalog area for the selected diameter, formatted with no decimal places.
        var selDia = ViewModel.SelectedDiameter;
        var info = new TextBlock
        {
            Text = $"Selected: Ø{selDia:F0} (A = {ReinforcementBarCatalog.BarAreaMm2(selDia):F0} mm²)",
            FontSize = 11,
            Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorTertiaryBrush"),
            FontStyle = System.Windows.FontStyles.Italic
        };
        PanelContent.Children.Add(info);
    }

    /// <summary>
    /// Shows bars grouped by computed layer, with per-diameter +/− controls, a per-layer Clear
    /// button and a Clear All button.
    /// </summary>
    private void BuildEditPanel()
    {
        if (ViewModel is null) return;
        ResetPanelDisposables();
        PanelContent.Children.Clear();
        var bars = ViewModel.Bars;

        // When there are no bars, only a hint is shown and the method returns before any group or
        // Clear All button is created.
        if (bars.Count == 0)
        {
            PanelContent.Children.Add(new TextBlock
            {
                Text = "No bars to edit.\nSwitch to Place mode to add bars.",
                FontSize = 12, FontStyle = System.Windows.FontStyles.Italic,
                Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorTertiaryBrush"),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            });
            return;
        }

        // The layer is derived by the view model from each bar's Y. Groups are ordered by the Y of
        // the first bar in each group, descending, so the group whose first bar lies highest is
        // listed first.
        var grouped = bars
            .GroupBy(b => ViewModel.GetComputedLayer(b.Y))
            .OrderByDescending(g => g.First().Y);

        foreach (var layer in grouped)
        {
            var border = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("SubtleFillColorTertiaryBrush"),
                CornerRadius = (CornerRadius)FindResource("RadiusMD"),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var stack = new StackPanel();

            var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.Children.Add(new TextBlock
            {
                Text = $"{SlabFaceRegions.DisplayName(layer.Key)} layer",
                FontSize = 10, FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = (System.Windows.Media.Brush)FindResource("BrandPrimaryBrush"),
                VerticalAlignment = VerticalAlignment.Center
            });

            var clearBtn = new Button { Content = "Clear", Padding = new Thickness(6, 2, 6, 2) };
            clearBtn.SetResourceReference(FrameworkElement.StyleProperty, "DestructiveButtonStyle");
            // The key is copied to a local so that each layer's button closures capture their own
            // layer.
            var layerKey = layer.Key;
            clearBtn.Events().Click.Subscribe(_ => ViewModel.ClearLayer(layerKey)).DisposeWith(_panelDisposables);
            Grid.SetColumn(clearBtn, 1);
            headerGrid.Children.Add(clearBtn);
            stack.Children.Add(headerGrid);

            // Diameters within a layer appear in the order their first bar occurs in Bars, because
            // LINQ GroupBy keeps first-occurrence order.
            foreach (var diaGroup in layer.GroupBy(b => b.Diameter))
            {
                var diaRow = new Grid { Margin = new Thickness(0, 0, 0, 4) };
                diaRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                diaRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                diaRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                diaRow.Children.Add(new TextBlock
                {
                    Text = $"{diaGroup.Count()}× Ø{diaGroup.Key:F0}",
                    FontSize = 12, VerticalAlignment = VerticalAlignment.Center
                });

                var plusBtn = new Button { Content = "+", Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(0, 0, 4, 0) };
                plusBtn.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
                var dia = diaGroup.Key;
                // Both + and − act on the pair of this layer and this diameter.
                plusBtn.Events().Click.Subscribe(_ => ViewModel.AddOneBar(layerKey, dia)).DisposeWith(_panelDisposables);
                Grid.SetColumn(plusBtn, 1);
                diaRow.Children.Add(plusBtn);

                var minusBtn = new Button { Content = "−", Padding = new Thickness(6, 2, 6, 2) };
                minusBtn.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
                minusBtn.Events().Click.Subscribe(_ => ViewModel.RemoveOneBar(layerKey, dia)).DisposeWith(_panelDisposables);
                Grid.SetColumn(minusBtn, 2);
                diaRow.Children.Add(minusBtn);
                stack.Children.Add(diaRow);
            }

            // The layer total sums the catalog area of each bar in the layer.
            var areaTotal = layer.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
            stack.Children.Add(new TextBlock
            {
                Text = $"Total: {areaTotal:F0} mm²",
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorSecondaryBrush"),
                Margin = new Thickness(0, 6, 0, 0)
            });

            border.Child = stack;
            PanelContent.Children.Add(border);
        }

        var clearAllBtn = new Button
        {
            Content = "Clear All Bars",
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 8, 0, 0)
        };
        clearAllBtn.SetResourceReference(FrameworkElement.StyleProperty, "DestructiveButtonStyle");
        clearAllBtn.Events().Click.Subscribe(_ => ViewModel.ClearAllBars()).DisposeWith(_panelDisposables);
        PanelContent.Children.Add(clearAllBtn);
    }

    /// <summary>
    /// Shows a 2×2 summary of count, total area and top/bottom areas, followed by a schedule
    /// grouped by diameter.
    /// </summary>
    private void BuildReviewPanel()
    {
        if (ViewModel is null) return;
        ResetPanelDisposables();
        PanelContent.Children.Clear();
        var bars = ViewModel.Bars;

        if (bars.Count == 0)
        {
            PanelContent.Children.Add(new TextBlock
            {
                Text = "No bars to review.\nAdd bars first to see the summary.",
                FontSize = 12, FontStyle = System.Windows.FontStyles.Italic,
                Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorTertiaryBrush"),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            });
            return;
        }

        var card = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("BrandPrimarySubtleBrush"),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 12)
        };

        var info = new StackPanel();
        info.Children.Add(new TextBlock
        {
            Text = "Design summary",
            FontSize = 10, FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("BrandPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 12)
        });

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var totalArea = bars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
        AddStatCell(grid, "Total Bars", bars.Count.ToString(), 0, 0);
        AddStatCell(grid, "Total Area", $"{totalArea:F0} mm²", 0, 1);

        // Only bars whose computed layer is Bottom or Top count toward these two cells. Total Area
        // includes every bar.
        var asBottom = bars.Where(b => ViewModel.GetComputedLayer(b.Y) == SlabFaceRegion.Bottom)
            .Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
        var asTop = bars.Where(b => ViewModel.GetComputedLayer(b.Y) == SlabFaceRegion.Top)
            .Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
        AddStatCell(grid, "Bottom As", $"{asBottom:F0} mm²", 1, 0);
        AddStatCell(grid, "Top As", $"{asTop:F0} mm²", 1, 1);

        info.Children.Add(grid);
        card.Child = info;
        PanelContent.Children.Add(card);

        PanelContent.Children.Add(new TextBlock
        {
            Text = "Bar Schedule",
            FontSize = 12, FontWeight = System.Windows.FontWeights.Medium,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // The schedule lists diameters from largest to smallest, one row per distinct diameter.
        foreach (var diaGroup in bars.GroupBy(b => b.Diameter).OrderByDescending(g => g.Key))
        {
            var row = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("SubtleFillColorTertiaryBrush"),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var rowGrid = new Grid();
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            rowGrid.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = 12, Height = 12,
                Fill = (System.Windows.Media.Brush)FindResource("BrandPrimaryBrush"),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            });

            var nameTb = new TextBlock
            {
                Text = $"Ø{diaGroup.Key:F0}  ×  {diaGroup.Count()}",
                FontSize = 12, VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(nameTb, 1);
            rowGrid.Children.Add(nameTb);

            var areaTb = new TextBlock
            {
                Text = $"{diaGroup.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter)):F0} mm²",
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorSecondaryBrush"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(areaTb, 2);
            rowGrid.Children.Add(areaTb);

            row.Child = rowGrid;
            PanelContent.Children.Add(row);
        }
    }

    /// <summary>
    /// Places a small label above a larger value in the given row and column. The grid must already
    /// define that row and column, as the 2×2 grid in BuildReviewPanel does.
    /// </summary>
    private void AddStatCell(Grid grid, string label, string value, int row, int col)
    {
        var cell = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
        cell.Children.Add(new TextBlock
        {
            Text = label, FontSize = 10,
            Foreground = (System.Windows.Media.Brush)FindResource("TextFillColorTertiaryBrush")
        });
        cell.Children.Add(new TextBlock
        {
            Text = value, FontSize = 14, FontWeight = System.Windows.FontWeights.SemiBold
        });
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, col);
        grid.Children.Add(cell);
    }
}
