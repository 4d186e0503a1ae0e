/*
 * Holds editable data for a bar group and turns it into an immutable
 * LongitudinalReinforcementGroup through Create, which takes the tag number. Overlaps compares the
 * X0–X1 ranges of two builders.
 */
using System;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;
using Concrete = BeamEC2.Core.Material.Concrete;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement
{
    public class LongitudinalReinforcementGroupBuilder : DomainObject
    {
        public LongitudinalReinforcementGroupBuilder(
            double numberOfBars, Length diameter, Length x0, Length x1, Length distanceToEdge, Length b, Length R, ReinforcementType reinforcementType, EndAnchorageType leftAnchorage, EndAnchorageType rightAnchorage,
            Concrete.ReinforcementQuality.IReinforcementQuality reinforcementQuality)
            : base(Guid.NewGuid(), null)
        {
            NumberOfBars = numberOfBars;
            Diameter = diameter;
            X0 = x0;
            X1 = x1;
            DistanceToEdge = distanceToEdge;
            // Fixed from the initial X0 and X1; a does not follow later changes to either.
            a = X1 - X0;
            this.b = b;
            this.R = R;
            ReinforcementType = reinforcementType;
            LeftAnchorage = leftAnchorage;
            RightAnchorage = rightAnchorage;
            ReinforcementQuality = reinforcementQuality;
        }

        public double NumberOfBars { get; set; }
        public Length Diameter { get; set; }
        public Length X0 { get; set; }
        public Length X1 { get; set; }
        public Length DistanceToEdge { get; set; }
        public Length a { get; }
        public Length b { get; set; }
        public Length R { get; set; }
        public ReinforcementType ReinforcementType { get; }
        public EndAnchorageType LeftAnchorage { get; }
        public EndAnchorageType RightAnchorage { get; }
        public Concrete.ReinforcementQuality.IReinforcementQuality ReinforcementQuality { get; }

        /// <summary>
        /// Absolute, so reversed ends still give a positive length: X0 = 3 m and X1 = 1 m give 2 m.
        /// </summary>
        public Length Length => MathHelper.Abs(X1 - X0);

        public bool Overlaps(LongitudinalReinforcementGroupBuilder other) => LengthMixin.Overlaps((X0, X1), (other.X0, other.X1));

        /// <summary>
        /// Passes Length rather than the stored a, and a count with no spacing, so the group
        /// derives its spacing. The id becomes the tag number, and each call creates a new Guid.
        /// </summary>
        public LongitudinalReinforcementGroup Create(int id) => new(
            id, Guid.NewGuid(), Diameter, X0, X1, ReinforcementQuality, DistanceToEdge, ReinforcementType, Length, b, R, NumberOfBars, null, LeftAnchorage, RightAnchorage);

        public override string ToString()
        {
            // The trailing ? sets this text apart from the ToString of the built group, which is
            // otherwise identical.
            return $"{NumberOfBars:0.##}ϕ{Diameter.Millimeters}-{ReinforcementType}?";
        }
    }
}
