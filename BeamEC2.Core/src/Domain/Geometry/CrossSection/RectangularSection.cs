/*
 * Models a rectangular concrete section from web width and height. The constructor derives the
 * area, self-weight and second moment of area once. Both edges share a single calculation object.
 * Two methods return Calculation results with LaTeX strings: the notional size h0 for a given
 * drying exposure, and the required shear reinforcement per unit length. Serialized data is
 * migrated by removing Name and Id.
 */
#region

using System;
using System.Runtime.Serialization;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitsNet;
using Weingartner.Json.Migration;

#endregion

namespace BeamEC2.Core.Domain.Geometry.CrossSection
{
	[DataContract, Migratable("-319219604")]
	public class RectangularSection : IConcreteSection
	{
		[DataMember]
		public string SectionType { get; } = nameof(RectangularSection);

		[DataMember]
		public int Version { get; } = 1;

		[JsonConstructor]
		public RectangularSection(Length webWidth, Length height)
		{
			WebWidth = webWidth;
			Height = height;

			Area = webWidth * height;
			// Area in m² times 25 gives kN/m, e.g. 0.3 m × 0.6 m = 0.18 m² gives 4.5 kN/m.
			SelfWeight = (25.0 * Area.SquareMeters).KilonewtonsPerMeter();

			// Uses b·h³/12, e.g. 0.3 × 0.6³ / 12 = 0.0054 m⁴ for the default section.
			SecondMomentOfArea =
				AreaMomentOfInertia.FromMetersToTheFourth(WebWidth.Meters * Math.Pow(Height.Meters, 3) / 12.0);

			UpperEdgeTensionCalculations = new RectangularSectionCalculations(this);
			// Upper and lower edge tension point to the same instance.
			LowerEdgeTensionCalculations = UpperEdgeTensionCalculations;
		}

		/// <summary>
		/// An Optional left without a value keeps the current dimension, and the derived values are
		/// rebuilt by a new instance.
		/// </summary>
		public RectangularSection UpdateWith(Optional<Length> webWidth = default, Optional<Length> height = default) =>
			new(webWidth.GetValue(WebWidth), height.GetValue(Height));

		[DataMember]
		public Length WebWidth { get; }

		[DataMember]
		public Length Height { get; }

		public Area Area { get; protected set; }
		public ForcePerLength SelfWeight { get; protected set; }
		public AreaMomentOfInertia SecondMomentOfArea { get; protected set; }

		public ConcreteSectionCalculationsBase UpperEdgeTensionCalculations { get; protected set; }
		public ConcreteSectionCalculationsBase LowerEdgeTensionCalculations { get; protected set; }

		public Calculation<Length> Get_h0(DryingExposed dryingExposed)
		{
			// Picks the perimeter exposed to drying. Any other enum value throws.
			var perimeter = dryingExposed switch
			{
				DryingExposed.FourSided => 2.0 * (WebWidth + Height),
				DryingExposed.TwoSided => 2.0 * (WebWidth),
				DryingExposed.UpperSide => WebWidth,
				DryingExposed.LowerSide => WebWidth,
				_ => throw new ArgumentOutOfRangeException(nameof(dryingExposed), dryingExposed, null)
			};

			// A zero web width makes every perimeter zero, so an error result is returned instead
			// of dividing by zero.
			if (LengthMixin.AboutEqual(perimeter, Length.Zero))
			{
				return Calculation<Length>.Error(Length.Zero, "Cannot calculate h0 when Perimeter is zero.");
			}

			// For the default section with four sides exposed: 2 × 0.18 m² / 1.8 m = 0.2 m.
			Length h0 = 2.0 * Area / perimeter;

			var symbol = "h" + "0".Sub();
			var code = "2 \\cdot \\frac{ A" + "c".Sub() + " }{ u }";
			var latex =
				$"2 \\cdot \\frac{{ {Area.ToUnitValue(0, 1).ToLaTeX(includeUnit: false)} }}{{ {perimeter.ToUnitValue(0, 1).ToLaTeX(includeUnit: false)} }}";

			return Calculation<Length>.Success(h0, symbol, code, latex, x => x.ToUnitValue(0, 1));
		}

		public Calculation<Length> Get_Asw_s_Rqd(ConcreteMaterial concrete, Force VmaxAbsULS, Length z)
		{
			Pressure fywd = concrete.ShearReinforcementQuality.fyk / concrete.NationalAnnex.gamma_s;
			var cotTheta = concrete.CotTheta;
			// The division is done in SI units, so the required area per length comes out in m²/m
			// and is stored as a Length.
			Length rqd = (VmaxAbsULS.Newtons / (z.Meters * cotTheta * fywd.NewtonsPerSquareMeter)).Meters();

			var symbol = "A" + "sw,s,Rqd".Sub();
			var code = $"\\frac{{ V{"maxAbs,ULS".Sub()} }}{{ z \\cdot \\cot{"\\theta".Sub()} \\cdot f{"yd".Sub()} }}";
			var latex =
				$"\\frac{{ {VmaxAbsULS.Kilonewtons.RoundToDisplayStringLatex(0, 1)} }}{{ {z.ToUnitValue(0, 1).ToLaTeX(false)} \\cdot {cotTheta.RoundToDisplayStringLatex(0, 1)} \\cdot {fywd.ToUnitValue(0, 1).ToLaTeX(false)} }}";

			return Calculation<Length>.Success(rqd, symbol, code, latex,
				x => x.ToUnitValue(@"\frac{{ mm^2 }}{{ mm }}", 0, 1));
		}

		private static JObject Migrate_1(JObject data, JsonSerializer serializer)
		{
			// Skips the removal when the first token contains "$ref", so reference-only objects
			// keep their properties.
			if (!data.First.ToString().Contains("$ref"))
			{
				data.Remove("Name");
				data.Remove("Id");
			}

			return data;
		}

		public static RectangularSection Default { get; } = new(300.Millimeters(), 600.Millimeters());
	}
}
