namespace ZalroNo.Section.Core.Models;

/// <summary>
/// The neutral axis as shown: its depth, its angle and the analysis stage it belongs to.
/// </summary>
public sealed record NeutralAxisDisplayData(double DepthMm, double AngleDegrees, AnalysisStage Stage);
