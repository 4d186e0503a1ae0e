namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial record MemberPlan
{
    /// <summary>The cut-block key's entry for the strands no block cuts.</summary>
    public const string UncutStrandLabel = "Uncut strands";
}
