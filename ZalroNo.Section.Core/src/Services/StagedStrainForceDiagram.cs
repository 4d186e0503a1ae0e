/*
 * Represents a staged strain-force diagram as one of four nested record cases, and only the drawn
 * case carries diagram data.
 */
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// One Staged Strain Force Diagram.
/// </summary>
public abstract record StagedStrainForceDiagram
{
    /// <summary>
    /// The private constructor lets only these nested records derive from the base record.
    /// </summary>
    private StagedStrainForceDiagram() { }

    public sealed record Drawn(StrainForceDiagramData Data) : StagedStrainForceDiagram;

    public sealed record NoDemand : StagedStrainForceDiagram;

    public sealed record WaitingOn(string Reason) : StagedStrainForceDiagram;

    public sealed record PastTheTensileStrength : StagedStrainForceDiagram;
}
