/*
 * Runs a precast member's section analysis and chooses which rows the engine steps through. Every
 * entry point on the class leads to the static Run, which receives a StepRows choice: every row,
 * the rows the links resist, or every row on the trials, the last two built from the given levers.
 * Before running, it turns away a section with no stated concrete grade. It then fills in assumed
 * inputs and builds the member definition, and returns any ArgumentException from those steps as a
 * NotRun result marked InputInvalid. A result that did run is stamped with the inputs that were
 * assumed.
 */
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The two internal methods by default ignore the levers and progress and call the implementer's
/// ordinary Run, so an implementer that does not override them gets no row selection.
/// </summary>
public interface IPrecastMemberRunner
{
    MemberEngine.SectionMemberRun Run(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, IProgress<Section.Member.SectionsSolved> solved, CancellationToken ct);

    internal MemberEngine.SectionMemberRun RunTheRowsTheLinksResist(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, MemberEngine.LinkTrialLevers levers, CancellationToken ct)
        => Run(member, basis, strandDetailing, Section.Member.SectionsSolved.Ignored, ct);

    internal MemberEngine.SectionMemberRun RunOnTheTrials(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, MemberEngine.LinkTrialLevers levers, CancellationToken ct)
        => Run(member, basis, strandDetailing, Section.Member.SectionsSolved.Ignored, ct);
}

public sealed class SectionPrecastMemberRunner : IPrecastMemberRunner
{
    /// <summary>
    /// This uses the basis's own strand detailing and discards progress reports.
    /// </summary>
    public MemberEngine.SectionMemberRun Run(PrecastMember member, PrecastBasis basis, CancellationToken ct)
        => Run(member, basis, basis.StrandDetailing, Section.Member.SectionsSolved.Ignored, ct);

    public MemberEngine.SectionMemberRun Run(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, IProgress<Section.Member.SectionsSolved> solved, CancellationToken ct)
        => Run(member, basis, strandDetailing, solved, new MemberEngine.StepRows.Every(), ct);

    MemberEngine.SectionMemberRun IPrecastMemberRunner.RunTheRowsTheLinksResist(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, MemberEngine.LinkTrialLevers levers, CancellationToken ct)
        => Run(member, basis, strandDetailing, Section.Member.SectionsSolved.Ignored, new MemberEngine.StepRows.TheLinksResist(levers), ct);

    MemberEngine.SectionMemberRun IPrecastMemberRunner.RunOnTheTrials(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, MemberEngine.LinkTrialLevers levers, CancellationToken ct)
        => Run(member, basis, strandDetailing, Section.Member.SectionsSolved.Ignored, new MemberEngine.StepRows.EveryOnTheTrials(levers), ct);

    static MemberEngine.SectionMemberRun Run(PrecastMember member, PrecastBasis basis, StrandDetailing strandDetailing, IProgress<Section.Member.SectionsSolved> solved, MemberEngine.StepRows rows, CancellationToken ct)
    {
        // A section whose concrete grade is not stated is not run: the analysis
        // needs the grade for the section's strength and stiffness.
        if (member.Section.ConcreteGradeIsNotStated())
        {
            // The engine's own reasons are kept, and the grade reason is appended after them.
            var notRun = MemberEngine.SectionMember.NotToRun(member.Profile(basis));
            return notRun with { Reasons = [.. notRun.Reasons, "The section's strength and stiffness need the concrete grade."] };
        }

        AssumedMember filled;
        Member.MemberDefinition definition;
        // Filling assumed inputs and building the definition can both throw ArgumentException on
        // invalid input, so the caller receives a result instead of an exception.
        try
        {
            filled = AssumedInputs.Fill(member, basis);
            definition = filled.Member.Definition(basis);
        }
        catch (ArgumentException invalid)
        {
            return new MemberEngine.SectionMemberRun.NotRun([WithoutParameterName(invalid)]) { Cause = new MemberEngine.NotRunCause.InputInvalid() };
        }

        // Stamping with filled.Assumed carries the list of assumed inputs on the returned run.
        return AssumedInputs.Stamped(MemberEngine.SectionMember.Run(filled.Member.Profile(basis), definition, new MemberEngine.PatternScreen.ThatCanGovern(), strandDetailing, basis.DeflectionLimits, ct, solved, rows), filled.Assumed);
    }

    /// <summary>The exception's message without its " (Parameter '...')" suffix,
    /// or the whole message when no parameter is named.</summary>
    internal static string WithoutParameterName(ArgumentException invalid)
    {
        // For example, "Span must be positive. (Parameter 'span')" with ParamName "span" becomes
        // "Span must be positive."; the replacement is ordinal and exact, so a differently worded
        // suffix is left in place.
        var name = invalid.ParamName;
        if (name is null)
            return invalid.Message;
        return invalid.Message.Replace(" (Parameter '" + name + "')", "", StringComparison.Ordinal);
    }
}
