namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// A "superior / inferior" (ugunstig / gunstig) factor pair used by Norwegian, Finnish
/// and some other national annexes for permanent loads. Some load actions have favorable
/// and adverse load factors, e.g. permanent actions (G) in ULS have:
/// <list type="bullet">
/// <item><description>Superior (ugunstig) — used when the effect adds to the action.</description></item>
/// <item><description>Inferior (gunstig) — used when the effect subtracts from the action.</description></item>
/// </list>
///
/// Other loads use a single factor for both — pass the same value to both fields.
/// </summary>
public record LoadFactorPair(
    double Superior,
    double Inferior)
{
    /// <summary>
    /// Shows at least two and at most four decimals, with the current culture's separator: 1.5
    /// gives "1.50", 0.8925 gives "0.8925".
    /// </summary>
    public const string DisplayFormat = "0.00##";

    /// <summary>
    /// The tolerance lets pairs that differ only by rounding show as a single number.
    /// </summary>
    public bool IsSingleFactor => Math.Abs(Superior - Inferior) < 0.0001;

    public static LoadFactorPair Single(double factor) => new(factor, factor);

    public static LoadFactorPair Zero => new(0.0, 0.0);

    public string ToDisplayString()
    {
        if (IsSingleFactor)
            return Superior.ToString(DisplayFormat);

        // For example, 1.35 and 1.0 give "1.35 / 1.00".
        return $"{Superior.ToString(DisplayFormat)} / {Inferior.ToString(DisplayFormat)}";
    }
}
