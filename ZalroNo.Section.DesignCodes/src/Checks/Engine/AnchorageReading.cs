using System.Collections.Immutable;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

using static ZalroNo.Section.DomainObjects.Expressions.Expr;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// How the anchorage of prestress was read for this section: taken at full developed prestress,
/// in an uncracked section, or in a cracked section where the strands are capped by their
/// anchorage. Each reading supplies the bond reading for the section.
/// </summary>
internal abstract record AnchorageReading
{
	/// <summary>
	/// Private, so only the nested readings can derive from this record.
	/// </summary>
	private AnchorageReading(ConcreteSection section, UlsDesignActions actions)
	{
		Section = section;
		Actions = actions;
	}

	public ConcreteSection Section { get; }

	public UlsDesignActions Actions { get; }

	/// <summary>
	/// The bond reading. A developed end returns the share line on its own, or nothing when there
	/// is no share line. The cracked and uncracked sections also carry the peak tension and
	/// their anchorage notes.
	/// </summary>
	public abstract PrestressBondReading? Bond(string shareLine, ImmutableArray<StepExpr> shares);

	/// <summary>
	/// The section's anchorage reading taken at full developed prestress.
	/// </summary>
	public sealed record Developed(ConcreteSection Section, UlsDesignActions Actions) : AnchorageReading(Section, Actions)
	{
		/// <summary>
		/// A null share line means there is no bond reading to show.
		/// </summary>
		public override PrestressBondReading? Bond(string shareLine, ImmutableArray<StepExpr> shares)
			=> shareLine is null ? null : new PrestressBondReading(shareLine, shares);
	}

	/// <summary>
	/// The uncracked section at <c>l_pt(="l_bpt")</c>. The governing utilisation is the larger of
	/// the bending and the section's nearness to cracking, or of the bending and the strands' own
	/// utilisation at their anchorage cap where the cracking arm has no limit.
	/// </summary>
	public sealed record Uncracked(ConcreteSection Section, UlsDesignActions Actions, AnchorageGate Gate)
		: AnchorageReading(Section, Actions)
	{
		/// <summary>
		/// Filled on the first read of CrackingProximity. A copy made with `with` carries the
		/// filled value over.
		/// </summary>
		private StepExpr? _crackingProximity;

		public AnchorageGate Gate { get; init; } = Gate;

		/// <summary>
		/// The section's nearness to cracking, the peak tension over the gate's limit. Clause 8.10.2.3(1).
		/// </summary>
		public StepExpr CrackingProximity => _crackingProximity
			?? AnchorageGate.Once(ref _crackingProximity, Step("η_ct", Gate.PeakTension / Gate.Comparison.Limit, "How close the section is to cracking", UnitConversion.Dimensionless, 2, null) with
			{
				EurocodeRef = ClauseCitation.Reference("8.10.2.3(1)"),
			});

		/// <summary>
		/// Plain number used to choose the governing value, worked from the gate's strength rather
		/// than from the limit in CrackingProximity. A zero strength yields infinity or NaN in
		/// double division, not an exception.
		/// </summary>
		private double Proximity => Gate.PeakTension_MPa / Gate.Strength.Evaluate();

		/// <summary>
		/// Whether the section carries any tension at all.
		/// </summary>
		public bool CarriesTension => Gate.PeakTension_MPa > 0d;

		/// <summary>
		/// The cracking arm of the gate.
		/// </summary>
		public CrackingArm Arm { get; init; }

		/// <summary>
		/// The governing utilisation, as a number.
		/// </summary>
		public double Utilization(double bending)
			=> Arm switch
			{
				CrackingArm.NoLimit nl => Math.Max(bending, nl.OwnUtilization),
				_ => Math.Max(bending, Proximity),
			};

		/// <inheritdoc cref="Utilization(double)"/>
		/// <remarks>
		/// <paramref name="cappedOwn"/> is the utilisation of the strands at their anchorage cap; it is
		/// only used when the cracking arm has no limit.
		/// </remarks>
		public NamedExpr Utilization(NamedExpr bending, NamedExpr? cappedOwn)
		{
			// With no limit but no capped utilisation given, this falls through to the
			// cracking-proximity form below.
			if (Arm is CrackingArm.NoLimit && cappedOwn is not null)
			{
				// The larger term stays as the outer expression and the smaller is wrapped as a
				// labelled step, so the report names the term that does not govern.
				return Named(bending.Symbol, cappedOwn.Evaluate() >= bending.Evaluate()
					? Max(cappedOwn.Inner, Step("η_unc", bending.Inner, "Uncracked section, prestress at $l_{\\mathrm{pt2}}$, moment not shifted", UnitConversion.Dimensionless, 2, null))
					: Max(bending.Inner, Step("η_cap", cappedOwn.Inner, "Strands at their anchorage cap, against the shifted moment", UnitConversion.Dimensionless, 2, null)))
					with
					{
						// Keeps the bending symbol and display so the result reads as the same η
						// in the report.
						Display = bending.Display,
						Annotation = "η is the larger of the uncracked section and the strands at their anchorage cap against the shifted moment; closeness to cracking stands beside it.",
					};
			}

			// The note on cracking is added only when proximity exceeds bending and the arm is not
			// a limit.
			var closer = Proximity > bending.Evaluate();

			return Named(bending.Symbol, Max(bending.Inner, CrackingProximity)) with
			{
				Display = bending.Display,
				Annotation = closer && Arm is not CrackingArm.Limit
					? "Governed by how close the section is to cracking: once cracked, the anchorage caps the strands." : null,
			};
		}

		/// <summary>
		/// The peak tension always follows the shares. With no limit, the anchorage caps follow it.
		/// </summary>
		public override PrestressBondReading Bond(string shareLine, ImmutableArray<StepExpr> shares)
			=> Arm switch
			{
				not CrackingArm.NoLimit => new PrestressBondReading(
					PrestressBondCopy.WithAnchorage(shareLine, "Anchorage not checked: the section is uncracked"),
					[..shares, Gate.PeakTension])
				{
					Gate = Gate.Comparison,
				},
				CrackingArm.NoLimit noLimit => new PrestressBondReading(
					PrestressBondCopy.WithAnchorage(shareLine, "Section uncracked; also read with the strands at their anchorage cap"),
					[..shares, Gate.PeakTension, ..noLimit.Capped.Caps])
				{
					Gate = Gate.Comparison,
				},
			};
	}

	/// <summary>
	/// The cracked section, where the strands are capped by their anchorage.
	/// </summary>
	public sealed record Cracked(StrandAnchorage.Capped Capped, UlsDesignActions Actions, AnchorageGate Gate)
		: AnchorageReading(Capped.Section, Actions)
	{
		public StrandAnchorage.Capped Capped { get; init; } = Capped;

		public AnchorageGate Gate { get; init; } = Gate;

		public override PrestressBondReading Bond(string shareLine, ImmutableArray<StepExpr> shares)
			=> new(
				PrestressBondCopy.WithAnchorage(shareLine, Actions.TensileShift switch
				{
					{ } shift => PrestressBondCopy.AnchorageCapped(Capped.BondedLengths, Length.FromMillimeters(shift.ShiftLength.Evaluate())),
					null => PrestressBondCopy.AnchorageCapped(Capped.BondedLengths),
				}),
				[..shares, Gate.PeakTension, ..Capped.Caps])
			{
				Gate = Gate.Comparison,
			};
	}
}
