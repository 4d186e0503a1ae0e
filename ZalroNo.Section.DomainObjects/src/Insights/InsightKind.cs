namespace ZalroNo.Section.DomainObjects.Insights;

/// <summary>
/// What a <see cref="DesignInsight"/> is about.
/// </summary>
public enum InsightKind
{
    Governing,
    ReinforcementRatio,
    FirstCrack,
    FailureMode,
    Ductility,
    BiaxialShear,
    SlsStory,
    PrestressCover,
}
