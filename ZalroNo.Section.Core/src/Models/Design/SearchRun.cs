namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// A search's outcome together with the method and seed that produced it, so the run can be
/// reproduced exactly.
/// </summary>
public sealed record SearchRun
{
    /// <summary>Why the search stopped.</summary>
    public required SearchEnded Ended { get; init; }

    /// <summary>The optimisation method the run used.</summary>
    public required GeneticAlgorithm Method { get; init; }

    /// <summary>The random seed that produced the run.</summary>
    public required int Seed { get; init; }
}
