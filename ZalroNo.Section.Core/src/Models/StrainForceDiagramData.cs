/*
 * Holds the figures a strain and force diagram is drawn from: the stage, neutral axis, strains,
 * concrete and reinforcement forces, stress block, section depth, outlines and bar and strand
 * positions, passed in the constructor. Optional extras such as prestress, absent strands, uncut
 * outlines and checked stress are set through init properties.
 */
using ZalroNo.Section.DesignCodes.Checks;
namespace ZalroNo.Section.Core.Models;

/// <summary>
/// The figures the strain and force diagram is drawn from.
/// </summary>
public record StrainForceDiagramData(
    AnalysisStageInfo Stage,
    NeutralAxisInfo NeutralAxis,
    StrainDistributionData Strains,
    ConcreteForceData ConcreteForce,
    IReadOnlyList<ReinforcementLayerForce> ReinforcementForces,
    StressBlockData StressBlock,
    double SectionDepth_mm,
    IReadOnlyList<IReadOnlyList<(double X_mm, double Y_mm)>> SectionOutlines,
    IReadOnlyList<DiagramBarPosition> BarPositions,
    IReadOnlyList<DiagramBarPosition> StrandPositions,
    bool CompressionAtBottom,
    ToppingInterface? Interface = null)
{
    /// <summary>
    /// Stays null unless a prestress reading is supplied at initialisation.
    /// </summary>
    public CharacteristicPrestressReading? Prestress { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public IReadOnlyList<DiagramBarPosition> AbsentStrandPositions { get; init; } = Array.Empty<DiagramBarPosition>();

    /// <summary>
    /// Also defaults to empty, not null.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<(double X_mm, double Y_mm)>> UncutOutlines { get; init; } =
        Array.Empty<IReadOnlyList<(double X_mm, double Y_mm)>>();

    public bool StrainIncludesCreepAndShrinkage { get; init; }

    /// <summary>
    /// Label for the zero-strain line, "NA" unless overridden.
    /// </summary>
    public string ZeroLineName { get; init; } = "NA";

    /// <summary>
    /// Null unless set at initialisation.
    /// </summary>
    public SectionAxis? SectionAxisOfDrawnStrain { get; init; }

    public CheckedStressMarks? CheckedStress { get; init; }
}
