namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>A point of a cross-section, in metres.</summary>
public readonly record struct SectionPoint(Double X_m, Double Y_m);
