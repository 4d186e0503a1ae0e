using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Projections;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UnitsNet;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.UI;

namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    /// <summary>
    /// The ViewModel for the entire visualization area. It orchestrates the main section view
    /// and the stress-strain diagram view based on data from the StateStore.
    /// </summary>
    public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
    {
        /// <summary>
        /// Holds the subscriptions this view model owns, so they are released together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        private readonly IPopoutWindowService _popoutWindowService;
        private readonly IConcreteSectionProvider _sectionProvider;
        private readonly IStressResultsProvider _stressResultsProvider;
        private readonly StateStore _stateStore;
        private readonly ICoverAdequacyService _coverAdequacyService;
        private CPGeom _currentGeometry;
        private Rect _currentBounds;

        public Rect2D ToppingBounds { get; private set; }

        public MeshFieldViewModel MeshField { get; }
        private Rect2D _barsBounds;
        // Cache of resolved bar label obstacles handed to the viewport's label solve.
        private readonly BehaviorSubject<IReadOnlyList<LabelObstacle>> _barLabelObstacles = new(Array.Empty<LabelObstacle>());
        private Rect2D _strandsBounds;

        private double _stirrupDiameter;

        // Owed-draw state for the two result-invalidated layers: each keeps drawing its
        // retained shapes while the re-solve is in flight.
        private readonly OwedDraw _compressionOwed = new();
        /// <summary>
        /// Each result-invalidated layer keeps its own owed state, so the compression layer and the
        /// diagram track their retained drawing separately.
        /// </summary>
        private readonly OwedDraw _diagramOwed = new();

        // Set when the one-shot auto-follow switched tabs for a check-row inspection; the
        // remembered tab is restored once that inspection clears.
        private int? _tabBeforeInspection;

        [Reactive]
        private bool _showNeutralAxis;
        [Reactive]
        private bool _showUlsLoadPathLink;

        [Reactive]
        private AnalysisStage _currentStage;
        [Reactive]
        private DimensionLineData _dimensionLineData;
        [Reactive]
        private ForceArrowVisibility _forceArrowVisibility;

        /// <summary>
        /// The user's session Show/Hide toggle for the force arrows, held as an overlay on
        /// <see cref="ForceArrowVisibility"/>: null means "follow the automatic default".
        /// </summary>
        [Reactive]
        private bool? _userForceArrowsToggle;

        [Reactive]
        private GeometryGroup _compressionHatchLinesGeometry;
         [Reactive] private string _stageBadgeText;
         [Reactive] private string _neutralAxisDepthFormatted;
         [Reactive] private string _neutralAxisDepthUnit;

        /// <summary>
        /// Compression layer's state caption.
        /// </summary>
        [Reactive] private string _compressionStateCaption;
         [ObservableAsProperty] private string _capacityMRdxSubscript = "x";
         [ObservableAsProperty] private string _capacityMRdySubscript = "y";

         /// <summary>
         /// True when the current result supports biaxial bending.
         /// </summary>
         [Reactive]
         private bool _isBiaxial;

         // True while a section is loaded and no load case is selected; drives the
         // empty-state text.

        /// <summary>
        /// Toggles the Strain–Force tab's visibility.
        /// </summary>
        [Reactive]
        private bool _isStrainForceTabVisible;

        private bool _disposed;

        #region LoadCases
        public LoadGroupingPickerViewModel Picker { get; }
        #endregion
        #region Section preview viewport (top tab)
        public SectionViewportViewModel Viewport { get; }

        #region Bars Tab
        public BarInteractionViewModel BarInteraction { get; }
        public ReactiveCommand<Unit, Unit> OpenUlsLoadPathSettingsCommand { get; }
        #endregion

        #region Annotations Tab
        /// <summary>
        /// Annotations tab view model.
        /// </summary>
        public SectionAnnotationsViewModel Annotations { get; }
        /// <summary>
        /// Drawn-state tab view model.
        /// </summary>
        public DrawnStateViewModel DrawnState { get; }
        #endregion

        #region Strain–Force diagram tab
        public StrainForceDiagramViewModel StrainForceDiagram { get; }
        #endregion
        #endregion

        /// <summary>
        /// Null when the index matches no known tab, so callers must handle the no-tab case.
        /// </summary>
        internal SectionPreviewTab? SelectedTab => SectionPreviewTabs.OfIndex(SelectedTabIndex);

        public Func<SectionGlyph, GlyphHalo?>? GlyphHaloProvider { get; set; }
        #region Tabs
        // One-shot auto-follow: a check-row inspection that shows on the Strain–Force tab
        // switches there, remembering the previous tab; once the inspection clears, the
        // remembered tab is restored.
        private void FollowInspection(InspectedCheck? inspected)
        {
            // A null inspection means the inspection was cleared. This is the only path that
            // restores a tab.
            if (inspected is not { } check)
            {
                // Restore only when the auto-follow did the switch. A clear with nothing
                // remembered leaves the user's current tab alone.
                if (_tabBeforeInspection is { } restore)
                {
                    // Clear the memory before restoring, so the next inspection captures the tab
                    // the user is on at that time rather than an old one.
                    _tabBeforeInspection = null;
                    // The argument can lag behind the store. If the store already holds a new
                    // inspection, the remembered tab is dropped without jumping back, so the view
                    // stays where the newer inspection put it.
                    if (_stateStore.CurrentUiState.InspectedCheck is null)
                        SelectedTabIndex = restore;
                }
                return;
            }

            // Checks that do not draw on the Strain–Force tab leave both the selected tab and any
            // remembered tab unchanged. A tab remembered by an earlier inspection stays pending
            // until the inspection clears.
            if (!CheckRowDrawing.ShowsStrainForce(check.Check))
                return;

            // Capture once: a second check-row inspect must keep the original remembered tab.
            var before = _tabBeforeInspection ?? SelectedTabIndex;
            // Record the remembered tab before switching, even when the Strain–Force tab is hidden
            // and the switch does nothing. The later clear then still restores it. For example,
            // from tab 2, a first inspect remembers 2 and a second inspect keeps 2. Clearing
            // returns to 2, even if the user moved to another tab in between.
            _tabBeforeInspection = before;
            ShowStrainForce();
        }

        /// <summary>
        /// Switches to the Strain–Force tab when it is visible.
        /// </summary>
        public void ShowStrainForce()
        {
            // When the tab is hidden, this does nothing, so the selected index is never moved onto
            // a hidden tab.
            if (IsStrainForceTabVisible)
                SelectedTabIndex = SectionPreviewTabs.IndexOf(SectionPreviewTab.StrainForce);
        }

        /// <summary>
        /// An index with no known tab still yields text, such as "Unknown(7)", instead of null.
        /// </summary>
        private static string PreviewTabName(int index)
            => SectionPreviewTabs.OfIndex(index)?.ToString() ?? $"Unknown({index})";
        #endregion
    }
}
