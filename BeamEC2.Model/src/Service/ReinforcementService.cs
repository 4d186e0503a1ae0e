using System.Reactive.Linq;
using BeamEC2.Core;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Serialization;
using BeamEC2.Model.Design;
using BeamEC2.Model.Serialization;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Model.Service;

public partial class ReinforcementService : ReactiveObject
{
	/// <summary>
	/// Source of the current beam; every placement reads Beam through it, so values reflect the
	/// model at call time, not at construction.
	/// </summary>
	private readonly ModelService _modelService;

	/// <summary>
	/// How long a cover move stays exposed through LastCoverMove before the timer clears it.
	/// </summary>
	public static readonly TimeSpan LastCoverMoveShownFor = TimeSpan.FromSeconds(4.5);
	private IDisposable? _lastCoverMoveExpiry;

	private BeamModel Beam => _modelService.BeamModel;

	/// <summary>
	/// Keyed by option Id, so AddOrUpdate replaces an option with the same Id instead of adding a
	/// duplicate.
	/// </summary>
	public SourceCache<LongitudinalReinforcementOption, Guid> LongitudinalOptions { get; } = new(x => x.Id);
	public SourceCache<ShearReinforcementOption, Guid> ShearOptions { get; } = new(x => x.Id);

	/// <summary>
	/// Auto-placed bars always use the minimal number of bars, i.e. two, one each in the corners.
	/// </summary>
	private const double BeamNumberOfBars = 2;

	public ReinforcementService(ModelService modelService, ProjectLoadedBus projectLoadedBus)
	{
		ArgumentNullException.ThrowIfNull(modelService);
		ArgumentNullException.ThrowIfNull(projectLoadedBus);
		_modelService = modelService;

		// Clear reinforcement options upon file load
		projectLoadedBus.ProjectLoaded
			.Do(proj =>
			{
				// Replaces the cached options with the loaded project's, then drops any cover move
				// and dismissal left over from the previous project.
				UpdateReinforcementOptions(proj.LongitudinalReinforcementOptions, proj.ShearReinforcementOptions);
				// Disposing the pending timer keeps it from clearing LastCoverMove after the
				// reset.
				_lastCoverMoveExpiry?.Dispose();
				LastCoverMove = null;
				IsCoverFixDismissed = false;
			})
			.Subscribe(_ => { }, ex => Log.Error(ex.Message));
	}

	[Reactive] public CoverMove? LastCoverMove { private set; get; }

	/// <summary>
	/// True after the user dismisses the cover fix for this project.
	/// </summary>
	[Reactive] public bool IsCoverFixDismissed { private set; get; }

	public void UpdateReinforcementOptions(
		IReadOnlyCollection<LongitudinalReinforcementOption> newLongitudinalReinforcementOptions,
		IReadOnlyCollection<ShearReinforcementOption> newShearReinforcementOptions)
	{
		// Clear before AddOrUpdate so options absent from the new project do not survive the load.
		LongitudinalOptions.Edit(innerList =>
		{
			innerList.Clear();
			innerList.AddOrUpdate(newLongitudinalReinforcementOptions);
		});
		ShearOptions.Edit(innerList =>
		{
			innerList.Clear();
			innerList.AddOrUpdate(newShearReinforcementOptions);
		});
	}

	private bool IsSlabStrip => Beam.CrossSection is SlabStripSection;

	/// <summary>Diameter assumed for auto-placed slab-strip bars.</summary>
	private static readonly Length SlabStripBarDiameter = 12.Millimeters();

	/// <summary>Center spacing assumed for auto-placed slab-strip bars.</summary>
	private static readonly Length SlabStripBarSpacing = 200.Millimeters();

	public LongitudinalReinforcementOption GetNewLongitudinalOption()
	{
		// The name counts existing options, so after a removal it can repeat a name already in
		// use.
		return new LongitudinalReinforcementOption($"Option {LongitudinalOptions.Count + 1}", [], [], isLocked: true);
	}

	public ShearReinforcementOption GetNewShearOption()
	{
		return new ShearReinforcementOption(Guid.NewGuid(), [], $"Option {ShearOptions.Count + 1}", true, Mass.Zero);
	}

	public void UpdateReinforcementOption(LongitudinalReinforcementOption newOption)
	{
		LongitudinalOptions.AddOrUpdate(newOption);
		_modelService.RefreshModel(longitudinalReinforcementOption: newOption);
	}

