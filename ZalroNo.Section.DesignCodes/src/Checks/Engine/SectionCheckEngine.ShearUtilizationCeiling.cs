/*
 * Helpers for a shear utilization ceiling on one section. They test whether the section's concrete
 * lies within the levels of the gross Vy shear geometry, compute a concrete-only shear capacity
 * for a given axial force and effective depth, and find the depth of the shallowest bar or strand.
 * FloorAt keeps its results in _floors, keyed by axial force in newtons and depth in metres, so
 * equal inputs call the design code only once.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using Serilog;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnitsNet.Units;
using UnitsNet;
namespace ZalroNo.Section.DesignCodes.Checks.Engine;
public static partial class SectionCheckEngine {
	internal sealed partial class ShearUtilizationCeiling {
		private static Boolean ConcreteWithinTheLevels (ConcreteSection section, SectionShearGeometry grossY) {
			var levels = grossY.Levels;
			if (levels == null) return false;
			// Every point of the concrete geometries.
			var yExtentMm = section.ConcreteGeometries.SelectMany (g => g.Points).Select (p => p.Y.Meters).ToList ();
			// Point heights are in metres and the levels are in millimetres, hence the division by
			// 1000. A section with no concrete points is treated as not within the levels.
			return yExtentMm.Count > 0 &&
				yExtentMm.Min () >= levels.BottomMm / 1000.0 - LevelTolerance_m && yExtentMm.Max () <= levels.TopMm / 1000.0 + LevelTolerance_m;
		}

		/// <summary>The concrete-only shear capacity at one level, cached per axial force and effective depth - or
		/// null where the calculation errs or gives no positive, finite force.</summary>
		private Force? FloorAt (UlsDesignActions floored, Length d) {
			var key = (floored.N.Newtons, d.Meters);
			if (_floors.TryGetValue (key, out var cached)) return cached;
			// The regime is forced to cracked, with no provided stirrups and no partition
			// override, so the result is the capacity of the concrete alone.
			var optionsNow = ShearOptionsForActions.For (_options, floored) with { Regime = new CrackedUncrackedRegime.Cracked (null), ProvidedStirrups = null, TensilePartitionOverride = null };
			var geometry = _gross with {
				b_w = _width.Value,
				Partition = new ShearTensilePartition (d, Area.Zero, true, ShearLeverArmOrigin.Shortcut),
				SumDuctDiameter = Length.Zero, DuctConfig = null,
			};
			var (capacity, errored) = _designCode.CalculateConcreteOnlyShearCapacityScalar (_section, geometry, optionsNow);
			// An errored, non-positive or non-finite capacity becomes null, and that null is
			// cached like any other result.
			Force? floor = errored || capacity <= Force.Zero || !Double.IsFinite (capacity.Newtons) ? null : capacity;
			_floors[key] = floor;
			return floor;
		}

		/// <summary>Every lumped bar and bonded strand of the section.</summary>
		private static IEnumerable<CPGeom> Steel (ConcreteSection section) => [
			.. section.LumpedReinforcementGeometries.Select (bar => bar.Geom),
			.. section.BondedStrandGeometries.Select (strand => strand.Geom),
		];

		// The shallowest steel's depth from the compressed face - and none if even the deepest steel lies
		// no deeper than the centroid.
		private static Length? ShallowestSteel (ConcreteSection section, Boolean atMax) {
			Length DepthOf (Point p) => EffectiveDepthCalculator.DepthFromCompressedFace (
				section, ShearAxis.Vy, atMax, EffectiveDepthCalculator.Along (ShearAxis.Vy, p));
			var centroidDepth = DepthOf (section.ElasticCentroid);
			var depths = Steel (section).Select (g => DepthOf (g.Centroid)).ToList ();
			// Returns null unless at least one steel centroid lies deeper than the elastic
			// centroid by more than shows as zero. Otherwise the minimum over all steel is
			// returned, and that minimum may itself lie above the centroid.
			if (!depths.Any (depth => {
				Length above = depth - centroidDepth;
				return above > Length.Zero && !LengthPrecision.ShowsAsZero (above);
			})) return null;
			return depths.Min ();
		}

		private static readonly Pressure SteelStressCeiling = Pressure.FromMegapascals (2500);
	}
}
