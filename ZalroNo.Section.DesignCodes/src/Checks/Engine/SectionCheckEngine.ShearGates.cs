using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using UnitsNet;
namespace ZalroNo.Section.DesignCodes.Checks.Engine;
public static partial class SectionCheckEngine {
	internal sealed partial class ShearGates {
		readonly Lazy<SectionShearGeometry> _geomY;
		readonly Lazy<SectionShearGeometry> _geomX;
		readonly Lazy<ParabolicRectangularProfile> _designParabola;
		readonly ShearLeverArmReading _reading;
		readonly ConcreteSection _leverSection;
		/// <summary>
		/// This is true only when the project has uncracked shear off. The second regime pass runs
		/// on first read.
		/// </summary>
		readonly Lazy<Boolean> _uncrackedHadTheEngineerOptedIn;

		internal ShearGates (SectionCheckInput input, ConcurrentDictionary<(Double N_N, Double Mx_Nm, Double Vy_N), ShearLeverArm> leverArms, ShearGates? geometryOf = null) {
			_input = input;
			LeverArms = leverArms;
			// Nothing else is set when this throws.
			Section = input.Section ?? throw new InvalidOperationException ("Shear-torsion gates need the run's section; gate on it first.");
			// The lever arm is read from the ULS-bonded section where the input has one.
			_leverSection = input.UlsBondedSection ?? Section;
			DesignCode = input.DesignCode;
			// The override, where set, wins over the code version's reading.
			_reading = LeverArmReadingOverride.Value ?? DesignCode.Version.ShearLeverArm;
			// Only SLS cases set the staging. Any staging other than composite leaves this null.
			Staged = StagingOf (input, input.LoadCases.Where (lc => lc.LimitState.IsSls ())) as SectionStaging.Composite;
			// Decided before ShearOptionsY is read.
			Regime = DetermineShearRegime (
				Section, input.Project.UncrackedShear, input.EarlierCrack, input.LoadCases, input.UlsStress, DesignCode.NationalAnnex.GammaConcrete, Staged);
			// Whether the section would have been taken as uncracked had the engineer opted in.
			_uncrackedHadTheEngineerOptedIn = new Lazy<Boolean> (() => input.Project.UncrackedShear is UncrackedShear.Off &&
				DetermineShearRegime (
					Section, new UncrackedShear.SingleSpanAssumed (), input.EarlierCrack, input.LoadCases, input.UlsStress, DesignCode.NationalAnnex.GammaConcrete, Staged) is CrackedUncrackedRegime.Uncracked);
			// This reads Regime, so it must stay after the regime is decided. The X options differ
			// from these only in the axis.
			ShearOptionsY = ShearOptionsFor (input, Regime);
			ShearOptionsX = ShearOptionsY with { ShearAxis = ShearAxis.Vx };
			// Shared with geometryOf where given, so the geometry is extracted only once.
			_geomY = geometryOf?._geomY ?? new (() => DesignCode.ExtractShearGeometry (Section, ShearOptionsY));
			_geomX = geometryOf?._geomX ?? new (() => DesignCode.ExtractShearGeometry (Section, ShearOptionsX));
			_designParabola = input.DesignParabola;
		}
		// Both chord tables are keyed by partition identity.
		readonly ConditionalWeakTable<ShearTensilePartition, ShearTensilePartition> _resistance = new ();
		readonly ConditionalWeakTable<ShearTensilePartition, ShearTensilePartition> _chord = new ();
		/// <summary>
		/// The doubles are compared exactly, so a moment that differs in the last bit is solved
		/// again.
		/// </summary>
		readonly ConcurrentDictionary<(MomentWindow Window, Double N_N, Double Mx_Nm, Double My_Nm, Double Vy_N), Torque> _tensionChords = new ();
		readonly ConcurrentDictionary<(ExactValue Vy, ExactValue Vx), ShearDemands> _demands = new ();
		readonly ConditionalWeakTable<ShearTensilePartition, SectionShearGeometry> _partitionedY = new ();
		readonly ConditionalWeakTable<ShearTensilePartition, SectionShearGeometry> _partitionedX = new ();
		/// <summary>
		/// The Lazy makes concurrent GetOrAdd calls evaluate the stored value only once.
		/// </summary>
		readonly ConcurrentDictionary<CapsKey, Lazy<(CalcValue<Force>? Strength, CrackedUncrackedRegime Used)>> _caps = new ();
		readonly SectionCheckInput _input;
		internal ConcurrentDictionary<(Double N_N, Double Mx_Nm, Double Vy_N), ShearLeverArm> LeverArms { get; }
		internal SectionStaging.Composite? Staged { get; }

