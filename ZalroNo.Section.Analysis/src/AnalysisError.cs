using ZalroNo.Section.DomainObjects.Axial;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A section analysis that found no answer: a solve that did not converge or a state that does not balance.
/// </summary>
public class AnalysisError : Exception
{
    public AnalysisError(string message) : base(message) { }

    public AnalysisError(string message, double? depthOfNeutralAxis, double? axialForceOfInterest)
        : this(message, null, depthOfNeutralAxis, axialForceOfInterest) { }

    public AnalysisError(string message, Exception? innerException, double? depthOfNeutralAxis, double? axialForceOfInterest)
        : base(message, innerException)
    {
        DepthOfNeutralAxis = depthOfNeutralAxis;
        AxialForceOfInterest = axialForceOfInterest;
    }

    /// <summary>The neutral axis depth in metres the analysis stopped at, where known.</summary>
    public double? DepthOfNeutralAxis { get; }

    /// <summary>The axial force in newtons the analysis was solving for, where known.</summary>
    public double? AxialForceOfInterest { get; }
}

/// <summary>
/// The applied axial force lies outside the section's axial resistance, so no neutral axis balances it.
/// </summary>
public sealed class AxialCapacityExceededError(string message, AxialSense sense, double axialForceOfInterest)
    : AnalysisError(message, null, axialForceOfInterest)
{
    /// <summary>The end of the axial resistance range the applied force lies beyond.</summary>
    public AxialSense Sense { get; } = sense;
}

/// <summary>
/// An ultimate state whose actions do not balance the target.
/// </summary>
public sealed class OutOfBalanceError(string message, double depthOfNeutralAxis, double axialForceOfInterest)
    : AnalysisError(message, depthOfNeutralAxis, axialForceOfInterest);

/// <summary>
/// The grout's cracking at its own strain did not settle within the passes allowed.
/// </summary>
public sealed class GroutCrackingDidNotSettleError(string message, double axialForceOfInterest)
    : AnalysisError(message, null, axialForceOfInterest);
