using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.UI.Charts.Theming;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using Splat;

namespace ZalroNo.Section.WPF.Views.Visualization;

public partial class SectionVisualizationView : ReactiveUserControl<SectionVisualizationViewModel>
{
    /// <summary>
    /// WPF raises this callback only when the value actually changes, so the default false is never
    /// pushed to the Section tab.
    /// </summary>
    public static readonly DependencyProperty ReserveSectionToolbarRowProperty = DependencyProperty.Register(
        nameof(ReserveSectionToolbarRow),
        typeof(bool),
        typeof(SectionVisualizationView),
        new PropertyMetadata(false, (view, change) =>
        {
            ((SectionVisualizationView)view).SectionTab.ReserveToolbarRow((bool)change.NewValue!);
        }));

    /// <summary>
    /// When <c>true</c>, the Section tab's toolbar row is kept at its reserved
    /// height. Default <c>false</c>.
    /// </summary>
    public bool ReserveSectionToolbarRow
    {
        get => (bool)GetValue(ReserveSectionToolbarRowProperty);
        set => SetValue(ReserveSectionToolbarRowProperty, value);
    }

    private readonly SectionViewportController _viewport;
    private IDisposable? _themeSubscription;

    public SectionVisualizationView()
    {
        // Clear any data context explicitly set in XAML
        DataContext = null;

        InitializeComponent();

        // The controller is created after InitializeComponent because it needs the named elements
        // that the XAML creates.
        _viewport = new SectionViewportController(this);

        // Track theme changes for background texture updates
        IDisposable WatchTheme() => Locator.Current.GetService<IChartThemeService>()!.ThemeChanged
            .Subscribe(_ => UpdateGridTexture());
        _themeSubscription = WatchTheme();

        // Clean up subscription on unload; loading the view again subscribes again and redraws
        // the texture for a theme changed meanwhile
        Unloaded += (s, e) =>
        {
            _themeSubscription?.Dispose();
            _themeSubscription = null;
        };
        Loaded += (s, e) =>
        {
            if (_themeSubscription is not null) return;
            _themeSubscription = WatchTheme();
            UpdateGridTexture();
        };

        // Initial texture creation
        UpdateGridTexture();

        this.WhenActivated(d =>
        {
            // Propagate ViewModel to tab sub-views
            this.WhenAnyValue(x => x.ViewModel).Subscribe(vm =>
            {
                // Setting DataContext here, and clearing it in the constructor, means XAML
                // bindings only ever see the current ViewModel.
                DataContext = vm;
                SectionTab.ViewModel = vm;
                MeshTab.ViewModel = vm;
                CompressionTab.ViewModel = vm;
                // The Strain-Force tab takes the nested diagram view model rather than the whole
                // view model. It receives null when the ViewModel is null.
                StrainForceTab.ViewModel = vm?.StrainForceDiagram;
            }).DisposeWith(d);

            // Set up subscriptions once the ViewModel is available
            this.WhenAnyValue(x => x.ViewModel)
                .Where(vm => vm != null)
                .Take(1)
                .Subscribe(_ =>
                {
                    BindSharedControls(d);
                    SectionTab.Bind(d, _viewport);
                    MeshTab.Bind(d);
                    CompressionTab.Bind(d);
                    StrainForceTab.Bind(d);
                    _viewport.Bind(d);
                    // This runs after the tab and viewport Bind calls, so it subscribes to tab
                    // events only once those tabs are bound.
                    SetupViewModelSubscriptions(d);
                })
                .DisposeWith(d);
        });
    }

    #region Grid Background

    public static readonly DependencyProperty GridBrushProperty =
        DependencyProperty.Register(nameof(GridBrush), typeof(Brush), typeof(SectionVisualizationView));

    public Brush? GridBrush
    {
        get => (Brush?)GetValue(GridBrushProperty);
        set => SetValue(GridBrushProperty, value);
    }

    private void UpdateGridTexture()
    {
        // TryCreateBrush may return null. In that case the previous brush is kept instead of being
        // cleared.
        var brush = PreviewGridTexture.TryCreateBrush();
        if (brush != null)
            GridBrush = brush;
    }

    #endregion

    #region Strip Trailing Content

    public static readonly DependencyProperty StripTrailingContentProperty =
        DependencyProperty.Register(nameof(StripTrailingContent), typeof(object), typeof(SectionVisualizationView));

    public object? StripTrailingContent
    {
        get => GetValue(StripTrailingContentProperty);
        set => SetValue(StripTrailingContentProperty, value);
    }

    #endregion

    #region Shared Control Bindings

