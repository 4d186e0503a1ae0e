/*
 * Immutable record grouping three CalcValue lengths, Total, Sustained and Surplus, compared by
 * value like any record.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

public sealed record DeflectionUnder(
    CalcValue<Length> Total,
    CalcValue<Length> Sustained,
    CalcValue<Length> Surplus
);
