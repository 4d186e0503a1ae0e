/*
 * Models an immutable group of longitudinal bars over the span X0 to X1. It holds either a bar
 * count or a spacing per metre and derives the other, along with total area, steel weight and two
 * label strings, all fixed once the main constructor runs. The JSON constructor and UpdateWith
 * both funnel into that constructor, and UpdateWith returns a fresh instance instead of changing
 * this one. Serialized data passes through numbered static migration methods that patch older
 * JObject shapes, and one of them draws tag numbers from a static counter shared by every
 * deserialization.
 */
using System;
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitsNet;
using Weingartner.Json.Migration;
using Concrete = BeamEC2.Core.Material.Concrete;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement
{
    [DataContract]
    [Migratable("263792239")]
    // ReSharper disable once InconsistentNaming
    public class LongitudinalReinforcementGroup : ReinforcementGroupBase
    {
        /// <summary>
        /// Deserialization entry point: it always supplies a count and no spacing, sets a to x1 −
        /// x0 because a is not a data member, and gives the group a new Guid on each load.
        /// </summary>
        [JsonConstructor]
        public LongitudinalReinforcementGroup(
            int tagNumber,
            Length diameter,
            Length x0,
            Length x1,
            Concrete.ReinforcementQuality.IReinforcementQuality reinforcementQuality,
            Length distanceToEdge,
            ReinforcementType reinforcementType,
            Length b,
            Length R,
            double numberOfBars,
            EndAnchorageType leftAnchorage,
            EndAnchorageType rightAnchorage) : this(tagNumber, Guid.NewGuid(), diameter, x0, x1, reinforcementQuality, distanceToEdge, reinforcementType, x1 - x0, b, R, numberOfBars,
            null, leftAnchorage, rightAnchorage) { }

        // ReSharper disable once TooManyArguments
        public LongitudinalReinforcementGroup(
            int tagNumber,
            Guid id,
            Length diameter,
            Length x0,
            Length x1,
            Concrete.ReinforcementQuality.IReinforcementQuality reinforcementQuality,
            Length distanceToEdge,
            ReinforcementType reinforcementType,
            Length a,
            Length b,
            Length R,
            double? numberOfBars,
            Length? spacing,
            EndAnchorageType leftAnchorage,
            EndAnchorageType rightAnchorage) : base(id, diameter, x0, x1, reinforcementQuality)
        {
            TagNumber = tagNumber;
            DistanceToEdge = distanceToEdge;
            ReinforcementType = reinforcementType;
            this.a = a;
            this.b = b;
            this.R = R;
            // A supplied count wins; otherwise the count is 1000 mm divided by the spacing, so 200
            // mm gives 5 bars per metre. If both are null, spacing!.Value throws, so callers must
            // pass at least one.
            NumberOfBars = numberOfBars ?? (1000.Millimeters() / spacing!.Value);
            LeftAnchorage = leftAnchorage;
            RightAnchorage = rightAnchorage;
            // Spacing is zero when the count is zero, negative or NaN. Otherwise a supplied
            // spacing is kept as given; if none was supplied, 1000 / count is rounded to 5
            // decimals and passed to RoundDownToNearestMultiple with a 5 mm step, so 6 bars passes
            // 166.66667 mm.
            Spacing = !(NumberOfBars > 0) ? Length.Zero : spacing ?? LengthMixin.RoundDownToNearestMultiple(Precision.Round(1000d / numberOfBars!.Value, 5).Millimeters(), 5.Millimeters());
            TotalArea = NumberOfBars * BarArea;
            // 7850 kg/m³ is the density of steel, so the weight is the span Length from the base
            // times the total bar area times that density.
            SteelWeight = Length * TotalArea * 7850.KilogramsPerCubicMeter();
            // For example, 4 bars of 16 mm of type A with tag 3 read "4ϕ16-A3"; the count prints
            // with at most two decimals.
            BeamTag = $"{NumberOfBars:0.##}ϕ{diameter.Millimeters}-{reinforcementType}{tagNumber}";
            // With a 165 mm spacing the same group reads "ϕ16s165-A3".
            SlabTag = $"ϕ{diameter.Millimeters}s{Spacing.Millimeters}-{reinforcementType}{tagNumber}";
        }

        [DataMember]
        public int Version { get; } = 3;

        [DataMember]
        public double NumberOfBars { get; }

        [DataMember]
        public int TagNumber { get; }

        [DataMember]
        public Length DistanceToEdge { get; }

        /// <summary>
        /// Not serialized; it comes back as x1 − x0 through the JSON constructor.
        /// </summary>
        public Length a { get; }

        [DataMember]
        public Length b { get; }

        [DataMember]
        public Length R { get; }

        [DataMember]
        public ReinforcementType ReinforcementType { get; }

        [DataMember]
        public EndAnchorageType LeftAnchorage { get; }

        [DataMember]
        public EndAnchorageType RightAnchorage { get; }

        /// <summary>
        /// Spacing, TotalArea, SteelWeight and both tags have no DataMember, so the constructor
        /// rebuilds them on every load.
        /// </summary>
        public Length Spacing { get; }

        public Area TotalArea { get; }

        public Mass SteelWeight { get; }

        public string BeamTag { get; }
        public string SlabTag { get; }

        /// <summary>
        /// Builds a new group with the same TagNumber and Id, passing the current value as the
        /// fallback for each argument. Supplying spacing nulls the count so the count is derived
        /// from the spacing, and supplying a count nulls the spacing. Supplying neither re-derives
        /// the spacing from the current count. Supplying both passes two nulls, and the constructor
        /// then throws. The a value is not recomputed when x0 or x1 change.
        /// </summary>
        public LongitudinalReinforcementGroup UpdateWith(
            Optional<Length> diameter = default,
            Optional<Length> x0 = default,
            Optional<Length> x1 = default,
            Optional<Concrete.ReinforcementQuality.IReinforcementQuality> reinforcementQuality = default,
            Optional<Length> distanceToEdge = default,
            Optional<ReinforcementType> reinforcementType = default,
            Optional<Length> a = default,
            Optional<Length> b = default,
            Optional<Length> R = default,
            Optional<double> numberOfBars = default,
            Optional<Length> spacing = default,
            Optional<EndAnchorageType> leftAnchorage = default,
            Optional<EndAnchorageType> rightAnchorage = default
        ) => new LongitudinalReinforcementGroup(TagNumber, Id,
            diameter.GetValue(Diameter),
            x0.GetValue(X0),
            x1.GetValue(X1),
            reinforcementQuality.GetValue(ReinforcementQuality),
            distanceToEdge.GetValue(DistanceToEdge),
            reinforcementType.GetValue(ReinforcementType),
            a.GetValue(this.a),
            b.GetValue(this.b),
            R.GetValue(this.R),
            spacing.HasValue ? null : numberOfBars.GetValue(NumberOfBars), 
            numberOfBars.HasValue ? null : spacing.GetValue(Spacing),
            leftAnchorage.GetValue(LeftAnchorage),
            rightAnchorage.GetValue(RightAnchorage));

        /// <summary>
        /// Same text as BeamTag, but without the tag number.
        /// </summary>
        public override string ToString()
        {
            return $"{NumberOfBars:0.##}ϕ{Diameter.Millimeters}-{ReinforcementType}";
        }

        /// <summary>
        /// Like every migration here, it skips an object whose first property is a $ref to an
        /// object serialized elsewhere. It adds a 30 mm Z only when Z is absent.
        /// </summary>
        private static JObject Migrate_1(JObject data, JsonSerializer serializer)
        {
            if (!data.First.ToString().Contains("$ref"))
            {
                if (!data.ContainsKey("Z"))
                    data["Z"] = JObject.FromObject(30.Millimeters(), serializer);
            }

            return data;
        }

        private static JObject Migrate_2(JObject data, JsonSerializer serializer)
        {
            if (!data.First.ToString().Contains("$ref"))
            {
                // Z is copied into DistanceToEdge. b, R, the type and both anchorages are
                // overwritten with defaults even if they are already present.
                data["DistanceToEdge"] = data["Z"];
                data["b"] = JObject.FromObject(Length.Zero, serializer);
                data["R"] = JObject.FromObject(32.Millimeters(), serializer);
                data["ReinforcementType"] = JToken.FromObject(ReinforcementType.A, serializer);
                data["LeftAnchorage"] = JToken.FromObject(EndAnchorageType.Straight, serializer);
                data["RightAnchorage"] = JToken.FromObject(EndAnchorageType.Straight, serializer);
            }
            return data;
        }

        private static JObject Migrate_3(JObject data, JsonSerializer serializer)
        {
            if (!data.First.ToString().Contains("$ref"))
            {
                // Reads the stored count as an integer and writes it back as a double to match the
                // NumberOfBars type.
                var numberOfBars = serializer.Deserialize<int>(data["NumberOfBars"].CreateReader());
                data["NumberOfBars"] = JToken.FromObject((double)numberOfBars);
            }

            return data;
        }

        private static JObject Migrate_4(JObject data, JsonSerializer serializer)
        {
            if (!data.First.ToString().Contains("$ref") && !data.ContainsKey("TagNumber"))
            {
                // Each migrated object without a tag takes the next counter value: the first gets
                // 1, the next gets 2, and so on across all loads in the process.
                data["TagNumber"] = DeserializationTagNumber++;
            }

            return data;
        }


        // ReSharper disable once InconsistentNaming
        private static int DeserializationTagNumber = 1;
    }
}
