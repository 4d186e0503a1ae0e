namespace ZalroNo.Section.Analysis;

/// <summary>
/// Time-dependent parameters of concrete: the creep coefficient φ(∞, t0), the shrinkage strain
/// ε_cs(t), the relaxation parameter and the aging coefficient χ.
/// </summary>
public record TimeDependentParameters
{
    /// <summary>
    /// A const is copied into the assemblies that read it, so changing it takes effect there only
    /// after they are rebuilt.
    /// </summary>
    public const double DefaultAgingCoefficient = 0.65;

    public required double CreepCoefficient
    {
        get;
        init;
    }

    public required double ShrinkageStrain
    {
        get;
        init;
    }

    public required double RelaxationParameter
    {
        get;
        init;
    }

    // χ, defaulting to the code constant 0.65.
    public double AgingCoefficient
    {
        get;
        init;
    } = DefaultAgingCoefficient;
}
