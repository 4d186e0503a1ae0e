using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
///     The full input bundle to the guard + design-check pipeline, captured at the pipeline boundary.
///     <para>
///         An immutable record the pure engine consumes -- capture all app state once, then
///         everything downstream is a pure function of this bundle.
///     </para>
///     <para>
///         <see cref="SlsOutcomes" /> is the optional stress+SLS bundle keyed by stress case id.
///     </para>
/// </summary>
public sealed record DesignCheckSnapshot(ApplicationState State,
                                         ConcreteSection Section,
                                         Interaction3DSurface Surface,
                                         ImmutableDictionary<Guid, StressAnalysisResult> Stress,
                                         PrestressArtifacts? Prestress = null,
                                         ImmutableDictionary<Guid, SlsCaseOutcome>? SlsOutcomes = null)
{
    /// <summary>The detailing-derived prestress strand arrangement (required).</summary>
    public required StrandDetailing StrandDetailing { get; init; }

    /// <summary>The normalized SLS outcome per stress case (empty when none is attached).</summary>
    public ImmutableDictionary<Guid, SlsCaseOutcome> CaseOutcomes =>
        SlsOutcomes ?? ImmutableDictionary<Guid, SlsCaseOutcome>.Empty;
}
