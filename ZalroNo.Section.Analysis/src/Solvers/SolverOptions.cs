namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>Tunable parameters for the strain-compatibility equilibrium solver.</summary>
/// <remarks>The defaults are a depth tolerance of <c>1e-6</c> and at most <c>100</c> iterations, suited to metre-scale sections.</remarks>
public readonly record struct SolverOptions(double DepthTolerance = 1e-6, int MaxIterations = 100)
{
    /// <summary>Zero-initialized options, the same as <see langword="default"/>; <see cref="OrDefaults"/> fills in the working values.</summary>
    public static readonly SolverOptions Default = new();

    /// <summary>Replaces a non-positive <see cref="DepthTolerance"/>/<see cref="MaxIterations"/> with 1e-6 / 100.</summary>
    public SolverOptions OrDefaults() => new(
        DepthTolerance > 0 ? DepthTolerance : 1e-6,
        MaxIterations > 0 ? MaxIterations : 100);
}
