using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One quantity's standing with the code: its value, the formula it came by when one is
/// known, and the clause it is cited under.
/// </summary>
public sealed record CodeDerivation(double Value, string? Formula, string Clause)
{
    /// <summary>A value printed straight off <paramref name="clause"/>, with nothing to derive.</summary>
    public static CodeDerivation Printed(double value, string clause)
        => new(value, null, clause);

    /// <summary>
    /// Reads one quantity off whichever work produced it. Both expressions carry the resolved
    /// value and the formula the number came by; anything that is not a named quantity has no
    /// derivation to be showing.
    /// </summary>
    public static CodeDerivation Of(Expr resolved, Expr general, int decimals)
    {
        // Values come back already rounded to decimals, so the comparison below is between rounded
        // numbers.
        var (value, label, clause) = Read(resolved, decimals);
        if (label is not null)
        {
            // The resolved work's own formula wins, and the general work is not read at all.
            return new(value, label, clause);
        }

        // The resolved work carries no formula of its own: borrow the general one's, but only
        // when it arrives at the same value.
        var (generalValue, generalLabel, _) = Read(general, decimals);
        // Equality is exact but taken after rounding: at 2 decimals, 434.7826 and 434.7831 both
        // become 434.78 and so share the label.
        return new(value,
            generalLabel is not null && generalValue.Equals(value) ? generalLabel : null,
            clause);
    }

    /// <summary>
    /// The Const arm must stay above the plain NamedExpr arm, or bare values would gain a symbol as
    /// their formula. Any unmatched expression throws.
    /// </summary>
    private static (double Value, string? Label, string Clause) Read(Expr produced, int decimals)
        => produced switch
        {
            // A bare value carries no formula of its own.
            NamedExpr { Inner: Const } n =>
                (Math.Round(n.Evaluate(), decimals), null, n.Annotation ?? "EC2 Table 3.1"),

            // A step with its own code reference is labelled with its symbol under that reference.
            StepExpr { EurocodeRef: { } clause } step =>
                (Math.Round(step.Evaluate(), decimals), step.Symbolic, clause),

            // Any other named quantity: its symbol, under its annotation or EC2 Table 3.1.
            NamedExpr named =>
                (Math.Round(named.Evaluate(), decimals), named.Symbolic,
                    named.Annotation ?? "EC2 Table 3.1"),

            _ => throw new ArgumentOutOfRangeException(nameof(produced), produced,
                "A MaterialExprs grade quantity is always a NamedExpr - its symbol is what the row is labelled with."),
        };
}
