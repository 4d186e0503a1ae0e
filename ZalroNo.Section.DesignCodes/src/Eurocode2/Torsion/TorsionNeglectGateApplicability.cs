using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// Whether a <see cref="TorsionNeglectGate"/> offers its exemption to <i>one</i> section.
/// Produced by <see cref="TorsionNeglectGate.For(int)"/>: a section is approximately
/// rectangular for §6.3.2(5) only while it divides into a <b>single</b> §6.3.1(3) rectangle, and any
/// outline that does not wears the withholding rather than being handed the declared default.
/// </summary>
/// <remarks>
/// <para>
/// A sealed DU, the repository convention (<c>TorsionCapacityOutcome</c>, <c>NeglectOutcome</c>,
/// <c>FailureModel.TorsionFailure</c>): a consumer holds a closed set, so a third case is a
/// compile error at every <i>exhaustive</i> switch rather than an applicability silently read as
/// <i>offered</i> where the case did not exist.
/// </para>
/// </remarks>
public abstract record TorsionNeglectGateApplicability : IEquatable<TorsionNeglectGateApplicability>
{
    /// <summary>
    /// The private constructor closes the set to Offered, Withheld and NotStated. The static For
    /// only ever builds Offered or Withheld. NotStated comes only from the 2023 gate. In For, the
    /// arm matching exactly 1 must stay ahead of the plain &gt;= 1 arm, or a single rectangle would
    /// land in Withheld. For example, a count of 2 yields Withheld(2), whose Reason then reads
    /// "divides into 2 EC2 6.3.1(3) rectangles". Counts of zero or below throw
    /// ArgumentOutOfRangeException with the count attached, because a §6.3.1(3) division always has
    /// at least one rectangle.
    /// </summary>
    private TorsionNeglectGateApplicability()
    {
    }

    /// <summary>
    /// The §6.3.2(5) judgement of one section: offered when it divides into the one rectangle the
    /// clause is <i>for</i>, withheld the moment it divides into more.
    /// </summary>
    /// <param name="subSectionCount">The §6.3.1(3) rectangle count of the outline the gate qualifies.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="subSectionCount"/> is below the one minimum §6.3.1(3) subdivision yields.</exception>
    /// <remarks>
    /// <c>ArgumentOutOfRangeException</c> over <c>ArgumentNullException</c> — the count is present and wrong.
    /// A division is never empty, so the floor is the division's own minimum of one.
    /// </remarks>
    internal static TorsionNeglectGateApplicability For(int subSectionCount) =>
        subSectionCount switch
        {
            >= 1 and 1 => new Offered(),
            >= 1 => new Withheld(subSectionCount),
            _ => throw new ArgumentOutOfRangeException(nameof(subSectionCount), subSectionCount, "A section with no §6.3.1(3) rectangle has no torsion check to qualify."),
        };

    /// <summary>The section divides into one §6.3.1(3) rectangle — the shape EC2 §6.3.2(5) offers its relief to — so the declared neglect applies.</summary>
    public sealed record Offered : TorsionNeglectGateApplicability;

    /// <summary>The section divides into more than one §6.3.1(3) rectangle: EC2 §6.3.2(5)'s relief is for <i>one</i>.</summary>
    /// <param name="SubSectionCount">The §6.3.1(3) rectangle count of the offending outline.</param>
    public sealed record Withheld(int SubSectionCount) : TorsionNeglectGateApplicability
    {
        /// <summary>The reason the relief is withheld, naming the rectangle count of the outline.</summary>
        public string Reason =>
            "EC2 6.3.2(5) offers its minimum-reinforcement relief for “approximately rectangular " +
            $"solid sections only”; this outline divides into {SubSectionCount} EC2 6.3.1(3) " +
            "rectangles, so the full EC2 6.3.2(4) torsion design applies.";
    }

    /// <summary>
    /// The gate's answer when the section is judged against EC2 2023 with no declared allowance: the
    /// no-rule-when-undeclared contract means the stance wears this case rather than the one
    /// EC2 2004 happens to give.
    /// </summary>
    /// <remarks>
    /// This is a legal answer rather than a refused request — "no code speaks" is something
    /// a rule reads, not a contradiction — so it is a member of the gate's vocabulary.
    /// </remarks>
    public sealed record NotStated : TorsionNeglectGateApplicability;
}
