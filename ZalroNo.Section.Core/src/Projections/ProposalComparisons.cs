namespace ZalroNo.Section.Core.Projections;

using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// One line of a proposal comparison: the current value, the proposed one, and the change,
/// spelled and, where there is one, as a value.
/// </summary>
public sealed record ProposalComparisonLine(string Name, string Current, string Proposal, string Change,
    CalcExpr? ChangeValue, bool CurrentFails = false, bool OpensItsGroup = false);

/// <summary>
/// A proposal comparison: its lines, the information notes, and the foot line.
/// </summary>
/// <param name="CurrentAlone">
/// True when the comparison holds one case alone, so the page can word for that rather than for a
/// comparison.
/// </param>
public sealed record ProposalComparison(
    ImmutableList<ProposalComparisonLine> Lines,
    ImmutableList<string> InformationNotes,
    string FootLine,
    bool CurrentAlone = false);
