using BeamEC2.Core.Domain.Geometry;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public static class SpanExtensions
{
    /// <summary>
    /// True when the span's height differs from the beam's cross section, that is when it carries
    /// a height override.
    /// </summary>
    public static bool HasVaryingHeights(this Span span) => span.HeightOverride is not null;
}
