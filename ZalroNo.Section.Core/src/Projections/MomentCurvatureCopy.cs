/*
 * Builds the explanatory notes shown beside a moment-curvature curve from the curve's result
 * flags, not its numbers. Disclosure reads the unsolved point count, the cracked-branch kind, the
 * cracked-rigidity reason and whether an ultimate point is marked. It picks the curve note through
 * a branch-specific mapper and joins all notes into one line. The three rigidity-to-text mappers
 * cover the same CrackedRigidity cases with different phrasing: a sentence on why the curve ends
 * at cracking, a clause appended to the mean-curvature sentence, and a standalone sentence for the
 * plain cracked branch.
 */
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The wording for the curve, apart from its numbers.
///
/// <para>
/// Says <em>why</em> a stiffness reference line is absent, and why the curve ends where it does.
/// </para>
/// </summary>
public static class MomentCurvatureCopy
{
    /// <summary>
    /// These full sentences are returned by WhyNoCrackedStiffness for the WithoutTensionStiffening
    /// branch, and only when the reference lines are shown.
    /// </summary>
    public const string CrackedStiffnessAbsentAsTheSteelYieldsBelowTheCrackingMoment =
        @"The cracked stiffness reference line is not shown: the steel yields at a moment below $M_{cr}$.";

    public const string CrackedStiffnessAbsentAsAStrandReachesItsAnchorageCapBelowTheCrackingMoment =
        @"The cracked stiffness reference line is not shown: a strand reaches the stress its anchorage develops at a moment below $M_{cr}$.";

    public const string CrackedStiffnessAbsentAsABarReachesItsAnchorageCapBelowTheCrackingMoment =
        @"The cracked stiffness reference line is not shown: a bar reaches the stress its anchorage develops at a moment below $M_{cr}$.";

    public const string CrackedStiffnessAbsentAsTheSectionFailsWithoutExceedingTheCrackingMoment =
        @"The cracked stiffness reference line is not shown: the section reaches its ultimate curvature without exceeding $M_{cr}$.";

    /// <summary>
    /// This is the standalone sentence for CrackedRigidity.Unsolved.
    /// </summary>
    public const string CrackedStiffnessUnavailable =
        "The cracked stiffness reference line is not shown: it could not be determined for this section and load.";

    /// <summary>
    /// Disclosure puts this note first whenever at least one curve point was left unsolved.
    /// </summary>
    public const string CurveIsIncomplete =
        "The section state could not be determined at every curvature, so this curve is incomplete.";

    /// <summary>
    /// It has no trailing period, so MeanCurvatureNote can append "; ", a reason clause and its own
    /// period. Its wording must match CurveIsTheMeanCurvatureBetweenCracks, less the period.
    /// </summary>
    private const string MeanCurvatureBetweenCracks =
        @"Past $M_{cr}$, mean curvature by EN 1992-1-1 Eq. (7.18), $\beta = 1.0$";

    /// <summary>
    /// This is used for the tension-stiffened branch when the reference lines are hidden, or when
    /// the rigidity is AtKnee and so gives no reason.
    /// </summary>
    public const string CurveIsTheMeanCurvatureBetweenCracks =
        @"Past $M_{cr}$, mean curvature by EN 1992-1-1 Eq. (7.18), $\beta = 1.0$.";

    /// <summary>
    /// These lower-case clauses carry no period, as they only ever follow a semicolon inside the
    /// mean-curvature note.
    /// </summary>
    public const string NoCrackedStiffnessLineAsTheSteelYieldsBelowTheCrackingMoment =
        @"no cracked stiffness line, as the steel yields below $M_{cr}$";

    public const string NoCrackedStiffnessLineAsAStrandReachesItsAnchorageCapBelowTheCrackingMoment =
        @"no cracked stiffness line, as a strand's anchorage caps its stress below $M_{cr}$";

    public const string NoCrackedStiffnessLineAsABarReachesItsAnchorageCapBelowTheCrackingMoment =
        @"no cracked stiffness line, as a bar's anchorage caps its stress below $M_{cr}$";

    public const string NoCrackedStiffnessLineAsTheSectionFailsWithoutExceedingTheCrackingMoment =
        @"no cracked stiffness line, as the section fails without exceeding $M_{cr}$";

    /// <summary>
    /// This is the clause for CrackedRigidity.Unsolved.
    /// </summary>
    public const string NoCrackedStiffnessLineAsItIsUndetermined =
        "no cracked stiffness line, as it could not be determined for this load";

    /// <summary>
    /// This is the only non-null value WhereTheStateIsRead returns.
    /// </summary>
    public const string StateIsAtACrack = "at a crack";

