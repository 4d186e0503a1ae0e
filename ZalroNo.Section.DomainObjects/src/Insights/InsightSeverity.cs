namespace ZalroNo.Section.DomainObjects.Insights;

/// <summary>
/// How much a <see cref="DesignInsight"/> calls for the engineer's attention, least first.
/// </summary>
public enum InsightSeverity
{
    Healthy,
    Advisory,
    Warning,
    Fail,
}
