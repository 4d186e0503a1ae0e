using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    internal sealed partial class ShearGates
    {
        /// The lever arm's solution, solved once per axial force and moment pair and cached.
        public ShearLeverArm LeverArm(UlsDesignActions actions, CancellationToken ct = default)
        {
            // A non-null override result bypasses the solve and the cache, and nothing is stored
            // for it.
            if (LeverArmOverride.Value?.Invoke(actions) is { } prepared)
                return prepared;
            var torsion = LeverMoment(actions);
            // Keyed on N, the moment from LeverMoment and My, all in base units. Actions that
            // differ only elsewhere share one solved lever arm.
            var key = (actions.N.Newtons, torsion.NewtonMeters, actions.My.NewtonMeters);

            // Read outside the lock first; the lock below checks again, so two threads that miss
            // on the same key together solve it only once.
            if (LeverArms.TryGetValue(key, out var reused))
                return reused;

            // A cancelled or throwing solve leaves the key unset, so the next call solves it
            // again.
            lock (LeverArms)
                return LeverArms.TryGetValue(key, out reused)
                    ? reused
                    : LeverArms[key] = ShearLeverArm.Solve(_leverSection, actions.N, torsion, actions.My,
                        _designParabola.Value, _leverSection.ConcreteCharacteristicTensileStrength / DesignCode.NationalAnnex.GammaConcrete, ct);
        }

        /// The partition the resistance model reads.
        public ShearTensilePartition ResistancePartition(UlsDesignActions actions, ShearAxis axis) =>
            Partition(actions, axis, _reading.Resistance, _resistance);

        /// The chord's partition.
        public ShearTensilePartition ChordPartition(UlsDesignActions actions, ShearAxis axis) =>
            Partition(actions, axis, _reading.Chord, _chord);

        /// The lever-arm flag behind the chord's partition.
        public string? ChordFlag(UlsDesignActions actions) => Flag(actions, _reading.Chord);

        /// As ChordFlag, but only where the result's utilization reaches the partition's zNode.
        public string? ChordFlagWhereRead(UlsDesignActions actions,
            ShearTensilePartition partition, IPopupDesignResult result) =>
            result.UtilizationExpr.Reaches(partition.ZNode) ? ChordFlag(actions) : null;

        /// The solved partition for the axis, as the source reads it; a lever arm that did not converge throws.
        private ShearTensilePartition Partition(UlsDesignActions actions, ShearAxis axis,
            ShearLeverArmSource source, ConditionalWeakTable<ShearTensilePartition, ShearTensilePartition> rewritten) =>
            LeverArm(actions) is ShearLeverArm.Truss solved
                ? Rewritten(solved.Partition(axis), source, rewritten,
                    !ForceRegime.IsNoDemand(actions.N.Kilonewtons))
                : throw new InvalidOperationException(
                    "The case's lever did not converge; skip it through LeverArmTally.Withholds first.");

        /// The solved partition rewritten for a defined or floored source, cached per solved partition.
        private static ShearTensilePartition Rewritten(ShearTensilePartition solved, ShearLeverArmSource source,
            ConditionalWeakTable<ShearTensilePartition, ShearTensilePartition> rewritten, bool underAxialForce) =>
            source switch
            {
                ShearLeverArmSource.Solved => solved,
                ShearLeverArmSource.Defined defined => rewritten.GetValue(solved, defined.Partition),
                ShearLeverArmSource.Floored floored => rewritten.GetValue(solved,
                    p => floored.Partition(p, underAxialForce)),
            };

        /// The solved lever arm's shortcut flag in the Vy direction; defined and floored sources carry none.
        private string? Flag(UlsDesignActions actions, ShearLeverArmSource source) =>
            source switch
            {
                ShearLeverArmSource.Solved => LeverArm(actions) is ShearLeverArm.Truss read
                    ? read.Vy?.LeverArmOrigin is ShearLeverArmOrigin.FlaggedShortcut drilled
                        ? drilled.Flag
                        : null
                    : null,
                ShearLeverArmSource.Floored => null,
                ShearLeverArmSource.Defined => null,
            };

        /// The caps under the case's own shear options and the regime the caller resolved.
        public (CalcValue<Force>? UncrackedCap, CrackedUncrackedRegime Regime) ShearCaps(UlsDesignActions actions,
            ShearAxis axis, CrackedUncrackedRegime regime)
        {
            // The caller's regime replaces whatever regime ShearOptionsForActions.For resolved.
            var options = ShearOptionsForActions.For(ShearOptions(axis), actions) with { Regime = regime };
            return ShearCaps(actions, axis, options);
        }

        /// The caps under the case's own shear options.
        public (CalcValue<Force>? UncrackedCap, CrackedUncrackedRegime Regime) ShearCaps(UlsDesignActions actions, ShearAxis axis)
        {
            var options = ShearOptionsForActions.For(ShearOptions(axis), actions);
            return ShearCaps(actions, axis, options);
        }

        private (CalcValue<Force>? UncrackedCap, CrackedUncrackedRegime Regime) ShearCaps(UlsDesignActions actions,
            ShearAxis axis, ShearCalculationOptions options)
        {
            // The partition is compared by reference in CapsKey. A floored or defined partition
            // comes from a ConditionalWeakTable, so it is the same object for the same solved
            // partition.
            var partition = ResistancePartition(actions, axis);
            // Mx belongs to the key even though it is not passed to the lever arm. Shear enters
            // only as the applied force in the options.
            var key = new CapsKey(partition, axis, ExactValue.Of(actions.N), ExactValue.Of(actions.Mx),
                ExactValue.Of(actions.My), ExactValue.Of(options.AppliedShearForce), options.Regime);

            // GetOrAdd can run its factory more than once under contention. The capacity is
            // computed inside the wrapper and read through Value, so only the stored wrapper's
            // result is returned.
            return _caps.GetOrAdd(key, _ => new(() =>
            {
                var result = DesignCode.CalculateShearCapacity(Section, ShearGeometry(axis, partition), options);
                // The switch has no default arm, so any other result type throws
                // SwitchExpressionException.
                var cap = result switch
                {
                    ShearCapacityResult.Stated stated => (CalcValue<Force>?)stated.V_Rdc,
                    ShearCapacityResult.NoTensionChord chord => chord.UncrackedResistance,
                };
                // The regime returned is the one the result reports, which can differ from the one
                // requested in the options.
                return (cap, result.Regime);
            })).Value;
        }

        /// The caps' cache key: the partition by reference and the actions as exact bit patterns.
        private readonly record struct CapsKey(ShearTensilePartition Partition, ShearAxis Axis, ExactValue N, ExactValue Mx,
                                               ExactValue My, ExactValue? V, CrackedUncrackedRegime Regime)
        {
            /// <summary>
            /// Reference equality on Partition means two equal-valued but distinct partitions never
            /// share an entry.
            /// </summary>
            public bool Equals(CapsKey other) => ReferenceEquals(Partition, other.Partition) && Axis == other.Axis
                && N == other.N && Mx == other.Mx && My == other.My && V == other.V && Equals(Regime, other.Regime);

            /// <summary>
            /// RuntimeHelpers.GetHashCode keeps the hash consistent with the reference equality
            /// above.
            /// </summary>
            public override int GetHashCode() =>
                System.HashCode.Combine(RuntimeHelpers.GetHashCode(Partition), Axis, N, Mx, My, V, Regime);
        }
    }

    /// A value's exact identity: `Of` reads the raw double and the unit off the quantity.
    private readonly record struct ExactValue(long Bits, int Unit)
    {
        /// <summary>
        /// The raw value and unit are kept unconverted. 1 kN and 1000 N give different keys, and so
        /// do 0.0 and -0.0, because their bit patterns differ.
        /// </summary>
        public static ExactValue Of(Force value) => new(BitConverter.DoubleToInt64Bits(value.Value), (int)value.Unit);

        public static ExactValue Of(Torque value) => new(BitConverter.DoubleToInt64Bits(value.Value), (int)value.Unit);

        /// <summary>
        /// A missing force stays null, so it never matches an explicit zero.
        /// </summary>
        public static ExactValue? Of(Force? value) => value is { } v ? Of(v) : null;
    }

    /// The exact read of a ULS action set: `Of` copies each field's stored value and unit off the object.
    private readonly partial record struct ActionValues(ExactValue N, ExactValue Mx, ExactValue My, ExactValue Vy, ExactValue Vx, ExactValue T)
    {
        public static ActionValues Of(UlsDesignActions actions) =>
            new(ExactValue.Of(actions.N), ExactValue.Of(actions.Mx), ExactValue.Of(actions.My),
                ExactValue.Of(actions.Vy), ExactValue.Of(actions.Vx), ExactValue.Of(actions.T));
    }
}
