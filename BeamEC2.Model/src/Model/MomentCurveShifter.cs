/*
 * Builds a shifted envelope of bending moment along a beam. Each coordinate first gets the largest
 * moment over all load-case combinations, floored at zero. The coordinates are then walked in
 * order, and each value is moved by the distance Get_al gives: to the left where the envelope
 * rises and to the right where it falls. The walk keeps a sorted map of shifted points, the
 * previous trend and the position where the trend last changed. Each step is handled as a jump, a
 * zero stretch, a rise from zero, a peak, a valley or a monotone run, and the finished curve is
 * extended flat to both beam ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Result;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics.Interpolation;
using UnitsNet;

namespace BeamEC2.Model.Model
{
	public class MomentCurveShifter
	{
		/// <summary>
		/// Expects allCoordinates sorted ascending and non-empty, since the walk looks one index
		/// ahead and reads the first and last entries. The returned keys are shifted positions, so
		/// they need not match the input coordinates.
		/// </summary>
		public static SortedDictionary<XKey, Torque> ShiftMomentCurve(
			IReadOnlyList<XKey> allCoordinates,
			IReadOnlyCollection<ILoadCaseCombination> combinations,
			BeamModelResults modelResults,
			Func<SectionalResult, Torque> GetMoment,
			Func<XKey, Length> Get_al)
		{
            var ulsResults = allCoordinates.ToDictionary(x => x, x => MathHelper.Max(Torque.Zero, GetULSResults(x).DefaultIfEmpty().Max(GetMoment)));

            SortedDictionary<XKey, Torque> results = [];
			
			// With no combinations, or a moment within 0.1 N·m of zero everywhere, nothing is
			// shifted and a flat zero line over the beam is returned.
			if (combinations.Count == 0 || ulsResults.Values.All(x => x.Abs() <= 0.1.NewtonMeters()))
			{
				results[allCoordinates[0]] = Torque.Zero;
				results[allCoordinates[^1]] = Torque.Zero;
				return results;
			}
			
			bool? isIncreasingTorque = null;

			// Position where the trend last changed or a jump was handled. Windows and splines
			// ignore points before it, so earlier branches are not reshaped.
			XKey x_lastShift = new();

			for (int i = 0; i < allCoordinates.Count; i++)
			{
				XKey x0 = allCoordinates[i];
				XKey x1 = allCoordinates[Math.Min(i + 1, allCoordinates.Count - 1)];

				var torque0 = ulsResults[x0];
				var torque1 = ulsResults[x1];

				// Coincident points with equal moments keep the previous trend, or count as rising
				// if there is none yet. Otherwise the step rises only when torque1 is strictly
				// larger, so a flat run counts as falling. At the last index x1 equals x0, so the
				// trend carries over.
				var isIncreasingTorqueCurrentStep = (x0.X - x1.X).Abs() <= 0.1.Millimeters() && (torque1 - torque0).Abs() <= 0.1.NewtonMeters()
													? isIncreasingTorque ?? true
													: torque1 > torque0;

				var xLeft = x0 - Get_al(x0);
				var xRight = x0 + Get_al(x0);
				// For example, x0 = 2000 mm with a shift of 300 mm lands at 1700 mm on a rise and
				// at 2300 mm on a fall.
				var xKey = isIncreasingTorqueCurrentStep ? xLeft : xRight;

				// Jump: two points at one position with different moments.
				if ((x0.X - x1.X).Abs() <= 0.1.Millimeters() && !((torque1 - torque0).Abs() <= 0.1.NewtonMeters()))
				{
					// Shifted points at or beyond x1 that earlier steps placed; they are rebuilt
					// around the jump.
					var firstXL = results.Reverse().TakeWhile(kvp => kvp.Key >= x1).Reverse().ToDictionary(x => x.Key, x => x.Value);

					// Window from xLeft to xRight that starts no earlier than the last shift
					// position and is always closed by xRight.
					var futureXs = allCoordinates.SkipWhile(x => x <= xLeft)
												 .Prepend(xLeft)
												 .SkipWhile(x => x < x_lastShift)
												 .TakeWhile(x => x < xRight)
												 .Append(xRight);


					var futureResults = futureXs.ToDictionary(x => x, x => GetULSResults(x).Max(GetMoment));


					var maxLeft = futureResults.Any() ? futureResults.Values.Max() : MathHelper.Max(torque0, torque1);


					// Linear spline through the current result, padded with its first and last
					// values so any position outside them reads as flat. It needs at least two
					// points.
					LinearSpline? splinePrev = results.Count <= 1 ? null : LinearSpline.InterpolateSorted([double.MinValue,
						.. results.Keys.Select(x => x.X.Millimeters),
						double.MaxValue
						],
					   [results.Values.First().KilonewtonMeters, .. results.Select(x => x.Value.KilonewtonMeters), results.Values.Last().KilonewtonMeters]);


					var fx0Exists = results.TryGetValue(x0, out var fx0);
					var fx1Exists = results.TryGetValue(x1, out var fx1);

					// If the curve already reaches past the jump, each side keeps the larger of
					// its raw moment and the value already on the curve.
					if (firstXL.Any())
					{
						if (!fx0Exists)
						{
							fx0 = splinePrev == null ? torque0 : splinePrev.Interpolate(x0.X.Millimeters).KilonewtonMeters();
						}

						if (!fx1Exists)
						{
							fx1 = splinePrev == null ? torque1 : splinePrev.Interpolate(x1.X.Millimeters).KilonewtonMeters();
						}

						results[x0] = MathHelper.Max(torque0, fx0);
						results[x1] = MathHelper.Max(torque1, fx1);
					}
					else
					{
						results[x0] = torque0;
						results[x1] = torque1;
					}

                    if (isIncreasingTorque ?? false)
					{
						var fxLeft = splinePrev == null ? results[x0] : splinePrev.Interpolate(xLeft.X.Millimeters).KilonewtonMeters();
						results[xLeft] = MathHelper.Max(results[x0], fxLeft);
					}

					foreach (var id in firstXL.Keys)
					{
						var isMomentCurve = firstXL.TryGetValue(id, out var value);
						var fidm = isMomentCurve ? value : splinePrev == null ? Torque.Zero : splinePrev.Interpolate(id.X.Millimeters).KilonewtonMeters();
						// Left of the jump, points take maxLeft when the moment drops; right of
						// it, they take maxLeft when the moment rises. On the other side, each
						// point keeps the larger of its current value and that side's moment.
						if (id <= x0)
							results[id] = torque0 > torque1 ? maxLeft : MathHelper.Max(fidm, torque0);
						else
							results[id] = torque0 > torque1 ? MathHelper.Max(fidm, torque1) : maxLeft;
					}

					if (torque0 > torque1)
					{
						// On a drop, results between xLeft and x0 are raised to at least torque0,
						// so the higher side covers the whole shift length.
						var resultsAfterId = results.SkipWhile(x => x.Key < xLeft).TakeWhile(x => x.Key < x0);

						foreach (var kvp in resultsAfterId.ToList())
						{
							results[kvp.Key] = MathHelper.Max(kvp.Value, torque0);
						}
					}



					// The trend after the jump is read two indices ahead, because x1 shares x0's
					// position. For example, i = 3 with ten coordinates reads index 5, clamped to
					// the second-to-last index near the end.
					isIncreasingTorqueCurrentStep = ulsResults[allCoordinates[Math.Min(i + 2, allCoordinates.Count - 2)]] > torque1;

					x_lastShift = x0;


					// If the moment rises after the jump, points beyond x1 are dropped so that
					// later rising steps can rebuild them from left-shifted positions.
					if (isIncreasingTorqueCurrentStep)
					{
						var xToRemove = results.Keys.SkipWhile(x => x <= x1).ToList();
						foreach (var key in xToRemove)
						{
							results.Remove(key);
						}
					}
				}

				else if (torque0 < 0.1.NewtonMeters() && torque1 < 0.1.NewtonMeters())
				{
					// Both ends are zero: a still nonzero curve is closed back down at the
					// position shifted by the previous trend.
					if (results.Any())
					{
						if (results.Last().Value.Abs() > 0.1.NewtonMeters())
						{
							var point = isIncreasingTorque!.Value ? xLeft : xRight;
							results[point] = torque0;
						}
					}
				}

				else if (torque0 < 0.1.NewtonMeters() && torque1 >= 0.1.NewtonMeters())
				{
					// We just create a step towards the next torque

					if (!results.Any() || xLeft > results.Last().Key)
					{
						results[xLeft] = torque0;
					}
				}

				else if (
						isIncreasingTorque.GetValueOrDefault()
						&& !isIncreasingTorqueCurrentStep
						&& torque1 >= 0.1.NewtonMeters())
				{
					// Peak: the previous step rose and this one falls.
					var reversedEnumer = results.Reverse().TakeWhile(kvp => kvp.Key >= x0).Reverse();
					var fEntriesAfterFirst = reversedEnumer.ToDictionary(x => x.Key, x => x.Value);

					// Coordinates after xLeft and from the last shift position on, before xRight;
					// their peak startMax is held across the peak.
					var minEntriesForW1 = allCoordinates.SkipWhile(x => x <= xLeft || x < x_lastShift).TakeWhile(x => x < xRight);
					var fResultsw1 = minEntriesForW1.ToDictionary(x => x, x => ulsResults.ContainsKey(x) ? ulsResults[x] : MathHelper.Max(Torque.Zero, GetULSResults(x).DefaultIfEmpty().Max(GetMoment)));
					var startMax = fResultsw1.Any() ? fResultsw1.Values.Max() : torque1;

					var xLast = fEntriesAfterFirst.LastOrDefault().Key;

					// Spline over results from the last shift position on, padded out to the beam
					// ends with that part's end values.
					LinearSpline? splineNext = fEntriesAfterFirst.Count <= 1 ? null : LinearSpline.InterpolateSorted(
						[
						allCoordinates[0].X.Millimeters,
						.. results.Keys.SkipWhile(x => x < x_lastShift).Select(x => x.X.Millimeters),
						allCoordinates[^1].X.Millimeters
						],
						[
						results.SkipWhile(x => x.Key < x_lastShift).First().Value.KilonewtonMeters,
						.. results.SkipWhile(x => x.Key < x_lastShift).Select(x => x.Value.KilonewtonMeters),
						results.Values.Last().KilonewtonMeters
						]
											  );

					// Only window coordinates after x0 and not past the end of the existing tail
					// are rewritten.
					var validEntries = fResultsw1.Keys.SkipWhile(x => x <= x0).TakeWhile(x => x <= fEntriesAfterFirst.LastOrDefault().Key);

					// w0 is higher than w1 - we need to extend the value to cover both areas
					foreach (var xCoord in validEntries)
					{
						var futureMomentExists = fEntriesAfterFirst.TryGetValue(xCoord, out var futureMoment);
						var futureMoment1 = futureMomentExists ? futureMoment : splineNext != null ? splineNext.Interpolate(xCoord.X.Millimeters).KilonewtonMeters() : Torque.Zero;

						var startValue = xCoord.IsWithin(x0, xLast) ? MathHelper.Max(startMax, futureMoment1) : startMax;

						results[xCoord] = startValue;
					}


					if (!validEntries.Any())
					{
						results[xKey] = torque0;
					}
				}
				else if (!(isIncreasingTorque ?? true) && isIncreasingTorqueCurrentStep)
				{
					// Valley: the previous step fell and this one rises. The rising branch is
					// merged with the curve already built, up to the further of its last point and
					// x0.
					var lastX = results.Last().Key;
					lastX = lastX > x0 ? lastX : x0;

					// Each remaining coordinate is paired with its left-shifted position. The
					// leading ones that land at or before lastX, plus one more, overlap the
					// existing curve.
					var shiftedCoordinates = allCoordinates.Skip(i).Select(x => (Coordinate: x, Shifted: x - Get_al(x))).ToList();
					var countBeforeLast = shiftedCoordinates.TakeWhile(tpl => tpl.Shifted <= lastX).Count();

					var futureXCoordinates = shiftedCoordinates.Take(countBeforeLast + 1)
															   .ToDictionary(tpl => tpl.Shifted, tpl => ulsResults[tpl.Coordinate]);

					var previousEntry = futureXCoordinates.FirstOrDefault();

					// The overlap is cut at the first point that falls or jumps, so only a
					// steadily rising run is merged. The first entry is compared with itself and
					// always passes.
					futureXCoordinates = futureXCoordinates.TakeWhile(x =>
					{
						var isNotDecreasing = x.Value >= previousEntry.Value;
						var isJump = (x.Key.X - previousEntry.Key.X).Abs() <= 0.1.Millimeters() && !((x.Value - previousEntry.Value).Abs() <= 0.1.NewtonMeters());
						previousEntry = x;
						return isNotDecreasing && !isJump;
					}).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

					if (futureXCoordinates.Count > 1)
					{
						// Results from the point just before the first rising key onward. With
						// none before it, Skip gets -1 and keeps them all.
						var countBeforeFuture = results.TakeWhile(x => x.Key < futureXCoordinates.First().Key).Count();
						var previousResults = results.Skip(countBeforeFuture - 1).ToDictionary(x => x.Key, x => x.Value);

						LinearSpline? splineFuture = futureXCoordinates.Count <= 1 ? null : LinearSpline.InterpolateSorted(
							[
							allCoordinates[0].X.Millimeters,
							.. futureXCoordinates.Keys.Select(x => x.X_Rounded.Meters),
							allCoordinates[^1].X.Millimeters
							],
							[
							futureXCoordinates.Values.First().KilonewtonMeters,
							.. futureXCoordinates.Values.Select(x => x.KilonewtonMeters),
							futureXCoordinates.Values.Last().KilonewtonMeters
							]);

						LinearSpline? splinePrevious = previousResults.Count <= 1 ? null : LinearSpline.InterpolateSorted(
							[
							allCoordinates[0].X.Millimeters,
							.. previousResults.Keys.Select(x => x.X_Rounded.Meters),
							allCoordinates[^1].X.Millimeters
							],
							[
							previousResults.Values.First().KilonewtonMeters,
							.. previousResults.Values.Select(x => x.KilonewtonMeters),
							previousResults.Values.Last().KilonewtonMeters
							]);

						// The last rising point is left out because it lies past the overlap. Each
						// updated point takes the largest of the rising branch, the earlier curve
						// and any stored value.
						var coordinatesToUpdate = futureXCoordinates.Keys.SkipLast(1).Concat(previousResults.Keys).ToList();

						foreach (var xCoord in coordinatesToUpdate)
						{
							var futureMoment = Torque.Zero;

							if (xCoord >= futureXCoordinates.Keys.First())
							{
								double? interpolated = splineFuture?.Interpolate(xCoord.X_Rounded.Meters);
								// A non-numeric interpolation leaves the rising branch at zero
								// there.
								if (interpolated.HasValue && interpolated.GetValueOrDefault().IsNumeric())
									futureMoment = interpolated.KilonewtonMeters();
							}

							if (!previousResults.TryGetValue(xCoord, out var previousMoment) && previousResults.Any())
							{
								previousMoment = xCoord <= previousResults.Keys.Last()
									? (splinePrevious == null ? 0d : splinePrevious.Interpolate(xCoord.X_Rounded.Meters)).KilonewtonMeters()
									: Torque.Zero;
							}

							var maxMoment = MathHelper.Max(futureMoment, previousMoment);
							results[xCoord] = results.TryGetValue(xCoord, out var existing) ? MathHelper.Max(maxMoment, existing) : maxMoment;
						}
					}
				}
				else
				{
					// Monotone step: the moment is placed at xKey only if no result lies beyond
					// it, merging with any value already there.
					if (results.LastOrDefault().Key <= xKey)
						results[xKey] = results.TryGetValue(xKey, out var prev) ? MathHelper.Max(torque0, prev) : torque0;
					// A lone first point shifted right would leave the start bare, so its value is
					// copied to the first coordinate.
					if (results.Count == 1 && xKey > allCoordinates[0])
						results[allCoordinates[0]] = results.Single().Value;

					// Results beyond xKey are raised to at least torque0, so the curve never dips
					// below this step's moment.
					foreach (var kvp in results.Where(x => x.Key > xKey).ToList())
						results[kvp.Key] = MathHelper.Max(kvp.Value, torque0);
				}

				// On the first step the null trend differs from any value, so x_lastShift starts
				// at the first coordinate.
				if (isIncreasingTorque != isIncreasingTorqueCurrentStep)
					x_lastShift = x0;
				isIncreasingTorque = isIncreasingTorqueCurrentStep;
			}

			var first = allCoordinates[0];
			var last = allCoordinates[^1];

			// Shifts can leave the ends uncovered, so the curve is extended flat to the first and
			// last coordinates.
			if (results.First().Key > first)
				results.Add(first, results.First().Value);

			if (results.Last().Key < last)
				results.Add(last, results.Last().Value);

			return results;



			// One sectional result per combination at the coordinate, or none when there are no
			// combinations.
			IEnumerable<SectionalResult> GetULSResults(XKey xKey)
			{
				if (!combinations.Any())
					return Enumerable.Empty<SectionalResult>();

				return combinations.Select(uls => modelResults.GetSectionalResult(xKey, uls));
			}
		}
	}
}
