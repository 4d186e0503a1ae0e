using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>One limit the link arrangement has to satisfy: <paramref name="Ratio"/>
/// is the expression checked against the length <paramref name="Bound"/>,
/// <paramref name="Limit"/> says which limit it is and <paramref name="Clause"/>
/// the clause it comes from.</summary>
public sealed record ColumnLinkRule(
    Expr Ratio,
    CalcValue<Length> Bound,
    ColumnLinkLimit Limit,
    string Clause) : IDetailingArm
{
    /// <summary>
    /// Explicit, so the record's own Bound stays a CalcValue&lt;Length&gt;; through IDetailingArm
    /// the same value is seen wrapped as a length bound.
    /// </summary>
    ArmBound IDetailingArm.Bound => new ArmBound.OfLength(Bound);
}
