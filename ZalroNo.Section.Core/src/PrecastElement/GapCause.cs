namespace ZalroNo.Section.Core.PrecastElement;

using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The reason one design check could not be turned into a governing reading: <c>NoFireBendingResistance</c> from its
/// disclosure, else <c>Stated</c> (the check carries its own caveat), else <c>NoneGiven</c>. Tied to its one check, so
/// a caveat can only be a sentence about that check.
/// </summary>
public abstract record GapCause
{
	/// <summary>
	/// The private constructor keeps every subtype nested here, so these three records are the only
	/// causes a caller can meet. A status the switch in Of does not list throws
	/// SwitchExpressionException rather than falling to NoneGiven.
	/// </summary>
	private GapCause()
	{
	}

	/// <inheritdoc cref="GapCause"/>
	public sealed record NoFireBendingResistance : GapCause;

	/// <inheritdoc cref="GapCause"/>
	public sealed record Stated(string Caveat) : GapCause;

	/// <inheritdoc cref="GapCause"/>
	public sealed record NoneGiven : GapCause;

	/// <summary>Reads <paramref name="check"/> as a gap cause: the fire case's no-resistance disclosure first, else the
	/// check's own caveat, else none.</summary>
	public static GapCause Of(DesignCheckResult check) =>
		check.Status switch
		{
			DesignCheckStatus.Pass or
			DesignCheckStatus.Fail or
			DesignCheckStatus.NotApplicable or
			DesignCheckStatus.NotRequired => new NoneGiven(),
			DesignCheckStatus.NotChecked or
			DesignCheckStatus.NotImplemented or
			DesignCheckStatus.NotCalculated or
			DesignCheckStatus.Warning =>
				check.Disclosure?.Caveat is "No bending resistance could be resolved for the fire combination." ? new NoFireBendingResistance()
				: check.Disclosure?.Caveat is { Length: > 0 } caveat ? new Stated(caveat)
				: new NoneGiven(),
		};
}
