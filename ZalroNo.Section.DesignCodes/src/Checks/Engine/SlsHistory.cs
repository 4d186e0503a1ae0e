using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Immutable;
using System.Diagnostics;


namespace ZalroNo.Section.DesignCodes.Checks.Engine;


/// <summary>
/// The serviceability cases' findings on the cracked section, stated once: what each case was read off 
/// the cracked section, how it governed, and the note for each case the history cracked. Both the 
/// verification table and the report read it.
/// </summary>
/// <param name="Stress">
/// Each serviceability case resolved against the stress it builds on, on the cracked section or on the 
/// uncracked one when the section cannot crack.
/// </param>
/// <param name="CaseOutcomes">What each case was read off the cracked section, passed or failed too.</param>
/// <param name="CrackedByTheHistory">The cases that build on a cracked predecessor's stress.</param>
/// <param name="GoverningCase">
/// The serviceability case the registry resolved the whole solve on, on the cracked section when the 
/// history ran.
/// </param>
public sealed record SlsHistory(
    ImmutableDictionary<Guid, StressAnalysisResult> Stress,
    ImmutableDictionary<Guid, SlsCaseOutcome> CaseOutcomes,
    ImmutableHashSet<Guid> CrackedByTheHistory,
    string GoverningCase)
{
    /// <summary>
    /// This is rendered once and compared against each input's rendered symbol.
    /// </summary>
    private static readonly string NeutralAxisDepth = SymbolDef.Natural("x").ToLaTeX();

    /// <returns>The named note for the serviceability case that the history cracked, or none.</returns>
    public string CrackedNote(Guid caseId) =>
        CrackedByTheHistory.Contains(caseId) ? CrackWidthCopy.CrackedUnderSlsHistory(GoverningCase) : null;


    /// <summary>
    /// Notes the serviceability case the history cracked. The walk is read off the cracked section, so its 
    /// lines carry the note themselves: the neutral axis depth among those lines is the solve's `x`, joined 
    /// to the note.
    /// </summary>
    internal StressReading Noted(StressReading reading, Guid caseId)
    {
        var note = CrackedNote(caseId);
        // Readings other than walks, and cases the history did not crack, come back unchanged.
        if (reading is not StressReading.Walked listing || note is null)
        {
            return reading;
        }

        // A walk on the cracked section must list its neutral axis depth; failing loudly here
        // keeps the note from being silently dropped when that line is missing.
        if (!listing.SectionInputs.Any(IsTheNeutralAxisDepth))
        {
            throw new UnreachableException("A walk on the cracked section lists its neutral axis depth.");
        }

        // Every input matching x gets the note. All other inputs keep their value and their order.
        return listing with
        {
            SectionInputs = [.. listing.SectionInputs.Select(input => IsTheNeutralAxisDepth(input)
                                                    ? (Var)input with { Annotation = note }
                                                    : input)],
        };
    }

    /// <summary>
    /// The match is on the rendered LaTeX, so any symbol that renders as x is treated as the
    /// neutral axis depth.
    /// </summary>
    private static bool IsTheNeutralAxisDepth(Expr input) =>
        input is Var variable && variable.Symbol.ToLaTeX() == NeutralAxisDepth;
}
