using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>Share of prestress at which the section reaches its tensile strength.</summary>
public abstract record PrestressShareAtTensileStrength
{
    /// <summary>
    /// The private constructor keeps the hierarchy closed. Only the four nested records can derive
    /// from this type, so a switch over Reached, ReachedUnderStagedStresses,
    /// UncrackedWithoutPrestress and CracksAtFullPrestress sees every outcome.
    /// </summary>
    private PrestressShareAtTensileStrength()
    {
    }

    /// <summary>Tensile strength is reached at the given share of prestress.</summary>
    public sealed record Reached(
        double Share,
        Pressure StressWithoutPrestress,
        Pressure CompressionFromPrestress)
        : PrestressShareAtTensileStrength;

    /// <summary>Tensile strength is reached at the given share of prestress under staged stresses.</summary>
    public sealed record ReachedUnderStagedStresses(
        double Share,
        StagedStress StressWithoutPrestress,
        Pressure CompressionFromPrestress)
        : PrestressShareAtTensileStrength;

    /// <summary>The section stays uncracked even without prestress.</summary>
    public sealed record UncrackedWithoutPrestress(
        Pressure PeakTension)
        : PrestressShareAtTensileStrength;

    /// <summary>The section cracks even at full prestress.</summary>
    public sealed record CracksAtFullPrestress(
        Pressure PeakTension)
        : PrestressShareAtTensileStrength;
}
