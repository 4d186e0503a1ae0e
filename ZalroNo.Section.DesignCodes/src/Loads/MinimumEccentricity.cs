using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Loads
{
    /// <summary>
    /// Whether members of a type hold stirrup cages. Beams and slabs do; hollow-core
    /// slabs do not.
    /// </summary>
    public static class MemberTypeCapabilities
    {
        /// <summary>
        /// A member type not listed here finds no arm and throws SwitchExpressionException. The
        /// same holds for the three switches below.
        /// </summary>
        public static bool HostsStirrupCage(MemberType memberType) => memberType switch
        {
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.Slab => true,
            MemberType.HollowCoreSlab => false,
        };

        /// <summary>
        /// Whether a member of this type owes minimum shear reinforcement. A beam does;
        /// a slab and a hollow-core slab do not.
        /// </summary>
        public static bool OwesMinimumShearReinforcement(MemberType memberType) => memberType switch
        {
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.Slab => false,
            MemberType.HollowCoreSlab => false,
        };

        /// <summary>
        /// Whether a member of this type may carry post-tensioning. Beams may; slabs and
        /// hollow-core slabs may not.
        /// </summary>
        public static bool AllowsPostTensioning(MemberType memberType) => memberType switch
        {
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.Slab => false,
            MemberType.HollowCoreSlab => false,
        };

        /// <summary>
        /// Whether a member of this type can hold prestressing steel. Beams, slabs and
        /// hollow-core slabs all can.
        /// </summary>
        public static bool HoldsPrestressingSteel(MemberType memberType) => memberType switch
        {
            MemberType.Beam => true,
            MemberType.CompositeBeam => true,
            MemberType.Slab => true,
            MemberType.HollowCoreSlab => true,
        };
    }

    /// <summary>
    /// Where the minimum-eccentricity floor governed, recorded so the decision path can
    /// say what it did and to which bending axis.
    /// </summary>
    public sealed record MinimumEccentricityApplication
    {
        /// <summary>
        /// The minimum eccentricity about the bending axis, computed from SectionDepth.
        /// MinimumMoment is N times this value.
        /// </summary>
        public required Length E0 { get; init; }

        /// <summary>
        /// The extreme-fibre distance about the bending axis, from which
        /// <see cref="E0"/> is derived.
        /// </summary>
        public required Length SectionDepth { get; init; }

        /// <summary>
        /// The floor N.e0 at the axial load and the eccentricity.
        /// </summary>
        public required Torque MinimumMoment { get; init; }

        /// <summary>
        /// The moments as carried, before the floor.
        /// </summary>
        public required Torque AppliedMx { get; init; }
        /// <summary>
        /// Mx and My are kept as separate components so that AppliedMoment can report their
        /// resultant.
        /// </summary>
        public required Torque AppliedMy { get; init; }

        /// <summary>
        /// The resultant of the moments as carried.
        /// </summary>
        public Torque AppliedMoment => Torque.FromKilonewtonMeters(Math.Sqrt(AppliedMx.KilonewtonMeters * AppliedMx.KilonewtonMeters + AppliedMy.KilonewtonMeters * AppliedMy.KilonewtonMeters));

        /// <summary>
        /// Whether the floor replaced the actions. False when it governed under
        /// NotApplied; the moments carried are then the actions' own and
        /// <see cref="MinimumMoment"/> is only reported.
        /// </summary>
        public required bool WasApplied { get; init; }

        /// <summary>
        /// Which way the floor moment acts: along the load azimuth as entered or reversed,
        /// or positive or negative about the X or Y axis when the actions carry no moment.
        /// </summary>
        public required MinimumMomentSense Sense { get; init; }
    }

    /// <summary>
    /// The Eurocode 2 minimum-eccentricity floor, applied to a column's moments.
    /// </summary>
    internal static class MinimumEccentricityFloor
    {
        /// <summary>
        /// The same floor over the actions' components.
        /// </summary>
        public static FlooredMoments Apply(ConcreteSection section, DesignActions actions, MemberType memberType, MinimumEccentricityMode mode) => Apply(section, actions.AsComponents(), memberType, mode);

        /// <summary>
        /// N must be compressive for the floor to act; otherwise the moments pass through unchanged
        /// with no record. PerAxis is refused here rather than floored.
        /// </summary>
        internal static FlooredMoments Apply(ConcreteSection section, DesignActions.Components actions, MemberType memberType, MinimumEccentricityMode mode)
        {
            var Mx = actions.Mx;
            var My = actions.My;
            if (!ActsOn(actions.N))
                return new FlooredMoments(Mx, My, ImmutableArray<FloorArm>.Empty, null);
            return mode switch
            {
                MinimumEccentricityMode.Resultant or MinimumEccentricityMode.NotApplied => FloorResultant(section, actions, memberType, applied: mode != MinimumEccentricityMode.NotApplied),
                MinimumEccentricityMode.PerAxis => throw new NotSupportedException(
                    "The minimum-eccentricity mode reached the floor applier as PerAxis, which no arm computes. DesignCheckSettingsState refuses this value on the way in, so a caller built these actions from a mode that never passed through project state."),
            };
        }

        /// <summary>
        /// Compression is negative. Only a force of at least a thousandth of a kilonewton in
        /// compression counts, so zero or tensile N never triggers the floor.
        /// </summary>
        internal static bool ActsOn(Force n) => n.Kilonewtons <= -0.001;

        /// <summary>
        /// Below a thousandth of a kilonewton-metre a moment reads as zero.
        /// </summary>
        private const double NegligibleMomentKilonewtonMetres = 1e-3;

        /// <summary>
        /// The floor |M0| = |N.e0|. When both moments are negligible it acts about the
        /// section's own axes; otherwise along the load azimuth.
        /// </summary>
        private static FlooredMoments FloorResultant(ConcreteSection section, DesignActions.Components actions, MemberType memberType, bool applied)
        {
            // MomentKn holds the Mx component.
            var MomentKn = actions.Mx.KilonewtonMeters;
            var MyKn = actions.My.KilonewtonMeters;
            // When both components are negligible, no load azimuth can be read from them, so the
            // floor falls back to the section's own axes.
            return Math.Abs(MomentKn) < NegligibleMomentKilonewtonMetres && Math.Abs(MyKn) < NegligibleMomentKilonewtonMetres
                ? FloorConcentric(section, actions, memberType, applied)
                : FloorAlongLoadAzimuth(section, actions, applied);
        }

        /// <summary>
        /// The floor along the load azimuth when the moments carry a direction: the pair
        /// is scaled up to N.e0 along its own direction, and the reversed pair is offered
        /// as an alternate.
        /// </summary>
        private static FlooredMoments FloorAlongLoadAzimuth(ConcreteSection section, DesignActions.Components actions, bool applied)
        {
            // The bending axis comes from the moment direction, so e0 and the depth are taken
            // about the axis the load actually bends.
            var bendingAxis = ActingLoads.BendingAxisFromLoads(actions.Mx, actions.My);
            var (E0, D) = Eccentricity(section, bendingAxis);
            var max = MinimumEccentricityFormula.MinimumMoment(actions.N, E0);
            MinimumEccentricityApplication Record(MinimumMomentSense sense) => new()
            {
                E0 = E0,
                SectionDepth = D,
                MinimumMoment = max,
                AppliedMx = actions.Mx,
                AppliedMy = actions.My,
                WasApplied = applied,
                Sense = sense,
            };

            var MxKn = actions.Mx.KilonewtonMeters;
            var MyKn = actions.My.KilonewtonMeters;
            var MK = Math.Sqrt(MxKn * MxKn + MyKn * MyKn);
            var Moment = Torque.FromKilonewtonMeters(MK);
            // A carried resultant equal to or above the floor means the floor does not govern.
            // Nothing is then recorded.
            if (max <= Moment)
                return new FlooredMoments(actions.Mx, actions.My, ImmutableArray<FloorArm>.Empty, null);
            // Under NotApplied the floor is only reported when it governs; the actions' moments
            // are returned as they are.
            if (!applied)
                return new FlooredMoments(actions.Mx, actions.My, ImmutableArray<FloorArm>.Empty, Record(MinimumMomentSense.AsEntered));

            // At least one component is 1e-3 or more here, so MK is never zero. The scale is above
            // 1 because the floor exceeds the resultant. For example, Mx 30 and My 40 give MK 50;
            // a floor of 80 gives a scale of 1.6, hence Mx 48 and My 64.
            var scale = max.KilonewtonMeters / MK;
            var newMx = Torque.FromKilonewtonMeters(MxKn * scale);
            var newMy = Torque.FromKilonewtonMeters(MyKn * scale);
            // The pair keeps its azimuth but takes the floor magnitude. Its exact negation is the
            // only alternate.
            return new FlooredMoments(
                newMx,
                newMy,
                ImmutableCollectionsMarshal.AsImmutableArray(new FloorArm[]
            {
                new(
                    Torque.FromKilonewtonMeters(-MxKn * scale),
                    Torque.FromKilonewtonMeters(-MyKn * scale),
                    Record(MinimumMomentSense.Reversed))
            }),
                Record(MinimumMomentSense.AsEntered));
        }

        /// <summary>
        /// The floor where the moments vanish: N.e0 about the X axis, with its reversal as
        /// an alternate, and for members that carry actions both ways the floor about the
        /// Y axis in either sense as well.
        /// </summary>
        private static FlooredMoments FloorConcentric(ConcreteSection section, DesignActions.Components actions, MemberType memberType, bool applied)
        {
            // Both components are negligible on this path, so this resultant stays below about
            // 0.0014 kNm.
            var appliedMoment = Torque.FromKilonewtonMeters(Math.Sqrt(actions.Mx.KilonewtonMeters * actions.Mx.KilonewtonMeters + actions.My.KilonewtonMeters * actions.My.KilonewtonMeters));
            // Angle zero is the X axis. The primary floor always acts positive about X.
            var aboutX = Eccentricity(section, Angle.Zero);
            var positive = Record(aboutX, MinimumMomentSense.PositiveAboutX);
            // This rarely returns, since the carried moments are negligible here. It does return
            // when the floor itself is tiny.
            if (positive.MinimumMoment <= appliedMoment)
                return new FlooredMoments(actions.Mx, actions.My, ImmutableArray<FloorArm>.Empty, null);
            if (!applied)
                return new FlooredMoments(actions.Mx, actions.My, ImmutableArray<FloorArm>.Empty, positive);

            var reversedX = new FloorArm(Mx: -positive.MinimumMoment, My: Torque.Zero, Application: Record(aboutX, MinimumMomentSense.NegativeAboutX));
            ImmutableArray<FloorArm> alternates;
            // Members carrying actions one way only get the X reversal as their sole alternate.
            // All others also get both senses about Y.
            if (!DesignActions.CarriesOnlyOneWayActions(memberType))
            {
                var biaxialAlternates = new System.Collections.Generic.List<FloorArm>() { reversedX };
                // AddRange enumerates the lazy iterator, so the Y eccentricity is only computed on
                // this branch.
                biaxialAlternates.AddRange(Alternates());
                alternates = ImmutableCollectionsMarshal.AsImmutableArray(biaxialAlternates.ToArray());
            }
            else
            {
                alternates = ImmutableCollectionsMarshal.AsImmutableArray(new FloorArm[] { reversedX });
            }
            // The primary pair is the positive floor about X with no Y component.
            return new FlooredMoments(positive.MinimumMoment, Torque.Zero, alternates, positive);

            System.Collections.Generic.IEnumerable<FloorArm> Alternates()
            {
                var aboutY = Eccentricity(section, Angle.FromDegrees(90));
                var positiveY = Record(aboutY, MinimumMomentSense.PositiveAboutY);
                yield return new FloorArm(Mx: Torque.Zero, My: positiveY.MinimumMoment, Application: positiveY);
                yield return new FloorArm(Mx: Torque.Zero, My: -positiveY.MinimumMoment, Application: Record(aboutY, MinimumMomentSense.NegativeAboutY));
            }

            // Each record recomputes the floor from its own e0. The Y floor can therefore differ
            // from the X floor on a section that is not symmetric.
            MinimumEccentricityApplication Record((Length E0, Length D) eccentricity, MinimumMomentSense sense) => new()
            {
                E0 = eccentricity.E0,
                SectionDepth = eccentricity.D,
                MinimumMoment = MinimumEccentricityFormula.MinimumMoment(actions.N, eccentricity.E0),
                AppliedMx = actions.Mx,
                AppliedMy = actions.My,
                WasApplied = applied,
                Sense = sense,
            };
        }

        /// <summary>
        /// The eccentricity about one axis and the extreme-fibre distance it is derived
        /// from, per <see cref="MinimumEccentricityFormula"/>.
        /// </summary>
        private static (Length E0, Length D) Eccentricity(ConcreteSection section, Angle bendingAxis)
        {
            // The distance is measured over the points of every concrete geometry in the section,
            // taken about the given axis.
            var D = ConcreteSection.CalculateExtremeFibre_Local(
                section.ConcreteGeometries.SelectMany(g => g.Points),
                bendingAxis).maxDepth;
            return (MinimumEccentricityFormula.E0(D), D);
        }

        /// <summary>
        /// The moments after the floor and the record of it. <see cref="Application"/> is
        /// null when the floor did not govern; <see cref="Alternates"/> holds the other
        /// moment pairs the floor offers, each with its own record.
        /// </summary>
        internal readonly record struct FlooredMoments(
            Torque Mx,
            Torque My,
            ImmutableArray<FloorArm> Alternates,
            MinimumEccentricityApplication? Application);

        /// <summary>
        /// One alternate moment pair and its floor.
        /// </summary>
        internal sealed record FloorArm(Torque Mx, Torque My, MinimumEccentricityApplication Application);
    }
}
