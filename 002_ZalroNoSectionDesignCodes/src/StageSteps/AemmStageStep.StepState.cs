namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    /// <summary>The step a split curvature is indexed by.</summary>
    private struct StepState
    {
        public int k;
    }
}
