namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Curvature and centroid strain state for one strip/stage in the three-step staged loop.
/// </summary>
public sealed record StageDeformation(
    SectionDeformation AtStart,
    SectionDeformation BeforeNewLoads,
    SectionDeformation AtEnd);
