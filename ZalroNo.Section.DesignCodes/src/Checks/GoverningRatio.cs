using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The governing ratio over several design arms: the arm whose ratio is largest, its ratio <see cref="Eta"/>
/// and the recorded value. The first arm wins a tie.
/// </summary>
public sealed class GoverningRatio<TArm>
{
    private GoverningRatio(TArm governing, NamedExpr eta)
    {
        Governing = governing;
        Eta = eta;
        Ratio = eta.Evaluate();
    }

    /// <summary>The arm that governs.</summary>
    public TArm Governing { get; }

    /// <summary>The governing ratio as an expression.</summary>
    public NamedExpr Eta { get; }

    /// <summary>The governing ratio's value.</summary>
    public double Ratio { get; }

    /// <summary>A ratio of exactly 1 passes.</summary>
    public bool IsPassing => Ratio <= 1.0;

    /// <summary>
    /// The maximum over every arm's ratio. One arm passes through with its own ratio expression; more arms
    /// are joined by max, and the governing arm is the one whose ratio is the maximum.
    /// </summary>
    public static GoverningRatio<TArm> Of(IReadOnlyList<TArm> arms, Func<TArm, Expr> ratioOnChain)
    {
        var ratios = Ratios(arms, ratioOnChain);
        if (ratios.Count == 1)
            return new GoverningRatio<TArm>(arms[0], AsEta(ratios[0]));
        var joined = ratios.Skip(1).Aggregate(ratios[0], Expr.Max);
        return new GoverningRatio<TArm>(arms[WorstIndex(ratios)], AsEta(joined));
    }

    /// <summary>The worst arm alone: its own ratio expression, whole, stands for the set.</summary>
    public static GoverningRatio<TArm> OfWorstArmAlone(IReadOnlyList<TArm> arms, Func<TArm, Expr> ratioOnChain)
    {
        var ratios = Ratios(arms, ratioOnChain);
        int worst = WorstIndex(ratios);
        return new GoverningRatio<TArm>(arms[worst], AsEta(ratios[worst]));
    }

    private static List<Expr> Ratios(IReadOnlyList<TArm> arms, Func<TArm, Expr> ratioOnChain)
    {
        if (arms.Count == 0)
            throw new ArgumentException("A governing ratio needs at least one arm.", nameof(arms));
        return [.. arms.Select(ratioOnChain)];
    }

    private static int WorstIndex(IReadOnlyList<Expr> ratios)
    {
        int worst = 0;
        double worstValue = ratios[0].Evaluate();
        for (int i = 1; i < ratios.Count; i++)
        {
            double value = ratios[i].Evaluate();
            if (value > worstValue)
            {
                worst = i;
                worstValue = value;
            }
        }
        return worst;
    }

    private static NamedExpr AsEta(Expr ratio) => ratio as NamedExpr ?? Expr.Named("η", ratio);
}
