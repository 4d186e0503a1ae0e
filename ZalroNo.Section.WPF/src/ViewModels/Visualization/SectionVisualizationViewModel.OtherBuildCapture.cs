/*
 * Turns one load case, section, bar list and input bundle into observable strain and force diagram
 * passes, by one of three routes: a characteristic-level draw, a staged draw, or a full
 * computation at the load case's own limit state. Each route wraps its work in jyk or jyj and
 * yields a Settled pass, except that an SLS case with no stress result yet yields Hold. The
 * limit-state route checks SLS availability before doing any work. For ULS cases it projects the
 * capacity point first and withholds the diagram when no projection exists.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI;
using ReactiveUI;


namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
    {
        /// <summary>
        /// Captures the inputs that one diagram request needs; the lambdas below read these fields
        /// when they run, not when the method is called.
        /// </summary>
        private sealed class StrainForceDiagramCapture
        {
            public LoadCombinationState loadCase;
            public ConcreteSection section;
            public SectionVisualizationViewModel.dua inputs;
            public ImmutableList<ReinforcementBarState> bars;

            /// <summary>
            /// Passes the tuple's Item7, Rest.Item1, the bars, Item6 and Rest.Item2 to the view's
            /// own draw, and settles with no capacity point.
            /// </summary>
            internal IObservable<StrainForcePass> DrawAtCharacteristic(StrainForceView.AtCharacteristic at)
            {
                return SectionVisualizationViewModel.jyk(() => new StrainForcePass.Settled(
                    StrainForceDiagramState.Of(at.Draw(
                        inputs.x.Item7, inputs.x.Rest.Item1, bars, inputs.x.Item6, inputs.x.Rest.Item2), loadCase),
                    null));
            }

            /// <summary>
            /// Maps each staged outcome to a diagram state: drawn data is shown, a missing demand
            /// or an unmet prerequisite becomes an awaiting-input message, and stresses past the
            /// tensile strength withhold the diagram.
            /// </summary>
            internal IObservable<StrainForcePass> DrawStaged(StrainForceView.Staged staged)
            {
                return SectionVisualizationViewModel.jyk(() =>
                {
                    StrainForceDiagramState state = staged.Draw(inputs.x.Rest.Item4, inputs.x.Rest.Item5, inputs.x.Item7, bars) switch
                    {
                        StagedStrainForceDiagram.Drawn drawn =>
                            new StrainForceDiagramState.Drawn(drawn.Data),
                        StagedStrainForceDiagram.NoDemand =>
                            new StrainForceDiagramState.AwaitingInput("Enter forces to view the strain and force diagram"),
                        StagedStrainForceDiagram.WaitingOn waiting =>
                            new StrainForceDiagramState.AwaitingInput(waiting.Reason),
                        StagedStrainForceDiagram.PastTheTensileStrength =>
                            new StrainForceDiagramState.Withheld(
                                "The staged stresses exceed the tensile strength of a concrete, so the uncracked reading does not hold."),
                    };

                    return new StrainForcePass.Settled(state, null);
                });
            }

            internal IObservable<StrainForcePass> ComputeAtLimitState()
            {
                // Stays null outside SLS cases and is handed to the diagram computation as is.
                StressAnalysisResult slsStress = null;
                if (loadCase.LimitState.IsSls())
                {
                    // A null withheld record counts as not withheld; a withheld case returns
                    // before the stress lookup.
                    if (inputs.x.Rest.Item7?.IsWithheld(loadCase.Id) ?? false)
                    {
                        return SectionVisualizationViewModel.jyj(SectionVisualizationViewModel.CrackedDiagramNotComputed);
                    }

                    // A missing result map, or no entry for this case id, makes the pass hold
                    // instead of settling, and no diagram is computed.
                    if (inputs.x.Rest.Item6 == null || !inputs.x.Rest.Item6.TryGetValue(loadCase.Id, out slsStress))
                    {
                        return Observable.Return<StrainForcePass>(new StrainForcePass.Hold());
                    }
                }

                return SectionVisualizationViewModel.jyk(() =>
                {
                using (PerformanceLogger.Time("SectionVis.ComputeStrainForceDiagram"))
                {
                    // At an ULS case the view first traces the applied
                    // moment's direction from the zero-moment state to the
                    // cross-section's M_Rd; a direction with no moment
                    // resistance has no failure state to draw.
                    bool tracesUntilCapacity = loadCase.LimitState
                        is LimitState.Uls or LimitState.UlsAccidental or LimitState.UlsSeismic;
                    // Only the three ULS limit states project; any other state keeps projection
                    // null and skips the withhold check below.
                    CompressionZoneProjection? projection =
                        tracesUntilCapacity
                            ? CompressionZoneProjection.FromUls(section, loadCase, inputs.x.Item7,
                                inputs.x.Rest.Item1, inputs.x.Item6, inputs.x.Rest.Item2)
                            : null;

                    if (tracesUntilCapacity && projection is null)
                    {
                        return new StrainForcePass.Settled(new StrainForceDiagramState.Withheld(
                            "With N held at the design value, the section has no moment resistance in the direction of the applied moment, so there is no failure state to draw."), null);
                    }

                    // The projection's capacity point rides along with the drawn state; it is null
                    // whenever no projection was made.
                    return new StrainForcePass.Settled(
                        StrainForceDiagramState.Of(
                            StrainForceDiagramService.Compute(section, loadCase, inputs.x.Item7,
                                inputs.x.Rest.Item1, bars, inputs.x.Item6, inputs.x.Rest.Item2, slsStress),
                            loadCase),
                        projection?.CapacityPoint);
                }
                });
            }
        }
    }
}
