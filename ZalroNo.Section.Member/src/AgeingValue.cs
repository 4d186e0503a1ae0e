/*
 * Immutable record pairing total and increment calculation expressions with an origin.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member;

public sealed record AgeingValue(
    CalcExpr Total,
    CalcExpr Increment,
    AgeingOrigin Origin
);
