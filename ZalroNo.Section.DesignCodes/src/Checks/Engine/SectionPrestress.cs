using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>Prestress state of a section: the final and transfer-stage models, per-tendon losses, strand groups, bond, anchorage, topping and tendons.</summary>
public sealed record SectionPrestress
{
    /// <summary>The model at the end of service.</summary>
    public required PrestressedSection FinalSection { get; init; }

    /// <summary>The section at transfer.</summary>
    public required PrestressedSection TransferSection { get; init; }

    /// <summary>
    /// Loss reports for the section's tendons. Being required, no prestress state can be created
    /// without them, though an empty array is still accepted.
    /// </summary>
    public required ImmutableArray<TendonLossReport> TendonLosses { get; init; }

    /// <summary>The resolved transfer-stage loading basis.</summary>
    public required TransferLoadingBasis ResolvedTransferLoading { get; init; }

    /// <summary>The section's strand groups.</summary>
    public required ImmutableArray<StrandLayer> StrandLayers { get; init; }

    /// <summary>The section's bond.</summary>
    public required SectionBond Bond { get; init; }

    /// <summary>The anchorage case of the section.</summary>
    public required StrandAnchorage Anchorage { get; init; }

    /// <summary>The topping cast over the beam, for a composite section.</summary>
    public required IToppedSlab Topping { get; init; }

    /// <summary>The modelled tendons, each named.</summary>
    public required TendonReading Tendons { get; init; }

    /// <summary>The section's reduced tendon area.</summary>
    public required IReducedTendonArea ReducedTendonArea { get; init; }

    /// <summary>
    /// Transfer-stage context held next to TransferSection; required, so every prestress state
    /// carries one.
    /// </summary>
    public required StageContext.Transfer Transfer { get; init; }

    /// <summary>The upper zone's final section when the bond is split into zones; otherwise <see cref="FinalSection"/>.</summary>
    public PrestressedSection UlsSlabSection => Bond is SectionBond.Within s ? s.Upper.FinalSection : FinalSection;

    /// <summary>The lower-bound transmission length of the single strand group that holds the given tendon.</summary>
    public CalcValue<Length> LowerTransmissionLength(Guid tendonId) =>
        StrandLayers.Single(l => l.TendonIds.Contains(tendonId)).TransmissionLengths.Lower;
}
