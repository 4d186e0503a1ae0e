/*
 * Holds the selector and mapping functions that the section visualization view model's reactive
 * pipelines apply to application and UI state. Most functions either project `ApplicationState` or
 * `UiState` into the small tuple a pipeline watches, or turn a value into `Unit` so that the
 * change acts as a plain signal. The rest decide the busy flag for the active preview tab, choose
 * placeholder text, and compute the compression zone projection on the task pool, with the draw
 * ticket carried along. Each public static field has a delegate type matching one of these
 * methods, and `Instance` supplies the single object those methods run on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.DomainObjects;
using Serilog;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Telemetry;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.WPF.ViewModels.Geometry;
using ZalroNo.UI;
using ZalroNo.UI.Models;
using ZalroNo.UI.Charts;
using ReactiveUI;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
	[Serializable]
	private sealed partial class CachedDelegates
	{
		/// <summary>
		/// Single shared instance; every method below is an instance method, so a delegate built
		/// from one needs an object to bind to, and this one object is reused for all of them.
		/// </summary>
		public static readonly CachedDelegates Instance = new CachedDelegates();

		public static Func<UiState, InspectedCheck> SelectInspectedCheckDelegate;

		public static Func<ApplicationState, UlsLoadPath> SelectUlsLoadPathDelegate;

		public static Func<ApplicationState, (GeometryState, string)> SelectGeometryAndGradeDelegate;

		public static Func<(GeometryState, string), Unit> GeometryAndGradeToUnitDelegate;

		public static Func<int, Unit> IntToUnitDelegate;

		public static Func<bool, Unit> BoolToUnit1Delegate;

		public static Func<bool, Unit> BoolToUnit2Delegate;

		public static Func<bool, Unit> BoolToUnit3Delegate;

		public static Func<bool, Unit> BoolToUnit4Delegate;

		public static Func<LoadCombinationState, Unit> LoadCaseToUnitDelegate;

		public static Func<Rect2D, Rect2D, Rect2D> UnionBoundsDelegate;

		public static Func<Rect2D, Unit> BoundsToUnitDelegate;

		public static Func<bool, Unit> BoolToUnit5Delegate;

		public static Func<string, bool> IsReinforcementTagDelegate;

		public static Func<ApplicationState, (GeometryState, string, bool)> SelectRenderOutlineInputsDelegate;

		public static Action<(GeometryState, string, bool)> LogRenderOutlineTickDelegate;

		public static Func<ApplicationState, (bool, ReinforcementState, SlabReinforcementState, double, double)> SelectReinforcementInputsDelegate;

		public static Action<(bool, ReinforcementState, SlabReinforcementState, double, double)> LogReinforcementTickDelegate;

		public static Func<ApplicationState, PrestressingState> SelectPrestressingDelegate;

		public static Action<PrestressingState> LogPrestressingTickDelegate;

		public static Func<ApplicationState, (StirrupState, GeometryState, bool, ReinforcementState, SlabReinforcementState)> SelectStirrupInputsDelegate;

		public static Action<(StirrupState, GeometryState, bool, ReinforcementState, SlabReinforcementState)> LogStirrupTickDelegate;

		public static Func<string, bool> IsShearReinforcementTagDelegate;

		public static Func<ApplicationState, bool, JunctionBarsOnSection> SelectJunctionBarsDelegate;

		public static Func<(Computed<ConcreteSection>, int), bool> IsMeshTabSelectedDelegate;

		public static Func<(Computed<ConcreteSection>, int), Computed<ConcreteSection>> SelectBuiltSectionDelegate;

		public static Func<int, bool> IsMeshTabDelegate;

		public static Func<Computed<ConcreteSection>, bool> IsSectionInFlightDelegate;

		public static Func<Computed<SlsStressResults>, bool> IsSlsStressesInFlightDelegate;

		/// <summary>
		/// Parameter order matches IsActiveTabBusy: section busy, stresses busy, tab index, mesh
		/// busy, compression busy, diagram busy.
		/// </summary>
		public static Func<bool, bool, int, bool, bool, bool, bool> IsActiveTabBusyDelegate;

		public static Func<LoadCombinationState, bool> HasNoDemandDelegate;

		public static Func<LoadCombinationState, string> CompressionZonePlaceholderTextDelegate;

		public static Func<ImmutableList<LoadCombinationState>, bool> HasLoadCasesDelegate;

		public static Func<LoadCombinationState, Unit> LoadCaseToUnit2Delegate;

		public static Func<Computed<ConcreteSection>, Unit> SectionToUnitDelegate;

		public static Func<Computed<SlsStressResults>, Unit> SlsStressesToUnitDelegate;

		public static Func<int, Unit> IntToUnit2Delegate;

		/// <summary>
		/// Same element shape as ComputeCompressionZone's result without the ticket, produced from
		/// an exception instead of from inputs.
		/// </summary>
		public static Func<Exception, IObservable<(CompressionZoneProjection? Projection, bool EliminatedBySls, string StatusReason)>> CompressionZoneFailureFallbackDelegate;

		/// <summary>
		/// Input tuple layout matches the parameter of ComputeCompressionZone element for element,
		/// including the ticket first and the SLS stress results last.
		/// </summary>
		public static Func<(DrawTicket, LoadCombinationState, ConcreteSection, CPGeom, bool, UlsLoadPath, MemberType, MinimumEccentricityMode, ForceRegimeBasis, ImmutableDictionary<Guid, StressAnalysisResult>, SlsStressResults), IObservable<(CompressionZoneProjection? Projection, bool EliminatedBySls, string StatusReason, DrawTicket Ticket)>> ComputeCompressionZoneDelegate;

		public static Func<ApplicationState, GeometryState> SelectGeometryDelegate;

		public static Func<RectangularGeometryState, HollowCoreCoreDimensions> RectangularHollowCoreDelegate;

		public static Func<CircularGeometryState, HollowCoreCoreDimensions> CircularHollowCoreDelegate;

		public static Func<TSectionGeometryState, HollowCoreCoreDimensions> TSectionHollowCoreDelegate;

		public static Func<InvertedTGeometryState, HollowCoreCoreDimensions> InvertedTHollowCoreDelegate;

		public static Func<SlabStripGeometryState, HollowCoreCoreDimensions> SlabStripHollowCoreDelegate;

		public static Func<IGirderGeometryState, HollowCoreCoreDimensions> IGirderHollowCoreDelegate;

		public static Func<CustomOutlineGeometryState, HollowCoreCoreDimensions> CustomOutlineHollowCoreDelegate;

		public static Func<GeometryState, HollowCoreCoreDimensions> GeometryHollowCoreDelegate;

		public static Func<ApplicationState, GeometryState> SelectGeometry2Delegate;

		public static Func<GeometryState, FlangeAndWebDimensions?> SelectFlangeAndWebDelegate;

		public static Func<LoadCombinationState, Unit> LoadCaseToUnit3Delegate;

		public static Func<Computed<ConcreteSection>, Unit> SectionToUnit2Delegate;

		public static Func<Computed<SlsStressResults>, Unit> SlsStressesToUnit2Delegate;

		public static Func<ApplicationState, BasicLoadsState> SelectBasicLoadsDelegate;

		public static Func<BasicLoadsState, Unit> BasicLoadsToUnitDelegate;

		public static Func<Computed<DesignCheckRun>, Unit> DesignCheckRunToUnitDelegate;

		public static Func<int, Unit> IntToUnit3Delegate;

		public static Func<Exception, IObservable<StrainForcePass>> StrainForceFailureFallbackDelegate;

		public static Func<(DrawTicket, LoadCombinationState, ConcreteSection, bool, ImmutableList<ReinforcementBarState>, UlsLoadPath, MemberType, MinimumEccentricityMode, ForceRegimeBasis, PrestressArtifacts, ConcreteGrade, ImmutableList<BasicLoadState>, ImmutableDictionary<Guid, StressAnalysisResult>, SlsStressResults, Computed<DesignCheckRun>), IObservable<(StrainForcePass Pass, DrawTicket Ticket)>> ComputeStrainForceDelegate;

		public static Func<Computed<DesignCheckRun>, CrackingCheckResult?> SelectCrackingResultDelegate;

		public static Func<StrainForceDiagramState, CrackingCheckResult?, SlsVerdictLabels> SelectSlsVerdictLabelsDelegate;

		public static Func<bool?, string, bool> ShouldShowStatusDelegate;

		public static Func<ApplicationState, BasicLoadsState> SelectBasicLoads2Delegate;

		public static Func<UiState, Guid?> SelectInspectedLoadIdDelegate;

		public static Func<BasicLoadsState, Guid?, DesignForceComponents> SelectDesignForcesDelegate;

		public static Func<string, DesignForceComponents, LoadCombinationState, DesignForceComponents> DesignForcesForLoadCaseDelegate;

		public static Func<CoordinateConvention, (string, string)> SelectAxisLabelsDelegate;

		public static Func<(string, string), string> FirstAxisLabelDelegate;

		public static Func<(string, string), string> SecondAxisLabelDelegate;

		public static Func<UiState, ImmutableDictionary<string, Point2D>> SelectLabelOffsetsDelegate;

		public static Func<IReadOnlyList<LabelObstacle>, IReadOnlyList<LabelObstacle>, IReadOnlyList<LabelObstacle>> CombineObstaclesDelegate;

		public static Func<ForceArrowVisibility, Point2D?, Rect2D, double, DesignForceComponents, (string, string), ImmutableDictionary<string, Point2D>, IReadOnlyList<LabelObstacle>, ForceArrowsInput> CreateForceArrowsInputDelegate;

		public static Func<BarVisual, LabelObstacle> BarToObstacleDelegate;

		public static Func<BarVisual, bool> BarFilterDelegate;

		public static Func<BarVisual, BarHitRegion> BarToHitRegionDelegate;

		public static Func<BarVisual, LabelObstacle> BarToObstacle2Delegate;

		public static Func<(double X, double Y, double Diameter, Guid ReinforcementId), StrandPlacement> ToStrandPlacementDelegate;

		public static Func<StirrupState.ClosedLink, string> ClosedLinkLabelDelegate;

		public static Func<StirrupState.SmearedLinks, string> SmearedLinksLabelDelegate;

		public static Func<ApplicationState, (UlsLoadPath, MinimumEccentricityMode)> SelectUlsSettingsDelegate;

		public static Func<(UlsLoadPath, MinimumEccentricityMode), Unit> UlsSettingsToUnitDelegate;

		internal InspectedCheck SelectInspectedCheck(UiState ui)
		{
			// Gives null both when nothing is inspected and when the inspected check is not shown
			// in the current UI state, so consumers need only one null test.
			InspectedCheck inspectedCheck = ui.InspectedCheck;
			if (inspectedCheck == null || !inspectedCheck.IsShownIn(ui))
			{
				return null;
			}

			return inspectedCheck;
		}

		internal UlsLoadPath SelectUlsLoadPath(ApplicationState s)
		{
			// Reads only the ULS failure load path from the design check settings, ignoring the
			// rest of the state.
			return s.DesignCheckSettings.UlsFailureLoadPath;
		}

		internal (GeometryState, string) SelectGeometryAndGrade(ApplicationState s)
		{
			// Carries the grade's name rather than the grade object, so two states with the same
			// geometry and the same grade name give equal tuples.
			return (s.Geometry, s.Concrete.Grade.Name);
		}

		internal Unit GeometryAndGradeToUnit((GeometryState, string) a)
		{
			// The value is discarded; only the fact that a new value arrived matters. The other
			// `...ToUnit` methods below follow the same rule for their own input types.
			return Unit.Default;
		}

		internal Unit IntToUnit(int a)
		{
			return Unit.Default;
		}

		internal Unit BoolToUnit1(bool a)
		{
			return Unit.Default;
		}

		internal Unit BoolToUnit2(bool a)
		{
			return Unit.Default;
		}

		internal Unit BoolToUnit3(bool a)
		{
			return Unit.Default;
		}

		internal Unit BoolToUnit4(bool a)
		{
			return Unit.Default;
		}

		internal Unit LoadCaseToUnit(LoadCombinationState a)
		{
			return Unit.Default;
		}

		internal Rect2D UnionBounds(Rect2D outline, Rect2D pieces)
		{
			// Returns a rectangle enclosing both the outline bounds and the bounds of the drawn
			// pieces, so neither is clipped when the view is fitted.
			return outline.Union(pieces);
		}

		internal Unit BoundsToUnit(Rect2D a)
		{
			return Unit.Default;
		}

		internal Unit BoolToUnit5(bool a)
		{
			return Unit.Default;
		}

		internal bool IsReinforcementTag(string tag)
		{
			// Case-insensitive exact match: "Reinforcement" and "REINFORCEMENT" match, while
			// "reinforcement-bar" or null do not.
			return string.Equals(tag, "reinforcement", StringComparison.OrdinalIgnoreCase);
		}

		internal (GeometryState, string, bool) SelectRenderOutlineInputs(ApplicationState s)
		{
			// Same as SelectGeometryAndGrade plus the slab flag, so switching between slab and
			// non-slab also changes the tuple.
			return (s.Geometry, s.Concrete.Grade.Name, s.IsSlab);
		}

		internal void LogRenderOutlineTick((GeometryState Geometry, string ConcreteGradeName, bool IsSlab) _)
		{
			// The tuple argument is not used; each call records one tick of the outline
			// subscription in the performance log.
			DesignCodes.Common.PerformanceLogger.LogInfo("SectionVis.Sub.RenderOutline tick");
		}

		internal (bool, ReinforcementState, SlabReinforcementState, double, double) SelectReinforcementInputs(ApplicationState s)
		{
			// Width and height come from the geometry's overall dimensions, so a geometry change
			// that keeps them the same leaves these two elements unchanged.
			return (s.IsSlab, s.Reinforcement, s.SlabReinforcement, s.Geometry.OverallWidth, s.Geometry.OverallHeight);
		}

		internal void LogReinforcementTick((bool IsSlab, ReinforcementState Reinforcement, SlabReinforcementState SlabReinforcement, double Width, double Height) _)
		{
			// Logs one reinforcement subscription tick; the inputs are ignored.
			DesignCodes.Common.PerformanceLogger.LogInfo("SectionVis.Sub.Reinforcement tick");
		}

		internal PrestressingState SelectPrestressing(ApplicationState s)
		{
			// Projects only the prestressing part of the state.
			return s.Prestressing;
		}

		internal void LogPrestressingTick(PrestressingState _)
		{
			// Logs one prestressing subscription tick; the state passed in is ignored.
			DesignCodes.Common.PerformanceLogger.LogInfo("SectionVis.Sub.Prestressing tick");
		}

		internal (StirrupState, GeometryState, bool, ReinforcementState, SlabReinforcementState) SelectStirrupInputs(ApplicationState s)
		{
			// Stirrups are drawn against the geometry and the longitudinal reinforcement, so all
			// of these are selected together.
			return (s.Stirrups, s.Geometry, s.IsSlab, s.Reinforcement, s.SlabReinforcement);
		}

		internal void LogStirrupTick((StirrupState Stirrups, GeometryState Geometry, bool IsSlab, ReinforcementState Reinforcement, SlabReinforcementState SlabReinforcement) _)
		{
			// Logs one stirrup subscription tick; the tuple passed in is ignored.
			DesignCodes.Common.PerformanceLogger.LogInfo("SectionVis.Sub.Stirrup tick");
		}

		internal bool IsShearReinforcementTag(string tag)
		{
			// Case-insensitive exact match on the shear reinforcement tag, following the same rule
			// as IsReinforcementTag.
			return string.Equals(tag, "shear-reinforcement", StringComparison.OrdinalIgnoreCase);
		}

		internal JunctionBarsOnSection SelectJunctionBars(ApplicationState state, bool shown)
		{
			// When the junction bars are hidden, the figure is not built at all and null is
			// returned.
			if (!shown)
			{
				return null;
			}

			return JunctionBarsFigure.OnSection(state);
		}

		internal bool IsMeshTabSelected((Computed<ConcreteSection> Built, int Tab) tuple)
		{
			// OfIndex returns a nullable tab; an index that maps to no tab gives null, which is
			// not equal to Mesh, so the result is false.
			SectionPreviewTab? sectionPreviewTab = SectionPreviewTabs.OfIndex(tuple.Tab);
			return sectionPreviewTab == SectionPreviewTab.Mesh;
		}

		internal Computed<ConcreteSection> SelectBuiltSection((Computed<ConcreteSection> Built, int Tab) tuple)
		{
			// Drops the tab index and passes the built section through unchanged.
			return tuple.Built;
		}

		internal bool IsMeshTab(int i)
		{
			// Same test as IsMeshTabSelected, taking the bare tab index.
			SectionPreviewTab? sectionPreviewTab = SectionPreviewTabs.OfIndex(i);
			return sectionPreviewTab == SectionPreviewTab.Mesh;
		}

		internal bool IsSectionInFlight(Computed<ConcreteSection> c)
		{
			// True while the section build is still running.
			return c.InFlight;
		}

		internal bool IsSlsStressesInFlight(Computed<SlsStressResults> c)
		{
			// True while the SLS stress results are still being computed.
			return c.InFlight;
		}

		internal bool IsActiveTabBusy(bool section, bool stresses, int tab, bool mesh, bool compression, bool diagram)
		{
			// The section tab and an unknown index are both busy while either the section build or
			// the SLS stresses are in flight; every other tab uses only its own flag. Example: if
			// the index maps to Mesh, mesh = true and section = false give true, and mesh = false
			// gives false whatever the section flag says.
			return SectionPreviewTabs.OfIndex(tab) switch
			{
				SectionPreviewTab.Section or null => section || stresses,
				SectionPreviewTab.Mesh => mesh,
				SectionPreviewTab.Compression => compression,
				SectionPreviewTab.StrainForce => diagram,
			};
		}

		internal bool HasNoDemand(LoadCombinationState lc)
		{
			// A missing load case counts the same as one with no axial or moment demand.
			return lc == null || lc.HasNoAxialOrMomentDemand;
		}

		internal string CompressionZonePlaceholderText(LoadCombinationState lc)
		{
			string result;
			// Separates the two cases that HasNoDemand treats as one: a load case that exists but
			// has no forces, and no load case at all.
			if (lc != null)
			{
				result = "Enter forces to view the compression zone";
			}
			else
			{
				result = "Select a load case to view the compression zone";
			}

			return result;
		}

		internal bool HasLoadCases(ImmutableList<LoadCombinationState> list)
		{
			// True only when the list has at least one load combination.
			return list.Count > 0;
		}

		internal Unit LoadCaseToUnit2(LoadCombinationState a)
		{
			// Discards the load case and emits a plain signal.
			return Unit.Default;
		}

		internal Unit SectionToUnit(Computed<ConcreteSection> a)
		{
			// Discards the section, so any new computed section value acts as a signal, whether it
			// is in flight or finished.
			return Unit.Default;
		}

		internal Unit SlsStressesToUnit(Computed<SlsStressResults> a)
		{
			// Discards the stress results and emits a plain signal.
			return Unit.Default;
		}

		internal Unit IntToUnit2(int a)
		{
			// Discards the tab index and emits a plain signal.
			return Unit.Default;
		}

		internal IObservable<(CompressionZoneProjection? Projection, bool EliminatedBySls, string StatusReason, DrawTicket Ticket)> ComputeCompressionZone((DrawTicket ticket, LoadCombinationState loadCase, ConcreteSection section, CPGeom geometry, bool isSlab, UlsLoadPath failureLoadPath, MemberType memberType, MinimumEccentricityMode minimumEccentricityMode, ForceRegimeBasis forceRegime, ImmutableDictionary<Guid, StressAnalysisResult> slsStressAnalysis, SlsStressResults slsStresses) x)
		{
			// Defer runs the checks below on each subscription rather than when this method is
			// called. The final select appends the incoming draw ticket to whichever triple is
			// produced, so a consumer can match the result to the request that caused it.
			return from t in Observable.Defer(delegate
				{
					// Slabs get no projection and are flagged true in the second element, the same
					// flag used below when SLS stresses are unavailable.
					if (x.isSlab)
					{
						return Observable.Return<(CompressionZoneProjection?, bool, string)>((null, true, null));
					}

					// Missing inputs, or a load case with no demand, give an empty result with the
					// flag false and no reason.
					if (x.loadCase == null || x.section == null || x.geometry == null || x.loadCase.HasNoAxialOrMomentDemand)
					{
						return Observable.Return<(CompressionZoneProjection?, bool, string)>((null, false, null));
					}

					LoadCombinationState loadCombinationState = x.loadCase;
					ConcreteSection section = x.section;
					StressAnalysisResult sls = null;
					// SLS load cases need a precomputed stress analysis result for this load case
					// id; ULS cases leave `sls` null.
					if (loadCombinationState.LimitState.IsSls())
					{
						// A withheld SLS case gives an empty result and is not flagged; the
						// null-conditional means a null stress result object counts as not
						// withheld.
						if (x.slsStresses?.IsWithheld(loadCombinationState.Id) ?? false)
						{
							return Observable.Return<(CompressionZoneProjection?, bool, string)>((null, false, null));
						}

						// Without a stored analysis entry for this id, the result is empty and the
						// flag is set to true.
						if (x.slsStressAnalysis == null || !x.slsStressAnalysis.TryGetValue(loadCombinationState.Id, out sls))
						{
							return Observable.Return<(CompressionZoneProjection?, bool, string)>((null, true, null));
						}
					}

					// The projection runs on the task pool scheduler. Catch replaces an error with
					// a logged warning and an empty, unflagged result, so an exception does not
					// propagate to the subscriber.
					return Observable.Catch(Observable.Start(delegate
					{
						using (DesignCodes.Common.PerformanceLogger.Time("SectionVis.ComputeCompressionZone"))
						{
							// The limit state is tested again inside the task, and `sls` is the
							// entry captured in the lookup above.
							if (loadCombinationState.LimitState.IsSls())
							{
								CompressionZoneProjection? item = CompressionZoneProjection.FromSls(section, loadCombinationState, x.memberType, sls);
								return (item, false, (string)null);
							}

							// ULS projection uses the member type, minimum eccentricity mode,
							// failure load path and force regime from the input tuple.
							CompressionZoneProjection? compressionZoneProjection = CompressionZoneProjection.FromUls(section, loadCombinationState, x.memberType, x.minimumEccentricityMode, x.failureLoadPath, x.forceRegime);
							// A ULS projection with no value comes with the explanatory status
							// text; a successful one has a null reason.
							return (compressionZoneProjection, false, compressionZoneProjection.HasValue ? null : "With N held at the design value, the section has no moment resistance in the direction of the applied moment, so there is no failure state to draw.");
						}
					}, RxSchedulers.TaskpoolScheduler), (Exception ex) =>
					{
						Log.Warning(ex, "Compression zone analysis failed");
						return Observable.Return<(CompressionZoneProjection?, bool, string)>((null, false, null));
					});
				})
				select (t.Item1, t.Item2, t.Item3, x.ticket);
		}

		internal GeometryState SelectGeometry(ApplicationState s)
		{
			// Projects only the geometry, so this selector is unaffected by other parts of the
			// application state.
			return s.Geometry;
		}
	}
}