    /// <summary>
    /// Binds controls that span the tabs and live outside their containers:
    /// the tab selector, the load case picker, and the strip's trailing cluster.
    /// </summary>
    private void BindSharedControls(CompositeDisposable d)
    {
        this.Bind(ViewModel, x => x.SelectedTabIndex, x => x.VisualizationTabControl.SelectedIndex).DisposeWith(d);

        // Optional tabs follow the view model's visibility predicates
        this.WhenAnyValue(x => x.ViewModel.HasLoadCases)
            .Subscribe(has => CompressionTabItem.Visibility = has.ToVisibility()).DisposeWith(d);
        this.WhenAnyValue(x => x.ViewModel.IsStrainForceTabVisible)
            .Subscribe(visible => StrainForceTabItem.Visibility = visible.ToVisibility()).DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.Picker, v => v.Picker.ViewModel).DisposeWith(d);

        // The picker cluster is shown only while ShowPicker is true and IsInspecting is false.
        StripClusterBinder.Bind(
            Picker,
            StripTrailing,
            VisualizationTabControl,
            this.WhenAnyValue(
                x => x.ViewModel.Picker.ShowPicker,
                x => x.ViewModel.Picker.IsInspecting,
                (show, inspecting) => show && !inspecting),
            d);
    }

    #endregion

    #region ViewModel Subscriptions

    private void SetupViewModelSubscriptions(CompositeDisposable d)
    {
        var chrome = SectionPreviewChrome.For(this);

        // Provide the glyph halo probe to the ViewModel; on dispose it is unset
        // unless another provider has replaced it in the meantime.
        this.WhenAnyValue(x => x.ViewModel).WhereNotNull().Subscribe(vm =>
        {
            Func<SectionGlyph, GlyphHalo?> haloProvider =
                glyph => GlyphHaloProbe.Measure(SectionTab, glyph);
            // Each ViewModel that arrives gets its own provider. Its reset is tied to the
            // activation, so it runs on deactivation rather than on a ViewModel swap.
            vm.GlyphHaloProvider = haloProvider;
            Disposable.Create(() =>
            {
                if (vm.GlyphHaloProvider == haloProvider)
                    vm.GlyphHaloProvider = null;
            }).DisposeWith(d);

            // Handle zoom extents request
            vm.Viewport.ZoomExtentsRequested
                .Subscribe(_viewport.RequestFit).DisposeWith(d);

            // Center canvases when dimensions change
            vm.WhenAnyValue(x => x.SectionWidth, x => x.SectionHeight)
                .Subscribe(_ => _viewport.CenterCanvases()).DisposeWith(d);
        }).DisposeWith(d);

        // Re-center canvases when a section preview border changes size
        Observable.Merge(chrome.All.Select(tab => tab.Border.Events().SizeChanged))
            .Subscribe(_ =>
            {
                // Centring runs on every size change. Zoom is reapplied only when auto zoom is on.
                _viewport.CenterCanvases();

                // Re-apply auto zoom if enabled (drawing size changed)
                if (ViewModel?.Viewport.IsAutoZoomEnabled == true)
                {
                    // ReactiveCommand.Execute is cold. Without Subscribe the zoom extents would
                    // never run.
                    ViewModel.Viewport.ZoomExtentsCommand.Execute().Subscribe();
                }
            })
            .DisposeWith(d);

        // Re-apply auto zoom when fit input changes
        Observable.Merge(SectionTab.FitInputChanged, MeshTab.FitInputChanged, CompressionTab.FitInputChanged)
            .Subscribe(_ =>
            {
                // Re-apply auto zoom if enabled
                if (ViewModel?.Viewport.IsAutoZoomEnabled == true)
                {
                    // Fit inputs come only from the Section, Mesh and Compression tabs.
                    // Strain-Force changes never trigger auto zoom.
                    ViewModel.Viewport.ZoomExtentsCommand.Execute().Subscribe();
                }
            })
            .DisposeWith(d);

        // Center canvases on first layout (canvases have final size after Loaded)
        this.Events().Loaded.Subscribe(_ => _viewport.CenterCanvases()).DisposeWith(d);

        // Center canvases once viewport has valid content bounds
        this.WhenAnyValue(x => x.ViewModel)
            .Where(vm => vm != null)
            .Take(1)
            .SelectMany(vm => vm.WhenAnyValue(x => x.Viewport.ContentBounds)
                .Where(b => !b.IsEmpty && b.Width > 0 && b.Height > 0)
                .Take(1)
                .Select(_ => vm))
            .Subscribe(vm =>
            {
                // Centring comes first so that the initial zoom extents works on canvases that are
                // already centred.
                _viewport.CenterCanvases();

                // Apply auto zoom if enabled (initial zoom extents on load)
                if (vm.Viewport.IsAutoZoomEnabled)
                    vm.Viewport.ZoomExtentsCommand.Execute().Subscribe();
            })
            .DisposeWith(d);
    }

    #endregion
}
