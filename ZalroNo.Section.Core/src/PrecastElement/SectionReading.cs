using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// A section's reading at one position — the stage results the viewer's elevation dots carry, in
/// stage order.
/// </summary>
public sealed record SectionReading(double X_m, PerStage<SectionAt> Stages);
