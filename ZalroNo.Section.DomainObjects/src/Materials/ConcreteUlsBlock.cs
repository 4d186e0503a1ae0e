namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Closed sum of concrete ULS stress block shapes. Sealed two-level hierarchy:
/// the outer abstract type is extended only by its nested sealed children, so
/// every dispatch (<c>Alpha</c> extraction, AST element pick, applicability
/// gating) is an exhaustive switch the compiler checks.
/// </summary>
public abstract record ConcreteUlsBlock
{
    /// <summary>
    /// Private, so only the nested records can derive; a subtype declared elsewhere fails to
    /// compile, which keeps the switches exhaustive.
    /// </summary>
    private ConcreteUlsBlock()
    {
    }

    /// <summary>
    /// Rectangle + Parabola–Rectangle with §3.1.7(3)P narrowing.
    /// </summary>
    public sealed record Rectangular(
        double Lambda,
        double Eta,
        double NarrowingZoneReduction,
        ParabolaRectangle ShortOfUltimate
    ) : ConcreteUlsBlock;

    /// <summary>
    /// Coefficients of the Parabola–Rectangular envelope. Alpha and Beta derive
    /// from εC2 / εCu2 / n; Lambda and Eta stay on <see cref="Rectangular"/> for
    /// the Rectangle path. Downstream consumers (Alpha extractor for CW concrete,
    /// BlockAst element) dispatch on this record to translate into per-block
    /// geometry strategies.
    /// </summary>
    public sealed record ParabolaRectangle(
        double EpsilonC2,
        double EpsilonCu2,
        double N
    ) : ConcreteUlsBlock
    {
        /// <summary>
        /// Example: εC2 = 0.002, εCu2 = 0.0035, N = 2 gives 1 − 0.002 / 0.0105 ≈ 0.810. An εCu2 of
        /// zero gives a non-finite value.
        /// </summary>
        public double Alpha => 1.0 - EpsilonC2 / (EpsilonCu2 * (N + 1.0));

        /// <summary>
        /// Divides by Alpha, so it shares that zero rule; the same inputs give about 0.416.
        /// </summary>
        public double Beta =>
            1.0 - (EpsilonCu2 * EpsilonCu2 / 2.0 - EpsilonC2 * EpsilonC2 / ((N + 1.0) * (N + 2.0))) /
                  (EpsilonCu2 * EpsilonCu2 * Alpha);
    }
}
