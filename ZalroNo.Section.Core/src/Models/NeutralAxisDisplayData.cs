namespace ZalroNo.Section.Core.Models;

/// <summary>
/// Stage 2 handoff to Stage 3.
/// </summary>
public sealed record NeutralAxisDisplayData(double DepthMm, double AngleDegrees, AnalysisStage Stage);
