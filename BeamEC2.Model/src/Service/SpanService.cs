/*
 * Edits the beam's spans and supports (adding, removing, resizing, moving or retyping supports) by
 * building a new span list and sending it through UpdateSpans. UpdateSpans rebuilds the
 * self-weight load case and moves every load to match the new spans, then hands spans and load
 * cases to ModelService.RefreshModel. After that refresh, equal height overrides on all spans may
 * be folded into the cross-section by a second refresh. The read-only views such as Spans and
 * Supports read the model through ModelService on each access, so they show the old spans until
 * RefreshModel runs. The _lastSpan map holds span snapshots taken when a support becomes a hinge,
 * so a later change away from the hinge can restore the end rigidity ratios.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Extensions;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using MathNet.Numerics;
using ReactiveUI;
using Serilog;
using Serilog.Core;
using Splat;
using UnitsNet;

using CalculationSettings = BeamEC2.Core.Domain.CalculationSettings;
using Force = UnitsNet.Force;
using Reactive = ReactiveUI.Fody.Helpers.ReactiveAttribute;
using Torque = UnitsNet.Torque;

namespace BeamEC2.Model.Service
{
	/// <summary>
	/// Derives from ReactiveObject so the Fody Reactive attribute on BaselineEdge raises
	/// property-change notifications.
	/// </summary>
	public class SpanService : ReactiveObject
	{
		private readonly ModelService _modelService;
		private readonly SettingsService _settingsService;
		/// <summary>
		/// Keyed by span Id; a snapshot is written when an adjacent support turns into a hinge and
		/// read when that support stops being one. Entries are overwritten but never removed here.
		/// </summary>
		private readonly Dictionary<Guid, Span> _lastSpan;

		public SpanService(
			ModelService modelService = null,
			SettingsService settingsService = null)
		{
			// A null argument is resolved from Splat's service locator instead.
			_modelService = modelService ?? Locator.Current.GetService<ModelService>();
			_settingsService = settingsService ?? Locator.Current.GetService<SettingsService>();
			BaselineEdge = BaselineEdge.TopFlat;
			_lastSpan = new();
		}

		/// <summary>
		/// Read through ModelService on every access, so these reflect the latest RefreshModel;
		/// Supports builds a new list on each call.
		/// </summary>
		private BeamModel Beam => _modelService.BeamModel;
		public IReadOnlyCollection<Span> Spans => Beam.Spans;
		public Length BeamLength => Beam.Length;
		public List<Support> Supports => Beam.Supports.ToList();

		/// <summary>
		/// Comes from UiService, but needed as Model Property for Optional Calculation settings.
		/// </summary>
		[Reactive] public BaselineEdge BaselineEdge { get; set; }

		public void UpdateSpans(IReadOnlyCollection<Span> newSpans)
		{
			// The self-weight case is built from the new spans but the current cross-section.
			var updatedSelfWeightLoadCase = LoadService.UpdateSelfWeightLoadCase(newSpans, _modelService.BeamModel.InputCrossSection);
			// Must run before RefreshModel, because it compares the old spans (still returned by
			// Spans) with newSpans to move each load.
			var updatedLoadCases = RefreshLoadsWithNewSpans(newSpans)
				.ReplaceByGuid(updatedSelfWeightLoadCase)
				.ToList();

			_modelService.RefreshModel(
				spans: new Optional<IReadOnlyCollection<Span>>(newSpans),
				loadCases: updatedLoadCases);

			// Runs after the refresh and may refresh the model a second time with a changed
			// section.
			TryNormalizeHeightOverrides(newSpans);
		}

		private void TryNormalizeHeightOverrides(IReadOnlyCollection<Span> spans)
		{
			// Acts only if every span has an override; an empty list or any span without one
			// leaves everything as it is.
			if (spans.Count == 0 || spans.Any(s => s.HeightOverride == null))
				return;

			var firstHeight = spans.First().HeightOverride!.Value;
			// A tolerance of Length.Zero means the heights must match exactly; for example
			// overrides of 500, 500 and 501 mm stop here.
			if (!spans.All(s => s.HeightOverride!.Value.Equals(firstHeight, Length.Zero)))
				return;

			// With all spans at 500 mm, the section takes height 500 mm and each override is
			// cleared, so the geometry is unchanged.
			var newSection = _modelService.BeamModel.InputCrossSection
				.WithHeight(firstHeight);

			var resetSpans = spans
				.Select(s => s.UpdateWith(heightOverride: new Optional<Length?>(null))!)
				.ToList();

			// Self weight is recomputed against the new section, since the height it depends on
			// moved from the spans to the section.
			var updatedSelfWeightLoadCase = LoadService.UpdateSelfWeightLoadCase(resetSpans, newSection);
			// Built from the load cases already stored by the first refresh; span lengths do not
			// change here, so loads need no moving.
			var updatedLoadCases = _modelService.BeamModel.LoadCases
				.ReplaceByGuid(updatedSelfWeightLoadCase)
				.ToList();

			_modelService.RefreshModel(
				spans: resetSpans,
				section: new Optional<Core.Interfaces.CrossSection.IConcreteSection>(newSection),
				loadCases: updatedLoadCases);
		}

		public void AddSpan(Length length)
		{
			// Throws before any change is made if the length is invalid.
			ValidateSpanLength(length);

			IReadOnlyCollection<Span> newSpans;

			if (Spans.Count != 0)
			{
				// The beam's last support is taken as the current end support.
				var lastSupport = Beam.Supports.Last();
				var lastSpan = Spans.Last();

				// The old end support keeps its Guid and becomes a simple support in the middle of
				// the beam.
				var innerSupport = lastSupport.UpdateWith(
					default, default, SupportType.Simple, SupportLocation.Middle);

				// Copies the end support's other properties under a new Guid and moves it by the
				// new length, with the moment redistribution factor reset to 1; an end at 6000 mm
				// plus 4000 mm gives a new end at 10000 mm.
				var newSupport = lastSupport.UpdateWith(
					Guid.NewGuid(),
					lastSupport.X + length,
					momentRedistributionFactor: 1d);

				// The old last span now ends on the inner support, the same object the appended
				// span starts on.
				var newLastSpan = lastSpan.UpdateWith(
					rightSupport: innerSupport);

				var appendedSpan = new Span(length, innerSupport, newSupport);

				// The old last span is removed by equality and its updated version plus the new
				// span are appended at the end.
				newSpans = Spans
					.Except(new[] { lastSpan })
					.Append(newLastSpan)
					.Append(appendedSpan)
					.ToList()
					.AsReadOnly();
			}
			else
			{
				// The first span gets a simple support at zero and a simple support at its right
				// end.
				var leftSupport = new Support(Length.Zero, SupportType.Simple, SupportLocation.Left);
				var rightSupport = new Support(length, SupportType.Simple, SupportLocation.Right);

				var span = new Span(length, leftSupport, rightSupport);
				newSpans = new[] { span }.ToList().AsReadOnly();
			}

			UpdateSpans(newSpans);
		}

		/// <summary>
		/// Append multiple spans to the beam in order. Each additional span
		/// continues from the last support and appends a new one. Throws
		/// before any span is added if a length is invalid.
		/// </summary>
		public void AddMultipleSpans(IEnumerable<Length> lengths)
		{
			// Materialized once so validation and appending walk the same lengths; an empty input
			// returns without touching the model.
			var lengthList = lengths.ToList();
			if (!lengthList.Any())
			{
				return;
			}

			// All lengths are checked before any are added, so one bad length leaves the beam
			// unchanged.
			foreach (var length in lengthList)
			{
				ValidateSpanLength(length);
			}

			// A working copy that grows each pass; on an empty beam, lengths 5000 and 3000 give
			// supports at 0, 5000 and 8000 mm.
			var allSpans = Spans.ToList();

			foreach (var length in lengthList)
			{
				if (allSpans.Count == 0)
				{
					var leftSupport = new Support(Length.Zero, SupportType.Simple, SupportLocation.Left);
					var rightSupport = new Support(length, SupportType.Simple, SupportLocation.Right);
					allSpans.Add(new Span(length, leftSupport, rightSupport));
					continue;
				}

				// The end support is taken from the working list, not from Beam.Supports, since
				// the model is not updated until the loop ends.
				var lastSupport = allSpans.Last().RightSupport;
				var lastSpan = allSpans.Last();

				var innerSupport = lastSupport.UpdateWith(
					default, default, SupportType.Simple, SupportLocation.Middle);

				var newSupport = lastSupport.UpdateWith(
					Guid.NewGuid(),
					lastSupport.X + length,
					momentRedistributionFactor: 1d);

				var newLastSpan = lastSpan.UpdateWith(
					rightSupport: innerSupport);

				var appendedSpan = new Span(length, innerSupport, newSupport);

				// The old last span is replaced at its index before the new span is appended after
				// it.
				allSpans[allSpans.Count - 1] = newLastSpan;
				allSpans.Add(appendedSpan);
			}

			// One UpdateSpans call, so loads are moved once, from the original spans to the final
			// ones.
			UpdateSpans(allSpans.AsReadOnly());
		}

		private static void ValidateSpanLength(Length length)
		{
			// Lengths below 100 mm are rejected, as are NaN and infinite lengths.
			const double minSpanLengthMm = 100d;

			// NaN fails every comparison and so passes this check, and +∞ is not below 100; the
			// next two checks catch these, while −∞ is caught here.
			if (length.Millimeters < minSpanLengthMm)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}

			if (double.IsNaN(length.Millimeters))
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}

			if (double.IsInfinity(length.Millimeters))
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}
		}

		public void RemoveSpan(Span span)
		{
			// Spans before the removed one are kept unchanged.
			var spanId = Spans.IndexOf(span);
			var updatedSpans = Spans.Take(spanId).ToList();

			// Each later span is rebuilt after the removed one, so the beam gets shorter by its
			// length; removing the middle of 4000, 3000 and 5000 mm gives 0–4000 and 4000–9000.
			for (var i = spanId + 1; i < Spans.Count; i++)
			{
				// The first rebuilt span after removing the first span starts on the removed
				// span's left support; otherwise the rebuilt list holds i−1 spans, so index i−2 is
				// the span just before.
				var leftSupport = updatedSpans.Count != 0
					? updatedSpans[i - 2].RightSupport
					: span.LeftSupport;

				var oldSpan = Spans.ElementAt(i);
				// Only the first span after the gap takes the removed span's left end rigidity
				// ratio; the others keep their own.
				var newSpan = oldSpan.UpdateWith(
					leftSupport: leftSupport,
					rightSupport: Spans.ElementAt(i).RightSupport.UpdateWith(x: leftSupport.X + oldSpan.Length),
					leftEndConnectionRigidityRatio: i == spanId + 1
						? span.LeftEndConnectionRigidityRatio
						: oldSpan.LeftEndConnectionRigidityRatio);

				updatedSpans.Add(newSpan);
			}

			// When the last span is removed the loop does nothing, so the new last span takes the
			// removed span's right support, placed at its own end, and its right end rigidity
			// ratio.
			if (updatedSpans.Any() && Spans.Last() == span)
			{
				var lastSpan = updatedSpans.Last();
				updatedSpans.Replace(lastSpan,
					lastSpan.UpdateWith(
						rightSupport: span.RightSupport.UpdateWith(x: lastSpan.RightSupport.X),
						rightEndConnectionRigidityRatio: span.RightEndConnectionRigidityRatio));
			}

			UpdateSpans(updatedSpans);
		}

		public void RemoveSupport(Support support)
		{
			if (support == null)
				throw new ArgumentNullException();

			if (!Supports.Contains(support))
				throw new ArgumentException("Supports Collection does not contain argument");

			var id = Supports.IndexOf(support);

			// With one span, removing any support clears the beam.
			if (Spans.Count == 1)
			{
				UpdateSpans(new List<Span>());
				return;
			}

			// The first support merges spans 0 and 1 and the last support (index Spans.Count)
			// merges the last two; any other support merges the spans on either side.
			var span = id == 0
				? Spans.ElementAt(0)
				: id == Spans.Count
					? Spans.ElementAt(id - 2)
					: Spans.ElementAt(id - 1);

			var nextSpan = id == 0
				? Spans.ElementAt(1)
				: id == Spans.Count
					? Spans.ElementAt(id - 1)
					: Spans.ElementAt(id);

			// The span on the left takes both lengths and the right span's right support; with
			// 4000 and 3000 mm spans, removing the middle support gives one 7000 mm span.
			var newSpans = Spans.ReplaceByGuid(
					span.UpdateWith(
						length: span.Length + nextSpan.Length,
						rightSupport: nextSpan.RightSupport))
				.Except(new[] { nextSpan })
				.ToList();

			UpdateSpans(newSpans);
		}

		/// <summary>
		/// Change the provided span to the new length. All following spans keep their
		/// lengths and are shifted accordingly. The full beam length will adapt accordingly.
		/// </summary>
		public void ChangeSpanLength(Span span, Length newLength)
		{
			// Following spans keep their lengths and move; with spans of 4000 and 3000 mm,
			// changing the first to 5000 moves the second to 5000–8000.
			var id = Spans.IndexOf(span);

			// The new length and the right support position are converted to the length unit set
			// in the settings.
			var newSpans = Spans.Take(id)
				.Append(span.UpdateWith(
					length: newLength.ToUnit(_settingsService.LengthUnit),
					rightSupport: span.RightSupport.UpdateWith(x: (span.LeftSupport.X + newLength).ToUnit(_settingsService.LengthUnit))))
				.ToList();

			for (int i = id + 1; i < Spans.Count; i++)
			{
				// Each later span starts on the right support of the span just added before it.
				var newLeftSupport = newSpans.ElementAt(i - 1).RightSupport;
				var newSpan = Spans.ElementAt(i);

				var rightSupport = newSpan.RightSupport.UpdateWith(
					x: newLeftSupport.X + newSpan.Length);

				newSpan = newSpan.UpdateWith(
					leftSupport: newLeftSupport,
					rightSupport: rightSupport);

				newSpans.Add(newSpan);
			}

			UpdateSpans(newSpans);
		}

		public void UpdateSpan(Span newSpan)
		{
			// Replaces the span by Id only; neighbouring spans that share its supports are not
			// changed.
			UpdateSpans(Spans.ReplaceByGuid(newSpan).ToList());
		}

		public void UpdateSupport(Support support, Optional<Length> x = default, Optional<SupportType> supportType = default, Optional<Length> width = default, Optional<ForcePerLength> translationalStiffness = default, Optional<RotationalStiffness> rotationalStiffness = default, Optional<double> momentRedistributionFactor = default)
		{
			// Only the Optional arguments that were given change; the others keep the support's
			// values.
			var newSupport = support.UpdateWith(
				x: x,
				supportType: supportType,
				width: width,
				translationalStiffness: translationalStiffness,
				rotationalStiffness: rotationalStiffness,
				momentRedistributionFactor: momentRedistributionFactor);

			UpdateSpansWithNewSupport(support, newSupport);
		}

		private void UpdateSpansWithNewSupport(Support oldSupport, Support newSupport)
		{
			// Found by support equality; either may be null when the support is at a beam end.
			var leftSpan = Spans.FirstOrDefault(span => span.RightSupport == oldSupport);
			var rightSpan = Spans.FirstOrDefault(span => span.LeftSupport == oldSupport);

			// The snapshot is taken only on the change into a hinge, so it keeps the ratios from
			// before the hinge.
			if (oldSupport.SupportType != SupportType.Hinge && newSupport.SupportType == SupportType.Hinge)
			{
				if (leftSpan is not null) _lastSpan[leftSpan.Id] = leftSpan;
				if (rightSpan is not null) _lastSpan[rightSpan.Id] = rightSpan;
			}

			var newSpans = Spans
				.Select(span =>
				{
					if (span == leftSpan)
					{
						// A hinge forces the rigidity ratio at that end to 0. A support that stops
						// being a hinge takes the stored ratio, if one exists. The span's own length
						// is recomputed from the moved support.
						return span.UpdateWith(
							length: (newSupport.X - span.LeftSupport.X).ToUnit(_settingsService.LengthUnit),
							rightSupport: newSupport,
							rightEndConnectionRigidityRatio: newSupport.SupportType == SupportType.Hinge ? 0
								: oldSupport.SupportType == SupportType.Hinge && _lastSpan.TryGetValue(leftSpan.Id, out var rSpan) ? rSpan.RightEndConnectionRigidityRatio : leftSpan.RightEndConnectionRigidityRatio);
					}

					if (span == rightSpan)
					{
						// The right span's length follows the moved support: moving a support from
						// 4000 to 4500 mm before a span ending at 7000 mm gives 2500 mm.
						return span.UpdateWith(
							length: (span.RightSupport.X - newSupport.X).ToUnit(_settingsService.LengthUnit),
							leftSupport: newSupport,
							leftEndConnectionRigidityRatio: newSupport.SupportType == SupportType.Hinge ? 0
								: oldSupport.SupportType == SupportType.Hinge && _lastSpan.TryGetValue(rightSpan.Id, out var lSpan) ? lSpan.LeftEndConnectionRigidityRatio : rightSpan.LeftEndConnectionRigidityRatio);
					}

					return span;
				})
				.ToList();

			UpdateSpans(newSpans);
		}

		private List<LoadCase> RefreshLoadsWithNewSpans(IReadOnlyCollection<Span> newSpans)
		{
			// Read before RefreshModel, so these are still the spans the load positions refer to.
			var oldSpans = Spans;
			var oldBeamLength = oldSpans.Sum(s => s.Length.Millimeters).Millimeters();
			var newBeamLength = newSpans.Sum(newSpan => newSpan.Length.Millimeters).Millimeters();

			return Beam.LoadCases.Select(lc =>
			{
				var newPointLoads = lc.PointLoads.Select(load =>
				{
					// Right is tried before Left, so a load on an inner support belongs to the
					// span starting there, and one at the beam's end to the last span.
					var oldSpan = GetSpan(XKey.Right(load.X_Global), oldSpans) ?? GetSpan(XKey.Left(load.X_Global), oldSpans) ?? oldSpans.FirstOrDefault();
					// The same span is found by Id in the new list; if it is gone, the old span's
					// own X0 is used.
					var newSpan = newSpans.FirstOrDefault(s => s.Id == oldSpan?.Id) ?? oldSpan ?? GetSpan(XKey.Right(load.X_Global), newSpans) ?? newSpans.FirstOrDefault();

					// A load beyond the old end is turned on again if it now fits: at 11000 mm on
					// a 10000 mm beam grown to 12000 mm, a GlobalAbsolute load becomes active.
					var isOutsideOldBeamLength = load.X_Global > oldBeamLength;

					// Example for GlobalRelative with an old beam of 10000 mm and a new beam of 12000
					// mm: a load at 2500 mm moves to 3000 mm. The LocalAbsolute mode keeps the offset
					// from the start of the span. The LocalRelative mode scales the offset by the ratio
					// of new to old span length, but only when the same span is found before and
					// after. GlobalAbsolute keeps the absolute position.
					var xGlobal = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X_Global,
						LoadCoordinates.GlobalRelative =>
							load.X_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};
					
					// Loads that end up past the new beam end are deactivated whatever their
					// earlier state.
					var isOutsideNewBeamLength = xGlobal > newBeamLength;

					return load.UpdateWith(
						xGlobal: xGlobal,
						isInactivated: isOutsideNewBeamLength || !isOutsideOldBeamLength && load.IsInactivated);
				});

				var newPointMoments = lc.PointMoments.Select(load =>
				{
					// Point moments are placed with the same span lookup and position rules as
					// point loads.
					var oldSpan = GetSpan(XKey.Right(load.X_Global), oldSpans) ?? GetSpan(XKey.Left(load.X_Global), oldSpans) ?? oldSpans.FirstOrDefault();
					var newSpan = newSpans.FirstOrDefault(s => s.Id == oldSpan?.Id) ?? oldSpan ?? GetSpan(XKey.Right(load.X_Global), newSpans) ?? newSpans.FirstOrDefault();

					var isOutsideOldBeamLength = load.X_Global > oldBeamLength;

					var xGlobal = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X_Global,
						LoadCoordinates.GlobalRelative =>
							load.X_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};

					var isOutsideNewBeamLength = xGlobal > newBeamLength;

					return load.UpdateWith(
						xGlobal: xGlobal,
						isInactivated: isOutsideNewBeamLength || !isOutsideOldBeamLength && load.IsInactivated);
				});

				var newUniformLoads = lc.UniformLoads.Select(load =>
				{
					// Distributed loads are assigned to a span only by their start point, with the
					// Right side.
					var oldSpan = GetSpan(XKey.Right(load.X0_Global), oldSpans) ?? oldSpans.FirstOrDefault();
					var newSpan = newSpans.FirstOrDefault(s => s.Id == oldSpan?.Id) ?? oldSpan ?? GetSpan(XKey.Right(load.X0_Global), newSpans) ?? newSpans.FirstOrDefault();

					// If the old beam had no spans, the new span stands in so the position
					// formulas still have a reference.
					oldSpan ??= newSpan;

					// For distributed loads the end point X1 decides whether the load was beyond
					// the old beam.
					var isOutsideOldBeamLength = load.X1_Global > oldBeamLength;

					var xGlobal0 = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X0_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X0_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X0_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X0_Global,
						LoadCoordinates.GlobalRelative =>
							load.X0_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};

					var xGlobal1 = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X1_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X1_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X1_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X1_Global,
						LoadCoordinates.GlobalRelative =>
							load.X1_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};


					// A distributed load is deactivated when its end point falls beyond the new
					// beam end.
					var isOutsideNewBeamLength = xGlobal1 > newBeamLength;

					return load.UpdateWith(
						x0Global: xGlobal0,
						x1Global: xGlobal1,
						isInactivated: isOutsideNewBeamLength || !isOutsideOldBeamLength && load.IsInactivated);
				});

				var newTrapezoidalLoads = lc.TrapezoidalLoads.Select(load =>
				{
					// Trapezoidal loads use the same start-point lookup and fallback as uniform
					// loads.
					var oldSpan = GetSpan(XKey.Right(load.X0_Global), oldSpans) ?? oldSpans.FirstOrDefault();
					var newSpan = newSpans.FirstOrDefault(s => s.Id == oldSpan?.Id) ?? oldSpan ?? GetSpan(XKey.Right(load.X0_Global), newSpans) ?? newSpans.FirstOrDefault();

					oldSpan ??= newSpan;

					var isOutsideOldBeamLength = load.X1_Global > oldBeamLength;

					var xGlobal0 = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X0_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X0_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X0_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X0_Global,
						LoadCoordinates.GlobalRelative =>
							load.X0_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};

					var xGlobal1 = load.LoadCoordinates switch
					{
						LoadCoordinates.LocalAbsolute =>
							newSpan.X0 + (load.X1_Global - oldSpan.X0),
						LoadCoordinates.LocalRelative =>
							oldSpan.Id == newSpan.Id
								? newSpan.X0 + (load.X1_Global - oldSpan.X0) * newSpan.Length / oldSpan.Length
								: load.X1_Global,
						LoadCoordinates.GlobalAbsolute =>
							load.X1_Global,
						LoadCoordinates.GlobalRelative =>
							load.X1_Global * newBeamLength / oldBeamLength,
						_ => throw new ArgumentOutOfRangeException(nameof(load))
					};

					var isOutsideNewBeamLength = xGlobal1 > newBeamLength;

					return load.UpdateWith(
						x0Global: xGlobal0,
						x1Global: xGlobal1,
						isInactivated: isOutsideNewBeamLength || !isOutsideOldBeamLength && load.IsInactivated);
				});

				// Concat<LoadBase> gives all four kinds one element type; they are rebuilt in the
				// order point loads, moments, uniform, trapezoidal.
				var newLoads =
					newPointLoads
					.Concat<LoadBase>(newPointMoments)
					.Concat(newUniformLoads)
					.Concat(newTrapezoidalLoads)
					.ToList();

				return lc.UpdateWith(
					loads: newLoads);
			})
				.ToList();
		}

		/// <summary>
		/// A strict interior hit wins for that span; otherwise a point within 0.01 mm of a span's
		/// start matches only with the Right side, and of its end only with the Left side.
		/// </summary>
		public static Span? GetSpan(XKey xKey, IEnumerable<Span> spans)
		{
			var x = xKey.X;

			foreach (var span in spans)
			{
				if (span.X0 < x && span.X1 > x)
				{
					return span;
				}

				if (span.X0.Millimeters.AlmostEqual(x.Millimeters, 1e-2) && xKey.SectionSide == SectionSide.Right)
				{
					return span;
				}

				if (span.X1.Millimeters.AlmostEqual(x.Millimeters, 1e-2) && xKey.SectionSide == SectionSide.Left)
				{
					return span;
				}
			}

			// A Left or Right point that matches no span gives null, so a caller can try the other
			// side. A Middle point that matches none (one on a support) falls back to the first span.
			return xKey.SectionSide == SectionSide.Middle ? spans.FirstOrDefault() : null;
		}

		/// <summary>
		/// Wraps from the last span back to the first; a span not in the list gives null.
		/// </summary>
		public Span? GetNextSpanOrFirst(Span span)
		{
			if (!Spans.Contains(span))
			{
				return null;
			}

			return span != Spans.Last()
				? Spans.ElementAt(Spans.IndexOf(span) + 1)
				: Spans.First();
		}

		/// <summary>
		/// A null load gives null; a load on a support belongs to the span starting there, or else
		/// to the span ending there.
		/// </summary>
		public Span? GetSpan(ConcentratedLoadBase concentratedLoad)
		{
			return concentratedLoad is not null
				? GetSpan(XKey.Right(concentratedLoad.X_Global), Spans)
					?? GetSpan(XKey.Left(concentratedLoad.X_Global), Spans)
				: null;
		}

		/// <summary>
		/// Distributed loads are placed by their start point X0 alone.
		/// </summary>
		public Span? GetSpan(DistributedLoadBase distributedLoad)
		{
			return distributedLoad is not null
				? GetSpan(XKey.Right(distributedLoad.X0_Global), Spans)
					?? GetSpan(XKey.Left(distributedLoad.X0_Global), Spans)
				: null;
		}
	}
}
