using ZalroNo.Section.NumericExtensions;

using System.Diagnostics.CodeAnalysis;

using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Semantic kind of stage increment for strain-dependent factors.
/// </summary>
public abstract record IncrementKind {
    /// <summary>
    /// The private constructor limits derivation to the nested Sudden and Gradual records, so a
    /// switch over these two covers every kind.
    /// </summary>
    private IncrementKind() { }

    public sealed record Sudden(CalcExpr StressStrengthRatio) : IncrementKind;
    public sealed record Gradual() : IncrementKind;
}
