namespace ZalroNo.Section.Core.Projections;

using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

/// <summary>
/// What the prestress loss panel renders from the EC2 5.10 loss chain: each value as MPa, the
/// percentage loss, and the notes. Empty when nothing was designed, so the panel reads as waiting
/// rather than errored.
/// </summary>
public sealed record PrestressLossProjection(
    string InitialStress, string ElasticShorteningLoss, string SigmaPm0,
    string TimeDependentLoss, string SigmaPmInfinity, string PercentageLoss,
    ImmutableArray<string> Notes, bool HasLosses)
{
    /// <summary>Nothing designed yet: every value is a double dash.</summary>
    public static readonly PrestressLossProjection Empty = new(
        "--", "--", "--", "--", "--", "--", ImmutableArray<string>.Empty, false);

    /// <summary>
    /// The default reason while no strands are defined. NotComputable replaces it with its own
    /// reason. It has no full stop because the rail shows it bare and EmptyNote adds one.
    /// </summary>
    public string EmptyDescription { get; init; } = "Define strands above to compute the EC2 5.10 loss chain";

    /// <summary>The reason under "Not computable": each line is a sentence and ends with a full stop, the rail carries none.</summary>
    public string EmptyNote => this.EmptyDescription.TrimEnd('.') + ".";

    /// <summary>
    /// True when the chain could not be computed rather than merely absent; the reason reads in
    /// <see cref="EmptyDescription"/>.
    /// </summary>
    public bool IsNotComputable { get; init; }

    /// <summary>
    /// The stress a shrinking topping puts on the prestress, signed so that a hogging release stress
    /// reads with a plus. A panel without a topping, or whose topping shrinkage was not computable,
    /// renders "--", as the empty chain does.
    /// </summary>
    public string ToppingShrinkage { get; init; } = "--";

    /// <summary>True when a topping was designed for, also where its shrinkage was not computable.</summary>
    public bool HasToppingShrinkage { get; init; }

    /// <summary>The empty chain carrying the reason it could not be computed.</summary>
    public static PrestressLossProjection NotComputable(string reason) =>
        Empty with { EmptyDescription = reason, IsNotComputable = true };

    /// <summary>
    /// This project's loss chain, read straight off the calculator's report rather than re-derived:
    /// each value in MPa, the percentage loss to one decimal, and the calculator's notes.
    /// </summary>
    public static PrestressLossProjection FromReport(PrestressLossReport report) => new(
        Mpa(report.InitialStress.Value),
        Mpa(report.ElasticShorteningLoss.Value),
        Mpa(report.SigmaPm0.Value),
        Mpa(report.TimeDependentLoss.Value),
        Mpa(report.SigmaPmInfinity.Value),
        report.PercentageLoss.Value.Percent.AsDecimals(1),
        report.Notes, true)
    {
        ToppingShrinkage = report.ToppingShrinkage switch
        {
            ToppingShrinkageStress.Released released => SignedMpa(released.Stress.Value),
            ToppingShrinkageStress.NoTopping or ToppingShrinkageStress.NotComputable => "--",
        },
        HasToppingShrinkage = report.ToppingShrinkage is not ToppingShrinkageStress.NoTopping,
    };

    /// <summary>
    /// A signed value's MPa: a hogging release stress reads "+8", and a zero renders its plain "0".
    /// </summary>
    private static string SignedMpa(Pressure p)
    {
        // The sign test below reads this rounded text, not the raw stress, so the sign always
        // matches what is printed.
        var text = Mpa(p);
        // A negative text starts with "-" and keeps it. A zero, "0", trims to empty and gets no
        // plus. So 8 reads "+8" and -3 reads "-3".
        return char.IsDigit(text[0]) && text.Trim('0') != "" ? "+" + text : text;
    }

    /// <summary>
    /// Every value in the chain uses this zero-decimal MPa form, and SignedMpa builds on it.
    /// </summary>
    private static string Mpa(Pressure p) => p.Megapascals.AsDecimals(0);
}
