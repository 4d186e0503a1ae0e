/*
 * Models a uniform distributed load of amplitude Amplitude between the global positions X0_Global
 * and X1_Global. Instances are never modified: UpdateWith builds a new load and keeps every value
 * that is not passed in. Duplicate and SplitByXCoordinates both go through UpdateWith with fresh
 * ids. The static Migrate_1 and Migrate_2 steps rewrite older JSON, and the second one turns
 * span-local positions into global ones.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using JetBrains.Annotations;
using MathNet.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Loads
{
	[DataContract]
	[Migratable("-782661322")]
	[UsedImplicitly]
	public partial class UniformLoad:DistributedLoadBase, IUniformLoad
	{
		/// <summary>
		/// Every load built through this constructor gets a new Guid and passes default as the
		/// creation value.
		/// </summary>
		[JsonConstructor]
		public UniformLoad(ForcePerLength amplitude, Length x0_Global, Length x1_Global, LoadCoordinates loadCoordinates =  LoadCoordinates.LocalRelative, bool isInactivated=false) 
		:this(Guid.NewGuid(), amplitude, x0_Global,x1_Global, loadCoordinates, isInactivated, default)
		{
		}

		public UniformLoad UpdateWith(Optional<Guid> id = default, Optional<ForcePerLength> amplitude = default, Optional<Length> x0Global = default, Optional<Length> x1Global = default, Optional<bool> isInactivated = default, Optional<LoadCoordinates> loadCoordinates = default)
		{
			// Created is always carried over from this instance, whatever the caller passes.
			return new UniformLoad(id.GetValue(Id), amplitude.GetValue(Amplitude), x0Global.GetValue(X0_Global), x1Global.GetValue(X1_Global), loadCoordinates.GetValue(LoadCoordinates), isInactivated.GetValue(IsInactivated), Created);

		}

		public override LoadBase Duplicate()
		{
			// Only the id changes, so the copy keeps the same amplitude, extents and flags.
			return UpdateWith(Guid.NewGuid());
		}

		[DataMember]
		public override string LoadType => nameof(UniformLoad);

		[DataMember]
		public ForcePerLength Amplitude { get;  }

		public override IEnumerable<LoadBase> SplitByXCoordinates(IEnumerable<Length> xCoordinates)
		{
			// Only cut points strictly inside the load count. Repeated points are not merged, so
			// each repeat gives a zero-length piece. For example, a 0–6 m load with cuts {2, 4, 8}
			// splits into 0–2, 2–4 and 4–6 m.
			var coordinates = xCoordinates.Where(x => x > X0_Global && x < X1_Global).OrderBy(x => x);
			Length x0 = X0_Global;
			foreach (var x in coordinates)
			{
				yield return UpdateWith(Guid.NewGuid(), x0Global: x0, x1Global: x);
				x0 = x;
			}

			// With no inner cuts, this single piece is the whole load under a new id.
			yield return UpdateWith(Guid.NewGuid(), x0Global: x0, x1Global: X1_Global);
		}

		private static JObject Migrate_1(JObject data, JsonSerializer serializer)
		{
			var fistToken = data.First;
			var value = fistToken.ToString();


			// A first token containing "$ref" marks a Json.NET reference to an object written
			// elsewhere, so it is left unchanged.
			if (!value.Contains("$ref"))
			{
				data[nameof(UniformLoad.LoadCoordinates)] = JToken.FromObject(LoadCoordinates.LocalRelative, serializer);
				data["BeamLength"] = JObject.FromObject(1.0.Meters(), serializer);
			}
			return data;

		}

		[DataMember]
		public int Version { get; }

		private static JObject Migrate_2(JObject data, JsonSerializer serializer)
		{
			var fistToken = data.First;
			var value = fistToken.ToString();


			if (!value.Contains("$ref"))
			{
				var span = serializer.Deserialize<Span>(data["Span"].CreateReader());
				var x0_Local = serializer.Deserialize<Length>(data["X0_Local"].CreateReader());
				var x1_Local = serializer.Deserialize<Length>(data["X1_Local"].CreateReader());
				// The global position is span.X0 plus the local offset, rounded to 0.1 mm with −0
				// turned into 0. For example, 2000 + 350.04 mm gives 2350.0 mm. Without a span,
				// the rounded local value is used.
				var x0_Global = span != null ? (span.X0 + x0_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() : x0_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();
				var x1_Global = span != null ?(span.X0 + x1_Local).Millimeters.Round(1).NegativeZeroToZero().Millimeters() : x1_Local.Millimeters.Round(1).NegativeZeroToZero().Millimeters();

				data[nameof(UniformLoad.X0_Global)] = JObject.FromObject(x0_Global, serializer);
				data[nameof(UniformLoad.X1_Global)] = JObject.FromObject(x1_Global, serializer);
				// The local fields are removed only after the global values have been written.
				data.Remove("X0_Local");
				data.Remove("X1_Local");
			}
			return data;
		}

		public override string ToString()
		{
			return $"{nameof(UniformLoad)} q={Amplitude} [{Id}]";
		}


	}
}