    /// <summary>
    /// This generic ending covers AtKnee, FailsWithoutExceedingTheCrackingMoment and Unsolved,
    /// which have no more specific wording for the fails-as-it-cracks branch.
    /// </summary>
    public const string SectionFailsAsItCracks =
        @"The curve ends at $M_{cr}$: once cracked, the section carries less than $M_{cr}$.";

    public const string SectionFailsAsItCracksAsTheSteelYieldsBelowTheCrackingMoment =
        @"The curve ends at $M_{cr}$: the steel yields at a moment below $M_{cr}$, so the cracked section carries less.";

    public const string SectionFailsAsItCracksAsAStrandReachesItsAnchorageCap =
        @"The curve ends at $M_{cr}$: a strand reaches the stress its anchorage develops below $M_{cr}$, so the cracked section carries less.";

    public const string SectionFailsAsItCracksAsABarReachesItsAnchorageCap =
        @"The curve ends at $M_{cr}$: a bar reaches the stress its anchorage develops below $M_{cr}$, so the cracked section carries less.";

    /// <summary>
    /// This note comes last, and only when the marker is requested and an ultimate point exists.
    /// </summary>
    public const string UltimatePointIsTheEndOfTheLinearCurve =
        @"$M_u$ is the end of a curve drawn with linear concrete at $E_{cm}$, not the moment resistance $M_{Rd}$.";

    /// <summary>
    /// Which state the readout is giving: on a tension-stiffened curve past the uncracked phase, the state at a crack.
    /// </summary>
    public static string? WhereTheStateIsRead(CrackedBranch crackedBranch, MomentCurvaturePhase phase)
        => crackedBranch is CrackedBranch.TensionStiffened && phase is not MomentCurvaturePhase.Uncracked ? StateIsAtACrack : null;

    /// <summary>
    /// What the curve shows, as its notes joined in one line, or <see langword="null"/> when there is nothing to note.
    /// </summary>
    public static string? Disclosure(MomentCurvatureResults results, bool showsStiffnessReferenceLines, bool showsUltimateMarker)
        => Disclosure(results.UnsolvedPointCount, results.CrackedBranch, results.CrackedRigidity,
            showsStiffnessReferenceLines, showsUltimateMarker && results.UltimatePoint is not null);

    /// <summary>
    /// The notes for an incomplete curve, for the cracked branch, and for the ultimate point, joined in that order.
    /// </summary>
    public static string? Disclosure(int unsolvedPointCount, CrackedBranch crackedBranch,
        CrackedRigidity crackedRigidity, bool showsStiffnessReferenceLines, bool showsUltimatePoint)
    {
        // Each branch maps to its own rigidity wording. FailsAsItCracks and TensionStiffened each
        // give exactly one note, while WithoutTensionStiffening gives zero or one through the
        // spread. There is no default arm, so a value outside these three cases throws
        // SwitchExpressionException.
        string[] curveNotes = crackedBranch switch
        {
            CrackedBranch.FailsAsItCracks => [WhyTheCurveEndsAtTheCrackingMoment(crackedRigidity)],
            CrackedBranch.TensionStiffened => [MeanCurvatureNote(crackedRigidity, showsStiffnessReferenceLines)],
            CrackedBranch.WithoutTensionStiffening => [.. CrackedStiffnessNotes(crackedRigidity, showsStiffnessReferenceLines)],
        };

        // Notes are gathered in a fixed order: the incomplete-curve warning, then the curve note,
        // then the ultimate-point note.
        List<string> notes = new(capacity: 4);

        // A count of zero or less adds nothing.
        if (unsolvedPointCount > 0)
            notes.Add(CurveIsIncomplete);

        // For example, 2 unsolved points on a TensionStiffened curve with
        // SteelYieldsBelowTheCrackingMoment and the lines shown gives "The section state …
        // incomplete." followed by "Past $M_{cr}$, … $\beta = 1.0$; no cracked stiffness line, as
        // the steel yields below $M_{cr}$."
        notes.AddRange(curveNotes);

        // The caller has already combined the marker flag with the presence of an ultimate point,
        // so this flag alone decides.
        if (showsUltimatePoint)
            notes.Add(UltimatePointIsTheEndOfTheLinearCurve);

        // An empty list becomes null so the caller can omit the disclosure. For example,
        // WithoutTensionStiffening with AtKnee, no unsolved points and no marker returns null.
        // Notes are separated by single spaces because each ends with its own period.
        return notes.Count is 0 ? null : string.Join(" ", notes);
    }

