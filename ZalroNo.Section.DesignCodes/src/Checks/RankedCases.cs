/*
 * Selects which design-check cases are ranked, either every case or a single case within one
 * check.
 */
using System.Runtime.CompilerServices;

namespace ZalroNo.Section.DesignCodes.Checks;

public abstract record RankedCases {
    /// <summary>
    /// A private constructor limits subtypes to the two nested records, so the switch below covers
    /// all of them.
    /// </summary>
    private RankedCases() { }

    public sealed record Every : RankedCases;
    public sealed record OneCaseOfOneCheck(DesignCheckType Check, Guid CaseId) : RankedCases;

    /// <summary>
    /// OneCaseOfOneCheck returns true for any other check, but for its own check it returns true
    /// only when the case id matches.
    /// </summary>
    public Boolean Ranks(DesignCheckType check, Guid caseId) => this switch {
        Every => true,
        OneCaseOfOneCheck { Check: var c, CaseId: var id } => c != check || id == caseId,
        _ => throw new SwitchExpressionException(this)
    };
}