	/// <summary>
	/// Applies the cover move computed for the beam, if there is one, and exposes it through
	/// <see cref="LastCoverMove"/> for <see cref="LastCoverMoveShownFor"/>.
	/// </summary>
	public void MoveBarsToClearCover()
	{
		// An empty move means no bar needs moving; returning early leaves the option and
		// LastCoverMove untouched.
		CoverMove move = CoverPlacement.GetCoverMove(Beam);
		if (move.IsEmpty) return;

		UpdateReinforcementOption(move.ApplyTo(Beam.LongitudinalReinforcementOption));

		// A previous timer is disposed first so it cannot null out the newer move before its own
		// period ends.
		_lastCoverMoveExpiry?.Dispose();
		LastCoverMove = move;
		// The clear runs on the main thread scheduler because LastCoverMove raises property change
		// notifications.
		_lastCoverMoveExpiry = Observable.Timer(LastCoverMoveShownFor)
			.ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
			.Subscribe(_ => LastCoverMove = null);
	}

	/// <summary>Marks the cover fix as dismissed until the next project is loaded.</summary>
	public void DismissCoverFix() => IsCoverFixDismissed = true;

	public void UpdateReinforcementOption(ShearReinforcementOption newOption)
	{
		ShearOptions.AddOrUpdate(newOption);
		_modelService.RefreshModel(shearReinforcementOption: newOption);
	}

	/// <summary>
	/// Adds a new upper edge reinforcement group to the option.
	/// It spans the entire length; if such a group already exists, it covers the first interior support region
	/// (30% of the adjacent spans) that has no group yet.
	/// </summary>
	public LongitudinalReinforcementOption AddUpperEdgeReinforcement(LongitudinalReinforcementOption? option = null)
	{
		option ??= GetNewLongitudinalOption();

		// Slab strips use a fixed 12 mm bar rather than the material's upper edge diameter.
		Length beamLongitudinalDiameter = IsSlabStrip ? SlabStripBarDiameter : Beam.ConcreteMaterial.Ue_Diameter;
		// Anchorage is a multiple of bar diameter, e.g. a factor of 40 on 12 mm gives 480 mm past
		// each beam end.
		Length relativeAnchorageLength = Beam.ConcreteMaterial.Ue_ActualRelativeAnchorageLength * beamLongitudinalDiameter;

		Length x0 = -relativeAnchorageLength;
		Length x1 = Beam.Length + relativeAnchorageLength;

		// Only once a full-length group exists does placement move to support regions; otherwise
		// the new group runs from -anchorage to Length + anchorage.
		if (option.UpperEdgeReinforcementGroups.Any(grp => grp.X0 <= Length.Zero && grp.X1 >= Beam.Length))
		{
			// Runs over interior supports only; the first and last supports have no span on one
			// side.
			for (int i = 1; i < Beam.Supports.Count - 1; i++)
			{
				Span spanLeft = Beam.Spans.ElementAt(i - 1);
				Span spanRight = Beam.Spans.ElementAt(i);
				Support sup = Beam.Supports.ElementAt(i);

				// Support region spans 30% of each adjacent span, e.g. a support at 5 m between 5
				// m and 6 m spans gives 3.5 m to 6.8 m.
				Length x_min = sup.X - 0.30 * spanLeft.Length;
				Length x_max = sup.X + 0.30 * spanRight.Length;

				// If every region already holds a group, x0 and x1 keep their full-length values.
				if (!option.UpperEdgeReinforcementGroups.Any(grp => grp.X0 >= x_min && grp.X1 <= x_max))
				{
					x0 = x_min;
					x1 = x_max;
					break;
				}
			}
		}

		Length upperCover = Beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualCover;
		Length sideCover = Beam.ConcreteMaterial.Side_ActualCover;
		Length shearReinfDiameter = Beam.ConcreteMaterial.Shear_Diameter;
		Length diameter = Beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter;
		Length layerSpacing = Beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing;
		Length barSpacing = Beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ActualBarCenterSpacing;

		// First layer center sits below cover, stirrup and half a bar, e.g. 30 + 10 + 8 = 48 mm.
		Length yOfCenterOfFirstLayer = upperCover + shearReinfDiameter + 0.5 * diameter;
		// Bars fit in the width left after side cover, stirrups and one bar diameter, plus one,
		// e.g. (300 - 60 - 20 - 16) / 100 = 2.04, truncated to 2, gives 3 bars.
		int numberOfBars = (int)((Beam.CrossSection.UpperEdgeTensionCalculations.ReinforcementWidth(yOfCenterOfFirstLayer)
									- 2 * sideCover - 2 * shearReinfDiameter - diameter) / barSpacing) + 1;

		return option.AddUpperEdgeReinforcement(
			beamLongitudinalDiameter,
			x0,
			x1,
			numberOfBars,
			yOfCenterOfFirstLayer,
			layerSpacing,
			Beam.ConcreteMaterial.LongitudinalReinforcementQuality,
			NewGroupNumberOfBars);
	}