    /// <remarks>
    /// <para>The same rigidity names the stiffness reference line's absence (<see cref="WhyNoCrackedStiffnessLine"/>).</para>
    /// </remarks>
    private static string WhyTheCurveEndsAtTheCrackingMoment(CrackedRigidity crackedRigidity) => crackedRigidity switch
    {
        CrackedRigidity.SteelYieldsBelowTheCrackingMoment =>
            SectionFailsAsItCracksAsTheSteelYieldsBelowTheCrackingMoment,
        CrackedRigidity.StrandReachesItsAnchorageCapBelowTheCrackingMoment =>
            SectionFailsAsItCracksAsAStrandReachesItsAnchorageCap,
        CrackedRigidity.BarReachesItsAnchorageCapBelowTheCrackingMoment =>
            SectionFailsAsItCracksAsABarReachesItsAnchorageCap,
        CrackedRigidity.AtKnee or CrackedRigidity.FailsWithoutExceedingTheCrackingMoment or CrackedRigidity.Unsolved =>
            SectionFailsAsItCracks,
    };

    /// <remarks>
    /// <para>It names the mean curvature and its norm, and, where the reference lines are shown, why the cracked one is not.</para>
    /// </remarks>
    private static string MeanCurvatureNote(CrackedRigidity crackedRigidity, bool showsStiffnessReferenceLines)
        => showsStiffnessReferenceLines switch
        {
            false => CurveIsTheMeanCurvatureBetweenCracks,
            _ when WhyNoCrackedStiffnessLine(crackedRigidity) is { } because =>
                MeanCurvatureBetweenCracks + "; " + because + ".",
            _ => CurveIsTheMeanCurvatureBetweenCracks
        };

    /// <remarks>
    /// <para>The same rigidity names the stiffness reference line's absence and the curve's end.</para>
    /// </remarks>
    private static string? WhyNoCrackedStiffnessLine(CrackedRigidity crackedRigidity) => crackedRigidity switch
    {
        CrackedRigidity.AtKnee => null,
        CrackedRigidity.SteelYieldsBelowTheCrackingMoment =>
            NoCrackedStiffnessLineAsTheSteelYieldsBelowTheCrackingMoment,
        CrackedRigidity.StrandReachesItsAnchorageCapBelowTheCrackingMoment =>
            NoCrackedStiffnessLineAsAStrandReachesItsAnchorageCapBelowTheCrackingMoment,
        CrackedRigidity.BarReachesItsAnchorageCapBelowTheCrackingMoment =>
            NoCrackedStiffnessLineAsABarReachesItsAnchorageCapBelowTheCrackingMoment,
        CrackedRigidity.FailsWithoutExceedingTheCrackingMoment =>
            NoCrackedStiffnessLineAsTheSectionFailsWithoutExceedingTheCrackingMoment,
        CrackedRigidity.Unsolved =>
            NoCrackedStiffnessLineAsItIsUndetermined,
    };

    /// <summary>
    /// It returns an array rather than a nullable string, so the caller's spread can contribute
    /// zero elements.
    /// </summary>
    private static string[] CrackedStiffnessNotes(CrackedRigidity crackedRigidity, bool showsStiffnessReferenceLines)
    {
        // Hidden reference lines, or an AtKnee rigidity (which maps to null), yield no note, since
        // nothing is missing to explain.
        if (showsStiffnessReferenceLines is false || WhyNoCrackedStiffness(crackedRigidity) is not { } because)
            return [];

        // This is the single sentence naming why the cracked stiffness line is absent.
        return [because];
    }

    /// <summary>
    /// Says <em>why</em> the cracked stiffness is absent, as a sentence of its own.
    /// </summary>
    private static string? WhyNoCrackedStiffness(CrackedRigidity crackedRigidity) => crackedRigidity switch
    {
        CrackedRigidity.AtKnee => null,
        CrackedRigidity.SteelYieldsBelowTheCrackingMoment =>
            CrackedStiffnessAbsentAsTheSteelYieldsBelowTheCrackingMoment,
        CrackedRigidity.StrandReachesItsAnchorageCapBelowTheCrackingMoment =>
            CrackedStiffnessAbsentAsAStrandReachesItsAnchorageCapBelowTheCrackingMoment,
        CrackedRigidity.BarReachesItsAnchorageCapBelowTheCrackingMoment =>
            CrackedStiffnessAbsentAsABarReachesItsAnchorageCapBelowTheCrackingMoment,
        CrackedRigidity.FailsWithoutExceedingTheCrackingMoment =>
            CrackedStiffnessAbsentAsTheSectionFailsWithoutExceedingTheCrackingMoment,
        CrackedRigidity.Unsolved =>
            CrackedStiffnessUnavailable,
    };
}
