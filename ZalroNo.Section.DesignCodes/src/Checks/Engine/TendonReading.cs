using System;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>Build input for prestressing-steel extraction.</summary>
public sealed record TendonReading
{
    public required TendonTensioning Tensioning { get; init; }

    /// <summary>Characteristic tensile strength of prestressing steel.</summary>
    public required Pressure Fpk { get; init; }

    /// <summary>0.1% proof stress.</summary>
    public required Pressure Fp01k { get; init; }

    /// <summary>Provenance for collector output.</summary>
    public required string? InitialStressSource { get; init; }

    public required string? StrengthAtTransferSource { get; init; }

    /// <summary>Member tensile strength at transfer (MPa).</summary>
    public required double? ReleaseTensileStrength_MPa { get; init; }

    /// <summary>
    /// A default ImmutableArray still satisfies required but throws when enumerated, unlike an
    /// empty one.
    /// </summary>
    public required ImmutableArray<PlacedTendon> Placements { get; init; }

    /// <summary>
    /// Names are keyed by NamedTendon.Id, separately from Placements, which are keyed by TendonId.
    /// </summary>
    public required ImmutableArray<NamedTendon> Levels { get; init; }
}

/// <summary>Tendon centroid and area from section geometry.</summary>
public sealed record PlacedTendon(
    Guid TendonId,
    double X_mm,
    double Y_mm,
    double Area_mm2,
    double OutlineRadius_mm);

/// <summary>Tendon name for diagnostics.</summary>
public sealed record NamedTendon(Guid Id, string Name);

/// <summary>Closed tensioning discriminant.</summary>
public abstract record TendonTensioning
{
    /// <summary>
    /// The private constructor closes the hierarchy, so only the nested records below can derive
    /// and a match over these three cases covers every value.
    /// </summary>
    private TendonTensioning()
    {
    }

    public sealed record PreTensioned : TendonTensioning;

    public sealed record PostTensionedBonded : TendonTensioning;

    public sealed record PostTensionedUnbonded : TendonTensioning;
}
