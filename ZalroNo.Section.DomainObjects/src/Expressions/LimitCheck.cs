using System;

namespace ZalroNo.Section.DomainObjects.Expressions;

public sealed record LimitCheck(string Description, Expr Subject, LimitOperator Op, Expr Limit, string? EurocodeRef = null)
{
    /// <summary>
    /// Both sides are evaluated again on every read; nothing is cached.
    /// </summary>
    public bool IsSatisfied
    {
        get
        {
            var subjVal = Subject.Evaluate();
            var limVal = Limit.Evaluate();
            // Equal uses an absolute tolerance of 1e-10. With no default arm, an operator value
            // not listed throws at run time.
            return Op switch
            {
                LimitOperator.GreaterThan => subjVal > limVal,
                LimitOperator.GreaterOrEqual => subjVal >= limVal,
                LimitOperator.LessThan => subjVal < limVal,
                LimitOperator.LessOrEqual => subjVal <= limVal,
                LimitOperator.Equal => Math.Abs(subjVal - limVal) < 1e-10,
            };
        }
    }

    public string ToLaTeX()
    {
        // The tick or cross comes from the raw evaluated values, not from the rounded text beside
        // it.
        var checkMark = IsSatisfied ? "\\checkmark" : "\\times";
        var sides = ResultsThatTellTheSidesApart();
        return $"{Subject.ToSymbol()} = {sides.subject} {OpToLaTeX(Op)} {Limit.ToSymbol()} = {sides.limit} \\,\\,\\, {checkMark}";
    }

    // A limit whose sides round to the same display is unexplained twice over:
    // the shown figures contradict the tick. Widen both sides one decimal at a time until formatting
    // shows them apart. Equal exactly, or unable to be told apart within ten extra decimals, keeps the
    // plain rendering; a value that far out of line is better left visibly odd than padded on.
    private const int MaxExtraDecimals = 10;

    private (string? subject, string? limit) ResultsThatTellTheSidesApart()
    {
        // Widening only runs when the displays coincide while the values differ. This test uses
        // exact equality, unlike the tolerance in Equal.
        if (Subject.Result != Limit.Result || Subject.Evaluate() == Limit.Evaluate())
            return (Subject.Result, Limit.Result);

        for (var extra = 1; extra <= MaxExtraDecimals; extra++)
        {
            var wideSubject = Subject.ResultWidened(extra);
            // A null from either side ends the search, and the plain rendering is kept.
            if (wideSubject == null)
                break;
            var wideLimit = Limit.ResultWidened(extra);
            if (wideLimit == null)
                break;
            if (wideSubject != wideLimit)
                return (wideSubject, wideLimit);
        }

        return (Subject.Result, Limit.Result);
    }

    /// <summary>
    /// Keep this switch in step with IsSatisfied. An operator not listed here throws.
    /// </summary>
    private static string OpToLaTeX(LimitOperator op) => op switch
    {
        LimitOperator.GreaterThan => ">",
        LimitOperator.GreaterOrEqual => "\\geq",
        LimitOperator.LessThan => "<",
        LimitOperator.LessOrEqual => "\\leq",
        LimitOperator.Equal => "=",
    };
}
