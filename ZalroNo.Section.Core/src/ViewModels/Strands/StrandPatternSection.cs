using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A section's strand pattern — its geometry and strand layout — in isolation.
/// </summary>
public sealed record StrandPatternSection(
    GeometryState Geometry,
    PrestressingState Prestressing,
    string PublishedCitation,
    double StrandDiameter_mm);
