using System;

using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// The three states the strain and force diagram can be in.
/// </summary>
public abstract record StrainForceDiagramState
{
    /// <summary>
    /// Private, so only the nested records can derive, and these three states are the only ones.
    /// </summary>
    private StrainForceDiagramState()
    {
    }

    /// <summary>
    /// Maps the computed data onto a state. When <paramref name="data"/> is <c>null</c>,
    /// the load case decides whether input is still awaited (no axial or moment demand)
    /// or the diagram was withheld.
    /// </summary>
    public static StrainForceDiagramState Of(StrainForceDiagramData? data, LoadCombinationState loadCase)
    {
        ArgumentNullException.ThrowIfNull(loadCase);

        // Data present always means Drawn; the load case only chooses between the two messages
        // when data is null.
        return data is null
            ? loadCase.HasNoAxialOrMomentDemand
                ? new AwaitingInput("Enter forces to view the strain and force diagram")
                : new Withheld("The strain and force diagram could not be computed for this load case.")
            : new Drawn(data);
    }

    public sealed record Drawn(StrainForceDiagramData Data) : StrainForceDiagramState
    {
        /// <summary>
        /// Any stage number other than 1 or 2, including zero or negative, maps to stage III.
        /// </summary>
        public AnalysisStage Stage => Data.Stage.StageNumber switch
        {
            1 => AnalysisStage.I,
            2 => AnalysisStage.II,
            _ => AnalysisStage.III,
        };

        public string StageText => CompressionZoneCopy.StageLabel(Stage);

        public string NeutralAxisDepth => HasNeutralAxisInTheSection
            ? Data.NeutralAxis.Depth_mm.ToString("F1", System.Globalization.CultureInfo.CurrentCulture)
            : "n/a";

        public string NeutralAxisUnit => HasNeutralAxisInTheSection ? "mm" : string.Empty;

        /// <summary>
        /// True when the analysis stage is a failure state.
        /// </summary>
        public bool IsUltimateStressBlock => CompressionZoneCopy.IsFailureState(Stage);

        /// <summary>
        /// The depth must lie strictly between 0 and the section depth. At either edge or outside
        /// it, the depth shows "n/a" with no unit.
        /// </summary>
        private bool HasNeutralAxisInTheSection =>
            Data.NeutralAxis.Depth_mm is > 0 and var depth
            && depth < Data.NeutralAxis.SectionDepth_mm;
    }

    public sealed record Withheld(string Explanation) : StrainForceDiagramState;

    public sealed record AwaitingInput(string Reason) : StrainForceDiagramState;
}
