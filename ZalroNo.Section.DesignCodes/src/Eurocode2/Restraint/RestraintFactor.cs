namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>
/// The restraint factor and the stiffness factor.
/// </summary>
public abstract record RestraintFactor
{
    /// <summary>
    /// The private constructor limits the factors to FigL1 and CiriaComputed. Each fixes its own
    /// kb, so only R is set by callers.
    /// </summary>
    private RestraintFactor()
    {
    }

    /// <summary>The restraint factor R.</summary>
    public required double R { get; init; }

    /// <summary>The stiffness factor kb.</summary>
    public abstract double K { get; }

    /// <summary>The EN 1992-3 factor: kb = 1.0, R given.</summary>
    public sealed record FigL1 : RestraintFactor
    {
        /// <inheritdoc />
        public override double K => 1.0;
    }

    /// <summary>CIRIA C766: kb = 0.65, R computed.</summary>
    public sealed record CiriaComputed : RestraintFactor
    {
        /// <inheritdoc />
        public override double K => 0.65;
    }
}
