using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The path-dependent half of the cracked response: once-cracked is the very pair that
/// <see cref="PrestressArtifacts"/> supplies for a capped anchorage (and nothing else), so the
/// flag falls out of the type instead of a conjunction being re-stated per axis.
/// </summary>
public sealed record OnceCrackedSection(PrestressedSection Uncracked, PrestressedSection Capped)
{
    /// <summary>
    /// Null when artifacts is null or the anchorage is not capped, since CappedUlsSection then just
    /// returns UlsSection. Capping matches by reference, so callers must pass this stored Uncracked
    /// instance.
    /// </summary>
    public static OnceCrackedSection? From(PrestressArtifacts? artifacts) =>
        artifacts?.Anchorage is StrandAnchorage.Capped
            ? new OnceCrackedSection(artifacts.UlsSection, artifacts.CappedUlsSection)
            : null;

    /// <summary>The counterfactual section to analyse alongside the live <paramref name="section"/> — the
    /// pair's other half — or <c>null</c> for every other section.</summary>
    public PrestressedSection? Capping(ConcreteSection section) =>
        ReferenceEquals(section, Uncracked) ? Capped : null;
}
