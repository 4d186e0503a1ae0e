namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
}