		/// <summary>
		/// Mx is returned unchanged unless the action has a member window, bends and the project
		/// has Y stirrups.
		/// </summary>
		private Torque LeverMoment (UlsDesignActions actions) {
			// Only a bending moment along a member with stirrups is read at the tension chord within its window.
			if (actions.ShiftSource is not TensileShiftSource.AlongTheMember { Window: var window }
				|| !ForceRegime.Bends (actions.Mx.KilonewtonMeters)
				|| _input.Project.StirrupsY.Value is null)
				return actions.Mx;
			return _tensionChords.GetOrAdd (
				(window, actions.N.Newtons, actions.Mx.NewtonMeters, actions.My.NewtonMeters, actions.Vy.Newtons),
				// A chord moment of the moment's own sign leaves the moment as it is.
				_ => {
					// The shift length is evaluated in millimetres.
					var chordMoment = window.ExtremesWithin (Length.FromMillimeters (TensileShiftLength (_input, actions).Evaluate ())).TensionChordMoment;
					// With Mx = 120 kNm, a chord moment of -80 kNm gives -80 and one of 150 kNm
					// gives 120.
					return Math.Sign (chordMoment.NewtonMeters) == Math.Sign (actions.Mx.NewtonMeters) ? actions.Mx : chordMoment;
				});
		}

		/// <summary>The chord lever arm at the moment diagram's tensioning peak for the action - or null where
		/// there is no diagram, no peak, no member section there or no truss.</summary>
		public ChordPeak? MemberPeak (UlsDesignActions actions, CancellationToken ct) {
			// There is no peak without a diagram or a tensioning peak of the lever moment.
			if (actions.ShiftSource.Diagram?.PeakTensioning (LeverMoment (actions)) is not { } peak) return null;
			return PeakAt (peak, _reading.Chord, _chord, requireEquilibrium: false, ct);
		}

		/// <summary>The resistance lever arm at the given moment peak, where the arm solves to a truss in
		/// equilibrium; otherwise null.</summary>
		public ChordPeak? ResistancePeakAt (MomentPeak peak, CancellationToken ct)
			=> PeakAt (peak, _reading.Resistance, _resistance, requireEquilibrium: true, ct);

		// The arm solved once per member section and peak moment, from the section at the peak.
		private ChordPeak? PeakAt (
			MomentPeak peak, ShearLeverArmSource source, ConditionalWeakTable<ShearTensilePartition, ShearTensilePartition> rewritten,
			Boolean requireEquilibrium, CancellationToken ct) {
			// This is null when there is no member-section lookup or no section at the peak.
			if (_input.MemberSectionAt?.Invoke (peak.At) is not { } there) return null;
			// The arm is solved with zero axial force and zero Vy-free moments, whatever the
			// action's N. It uses fctk divided by the concrete partial factor, once per section
			// and peak moment.
			var levers = PeakLevers.GetValue (there, _ => new ConcurrentDictionary<Double, Lazy<ShearLeverArm>> ());
			var lazyLever = levers
				.GetOrAdd (peak.Moment.NewtonMeters, _ => new Lazy<ShearLeverArm> (() => ShearLeverArm.Solve (
					there, Force.Zero, peak.Moment, Torque.Zero, _designParabola.Value,
					there.ConcreteCharacteristicTensileStrength / DesignCode.NationalAnnex.GammaConcrete, ct)));
			ShearLeverArm lever;
			try {
				lever = lazyLever.Value;
			} catch {
				// A failed or cancelled solve is not kept, so a later call solves again.
				levers.TryRemove (new KeyValuePair<Double, Lazy<ShearLeverArm>> (peak.Moment.NewtonMeters, lazyLever));
				throw;
			}
			// Only a truss gives a chord.
			if (lever is not ShearLeverArm.Truss truss || requireEquilibrium && lever is ShearLeverArm.NoEquilibrium) return null;
			// The Vy partition is used for both readings.
			var chord = Rewritten (truss.Partition (ShearAxis.Vy), source, rewritten, false).Z;
			return new ChordPeak (peak, chord);
		}

		public ConcreteSection Section { get; }
		public Eurocode2DesignCode DesignCode { get; }
		public CrackedUncrackedRegime Regime { get; }
		/// <inheritdoc cref="ShearPass.CrackedOnlyBecauseUncrackedIsOff"/>
		public Boolean CrackedOnlyBecauseUncrackedIsOff => _uncrackedHadTheEngineerOptedIn.Value;
		public ShearCalculationOptions ShearOptionsY { get; }
		public ShearCalculationOptions ShearOptionsX { get; }

		/// <summary>
		/// Any axis other than Vx reads the Y geometry.
		/// </summary>
		public SectionShearGeometry ShearGeometry (ShearAxis axis) => axis == ShearAxis.Vx ? _geomX.Value : _geomY.Value;
		public ShearCalculationOptions ShearOptions (ShearAxis axis) => axis == ShearAxis.Vx ? ShearOptionsX : ShearOptionsY;
		/// <summary>
		/// The key is exact. Both axes use the Y options' units and axis letters. The state
		/// argument avoids capturing this and actions in a closure.
		/// </summary>
		public ShearDemands Demands (UlsDesignActions actions)
			=> _demands.GetOrAdd ((ExactValue.Of (actions.Vy), ExactValue.Of (actions.Vx)),
				(_, state) => state.Item1.DesignCode.ShearDemandsFor (state.Item2.Vy, state.Item2.Vx,
					state.Item1.ShearOptionsY.Units, state.Item1.ShearOptionsY.AxisLetters),
				(this, actions));
		public SectionShearGeometry ShearGeometry (ShearAxis axis, ShearTensilePartition partition)
			=> (axis == ShearAxis.Vx ? _partitionedX : _partitionedY)
				.GetValue (partition, p => ApplyPartition (Section, ShearGeometry (axis), p));
	}
}
