using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The prestress-analysis outputs consumed after the cross-section solve — the built
/// sections plus the diagnostics and drawing derivatives built off the modelled geometry.
///
/// Holds pure outputs only: none of its members builds geometry or back-fills state.
/// It exists so the values the sections already imply (the ULS sections) are built once
/// rather than re-derived per consumer, and so the capped ULS section — which depends on
/// the anchorage and the topping — is computed here rather than in a call site that has
/// to assemble those parts itself.
/// </summary>
public sealed record PrestressArtifacts(
    PrestressedSection FinalSection,
    PrestressedSection TransferSection,
    PrestressLossReport? Losses,
    ImmutableArray<TendonLossReport> TendonLosses,
    TransferBasis TransferBasis,
    TransferLoadingBasis ResolvedTransferLoading,
    ImmutableArray<StrandLayer> StrandLayers,
    SectionBond Bond,
    StrandAnchorage Anchorage,
    SectionTopping Topping,
    SectionBondBuilder BondBuilder)
{
    /// <summary>
    /// The elastic section of the ULS stress analysis — Part 3
    /// §5.1.3.2. With <c>bondConditionOfTendon</c> = 1 on every strand there are no
    /// "non-bonded" ones, so the moment of inertia is the section's full deck<c>I</c>:
    /// the <see cref="SectionBond.Within"/> upper section for a stitch, the
    /// deck section as-is for a monolithic one.
    ///
    /// Distinct from the final <em>service</em> section, <c>FinalSection</c>:
    /// the same object only in a monolithic section.
    /// </summary>
    public PrestressedSection UlsSlabSection =>
        Bond is SectionBond.Within within ? within.Upper.FinalSection : FinalSection;

    /// <summary>
    /// The ULS section including the topping — the deck-only
    /// <see cref="UlsSlabSection"/> with the topping stitched on
    /// by <see cref="SectionTopping"/>.
    /// </summary>
    public PrestressedSection UlsSection => Topping.Over(UlsSlabSection);

    /// <summary>
    /// The capped counterfactual of <see cref="UlsSection"/> — the <see cref="StrandAnchorage.Capped"/> section
    /// over the topping — or the topped section itself when the anchorage is not capped.
    /// </summary>
    public PrestressedSection CappedUlsSection =>
        Anchorage is StrandAnchorage.Capped capped ? Topping.Over(capped.Section) : UlsSection;

    /// <summary>
    /// One strand's lower transmission length, looked up from the single strand layer that
    /// holds the given tendon.
    /// </summary>
    public CalcValue<Length> LowerTransmissionLength(Guid tendonId) =>
        StrandLayers.Single(l => l.TendonIds.Contains(tendonId)).TransmissionLengths.Lower;
}
