namespace BeamEC2.StructuralAnalysis.Interfaces;

/// <summary>
/// Base of all beam loads.
/// </summary>
public interface ILoad
{
    /// <summary>
    /// Return true if this load is temporary inactivated.
    /// </summary>
    bool IsInactivated { get; }
}