	/// <summary>
	/// Adds a new lower edge reinforcement group to the option.
	/// Spans the entire beam; if such a group already exists, it covers the inner part of the first span
	/// that has no group yet.
	/// </summary>
	public LongitudinalReinforcementOption AddLowerEdgeReinforcement(LongitudinalReinforcementOption? option = null)
	{
		option ??= GetNewLongitudinalOption();

		Length beamLongitudinalDiameter = IsSlabStrip ? SlabStripBarDiameter : Beam.ConcreteMaterial.Le_Diameter;
		Length relativeAnchorageLength = Beam.ConcreteMaterial.Le_ActualRelativeAnchorageLength * beamLongitudinalDiameter;

		Length x0 = -relativeAnchorageLength;
		Length x1 = Beam.Length + relativeAnchorageLength;

		// Same full-length check as the upper edge; if every span is covered, the full-length
		// bounds are kept.
		if (option.LowerEdgeReinforcementGroups.Any(grp => grp.X0 <= Length.Zero && grp.X1 >= Beam.Length))
		{
			foreach (Span sp in Beam.Spans)
			{
				// Interior of a span leaves out 10% at each end, e.g. a 6 m span from 0 gives 0.6
				// m to 5.4 m.
				Length x_min = sp.X0 + 0.10 * sp.Length;
				Length x_max = sp.X1 - 0.10 * sp.Length;

				if (!option.LowerEdgeReinforcementGroups.Any(grp => grp.X0 >= x_min && grp.X1 <= x_max))
				{
					x0 = x_min;
					x1 = x_max;
					break;
				}
			}
		}

		Length lowerCover = Beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualCover;
		Length sideCover = Beam.ConcreteMaterial.Side_ActualCover;
		Length shearReinfDiameter = Beam.ConcreteMaterial.Shear_Diameter;
		Length diameter = Beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter;
		Length layerSpacing = Beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualLayerCenterSpacing;
		Length barSpacing = Beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ActualBarCenterSpacing;

		Length yOfCenterOfFirstLayer = lowerCover + shearReinfDiameter + 0.5 * diameter;
		int numberOfBars = (int)((Beam.CrossSection.LowerEdgeTensionCalculations.ReinforcementWidth(yOfCenterOfFirstLayer)
									- 2 * sideCover - 2 * shearReinfDiameter - diameter) / barSpacing) + 1;

		return option.AddLowerEdgeReinforcement(
			beamLongitudinalDiameter,
			x0,
			x1,
			numberOfBars,
			yOfCenterOfFirstLayer,
			layerSpacing,
			Beam.ConcreteMaterial.LongitudinalReinforcementQuality,
			NewGroupNumberOfBars);
	}

	/// <summary>
	/// Adds a new shear reinforcement group to the option.
	/// </summary>
	public void AddShearReinforcement(ShearReinforcementOption? option = null)
	{
		option ??= GetNewShearOption();
		(Length x0, Length x1) = option.NextGroupBounds(Beam.Length);
		var newList = option.ReinforcementGroups.Select(
			group =>
			{
				// A group that straddles the new start is cut back to end at x0 so the groups do
				// not overlap.
				if (group.X0 < x0 && group.X1 > x0)
				{
					return group.UpdateWith(x1: x0);
				}
				return group;
			}).Append(new ShearReinforcementGroup(
					Guid.NewGuid(),
					200.Millimeters(),
					10.Millimeters(),
					x0,
					x1,
					Beam.ConcreteMaterial.ShearReinforcementQuality))
						.ToList();

		// Total weight is recomputed from the new list so it matches the groups stored.
		UpdateReinforcementOption(option.UpdateWith(reinforcementGroups: new Optional<IEnumerable<ShearReinforcementGroup>>(newList), steelWeight: Beam.GetSteelWeight(newList)));
	}

	/// <summary>
	/// Removes the specified upper edge reinforcement group.
	/// </summary>
	public void RemoveUpperEdgeReinforcement(LongitudinalReinforcementGroup rg) =>
		UpdateReinforcementOption(Beam.LongitudinalReinforcementOption.RemoveUpperEdgeReinforcement(rg));

	/// <summary>
	/// Removes the specified lower edge reinforcement group.
	/// </summary>
	public void RemoveLowerEdgeReinforcement(LongitudinalReinforcementGroup rg) =>
		UpdateReinforcementOption(Beam.LongitudinalReinforcementOption.RemoveLowerEdgeReinforcement(rg));

	/// <summary>
	/// Removes the specified shear reinforcement group.
	/// </summary>
	public void RemoveShearReinforcement(ShearReinforcementGroup rg)
	{
		// Except also drops duplicates, and it matches rg by the group type's equality.
		var list = Beam.ShearReinforcementOption.ReinforcementGroups.Except([rg]).ToList();
		UpdateReinforcementOption(Beam.ShearReinforcementOption.UpdateWith(reinforcementGroups: new Optional<IEnumerable<ShearReinforcementGroup>>(list), steelWeight: Beam.GetSteelWeight(list)));
	}
}
