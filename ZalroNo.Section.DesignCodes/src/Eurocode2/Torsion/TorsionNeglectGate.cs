namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// Which code's <c>T_Ed</c> neglect gate (EC2 §6.3.2(4), the <c>0.3 V_Rd,c</c>
/// screen) the §8.1.3 torsion compound is judged by. Each variant applies the gateway's exemption
/// its own code states; <see cref="For"/> holds the applicability rule where declaring a code's
/// stance requires it.
/// </summary>
/// <remarks>
/// <para>
/// EC2 2004 (§6.3.2(5)) exempts the gate on a torsion stair <i>and on an open section</i>;
/// EC2 2023 §8.3.1(2) exempts <i>only</i> the bridge of a ladder, leaving an equal-thickness
/// open section under the <c>0.3 V_Rd,c</c> comparison. The two are therefore not
/// interchangeable, and the Euro Code 2 (2023) variant ships the undeclared default
/// — fail-closed, because an unstated code corrupts the screen in either direction, reinforcing
/// a section neither code exempts or leaving unreinforced a torsion-critical member EC2 §6.3.2(5)
/// relieves.
/// </para>
/// <para>
/// A sealed DU, the repository convention (<see cref="TorsionLinksOutcome"/>,
/// <see cref="TorsionCapacityOutcome"/>, <c>NeglectOutcome</c>,
/// <c>DesignCodes.FailureModel.TorsionFailure</c>): a consumer holds a closed set, so a third
/// code is a compile error at every switch rather than a string silently compared. Each case is
/// a parameterless singleton.
/// </para>
/// </remarks>
public abstract record TorsionNeglectGate
{
    /// <summary>
    /// The private constructor closes the set of gates to the nested records, Ec2004Eq631 and
    /// Ec2023NotStated, so consumers can switch over exactly these two. Neither record declares a
    /// field, so value equality makes any two instances of the same variant equal. Comparing
    /// against Instance or a freshly built one gives the same answer. A new code edition means a
    /// new nested record overriding For with its own applicability rule.
    /// </summary>
    private TorsionNeglectGate()
    {
    }

    /// <summary>
    /// The gate's exemption <i>as applied to one section</i>: a section the code offers relief to
    /// wears a declaration the rule is allowed to read, and one outside its applicability wears the
    /// withholding that names the limitation. The two gates offer relief on different
    /// grounds, so each variant judges the rectangle count by its own code.
    /// </summary>
    public abstract TorsionNeglectGateApplicability For(int subSectionCount);

    /// <summary>
    /// EC2 2004 EN 1992-1-1:2004,<br/><b>§6.3.2(5)</b>: the eq. (6.31) gate still applies when
    /// the section is a torsion stair <b>or an open section</b>.
    /// </summary>
    public sealed record Ec2004Eq631 : TorsionNeglectGate
    {
        /// <summary>
        /// The 2004 gate delegates entirely to the shared rectangle-count rule. A count of 1 is
        /// Offered. Any count above 1 is Withheld and carries that count, so an outline split into
        /// three rectangles gets Withheld(3). Zero or a negative count throws
        /// ArgumentOutOfRangeException. It is the only variant that can answer Offered or Withheld.
        /// </summary>
        public static Ec2004Eq631 Instance { get; } = new();

        /// <summary>
        /// EC2 (2004) §6.3.2(5) offers the relief to an approximately rectangular <i>solid</i> section
        /// only, so the check separates the sections the code declines and wears the withholding that
        /// names the limitation.
        /// </summary>
        public override TorsionNeglectGateApplicability For(int subSectionCount) =>
            TorsionNeglectGateApplicability.For(subSectionCount);
    }

    /// <summary>
    /// EN 1992-1-1:2023,<br/><b>§8.3.1(2)</b>: the gate still applies except on the bridge of
    /// a ladder — and §8.3.1(2) says nothing else, so an open section is <i>not</i> exempt.
    /// </summary>
    public sealed record Ec2023NotStated : TorsionNeglectGate
    {
        /// <summary>
        /// The 2023 gate ignores the shape. A single rectangle and a three-rectangle outline both
        /// answer NotStated, so this gate never yields Offered or Withheld. Only the range check is
        /// shared with the 2004 rule: zero or a negative count throws ArgumentOutOfRangeException.
        /// </summary>
        public static Ec2023NotStated Instance { get; } = new();

        /// <summary>
        /// EN 1992-1-1:2023, <br/><b>§8.3.1(2)</b>: the exemption has no thickness condition, so every
        /// section with at least one rectangle is answered with the undeclared stance.
        /// </summary>
        /// <remarks>
        /// A count below one is refused rather than handed a neglect decision it has no case to support.
        /// <para>
        /// <c>ArgumentOutOfRangeException</c> over <c>ArgumentNullException</c>: the count is present and wrong.
        /// </para>
        /// </remarks>
        public override TorsionNeglectGateApplicability For(int subSectionCount) =>
            subSectionCount >= 1
                ? new TorsionNeglectGateApplicability.NotStated()
                : throw new ArgumentOutOfRangeException(
                    nameof(subSectionCount),
                    subSectionCount,
                    "A section with no 8.3.1(2) rectangle has no torsion check to qualify.");
    }
}
