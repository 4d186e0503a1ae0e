/*
 * Holds the outcome of a decompression check as an immutable positional record implementing
 * IPopupDesignResult, with its stresses, distance, utilization, pass flag and notes.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

public sealed record DecompressionResult(
    Pressure CriticalConcreteStress,
    Pressure Fctm,
    Length DecompressionDistance,
    Expr UtilizationExpr,
    double UtilizationRatio,
    bool IsPassing,
    string CalculationNotes) : IPopupDesignResult;
