/*
 * Holds the state of one strain and force diagram and derives from it the badge, neutral-axis and
 * stress-block values the view binds to. Setting State re-raises change notices for those derived
 * values, and RebuildDiagram turns drawn data into visuals at the given panel widths. Pop-out
 * requests go out through a subject, which Dispose releases along with the viewport.
 */
using System.Reactive;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;


namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    public sealed partial class StrainForceDiagramViewModel : ReactiveObject, IDisposable
    {
        public DrawnStateViewModel DrawnState { get; }
        /// <summary>
        /// Starts true; nothing in this class changes it.
        /// </summary>
        [Reactive] private bool _isOnScreen = true;
        private readonly Subject<Unit> _popOutRequested = new();
        public IObservable<Unit> PopOutRequested => _popOutRequested;
        public StrainForceViewportViewModel StrainForceViewport { get; } = new();
        /// <summary>
        /// Assigns the initial state to the field directly, so no change notices are raised for it.
        /// </summary>
        public StrainForceDiagramViewModel(DrawnStateViewModel drawnState, StrainForceDiagramState state)
        {
            DrawnState = drawnState;
            _state = state;
        }

        public StrainForceDiagramState State
        {
            get => _state;
            set
            {
                // The four derived properties are raised after every set, even when
                // RaiseAndSetIfChanged found the value unchanged.
                this.RaiseAndSetIfChanged(ref _state, value);
                this.RaisePropertyChanged(nameof(DiagramStageBadgeText));
                this.RaisePropertyChanged(nameof(DiagramNADepthFormatted));
                this.RaisePropertyChanged(nameof(DiagramNADepthUnit));
                this.RaisePropertyChanged(nameof(IsUltimateStressBlock));
            }
        }

        /// <summary>
        /// Each derived value reads only a Drawn state; any other state gives an empty string or
        /// false.
        /// </summary>
        public string DiagramStageBadgeText => (State as StrainForceDiagramState.Drawn)?.StageText ?? string.Empty;
        public string DiagramNADepthFormatted => (State as StrainForceDiagramState.Drawn)?.NeutralAxisDepth ?? string.Empty;
        public string DiagramNADepthUnit => (State as StrainForceDiagramState.Drawn)?.NeutralAxisUnit ?? string.Empty;
        public bool IsUltimateStressBlock => (State as StrainForceDiagramState.Drawn)?.IsUltimateStressBlock ?? false;

        public void RequestPopOut() => _popOutRequested.OnNext(Unit.Default);

        /// <summary>
        /// Rebuilds the diagram's visuals at the current draw-area widths.
        /// </summary>
        public void RebuildDiagram(StrainForcePanelLayout panels, double pixelsPerDip)
        {
            // A non-drawn state returns early and leaves the previous visuals in place.
            if (State is not StrainForceDiagramState.Drawn drawn)
            {
                return;
            }

            var model = StrainForceDiagramRenderer.Build(drawn.Data, panels,
                StrainForceDiagramLabelMeasurer.At(pixelsPerDip));
            DiagramVisuals = StrainForceDiagramVisuals.From(model);
        }

        public void Dispose()
        {
            StrainForceViewport.Dispose();
            _popOutRequested.Dispose();
        }
        private StrainForceDiagramState _state;
        /// <summary>
        /// Set only by RebuildDiagram within this class.
        /// </summary>
        [Reactive] private StrainForceDiagramVisuals _diagramVisuals;
        [Reactive] private string _capacityMRdxSubscript = string.Empty;
        [Reactive] private string _capacityMRdySubscript = string.Empty;
        [Reactive] private InlineMathProse _diagramStressStateVerdict = InlineMathProse.Empty;
        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        [Reactive] private string _diagramCrackRiskDisclosure;
        [Reactive] private bool _isDiagramGhosted;
    }
}
