using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>What a fire-resistance check needs from one section: the outline, the support
/// condition and exposure (beams), the bracing and buckling length inside the fire (columns), the
/// wall exposure (walls), and the reinforcement — rebar, and tendons with their
/// grade and tensioning.</summary>
public sealed record FireSectionReading
{
    public required FireOutline Outline { get; init; }
    /// <summary>
    /// Required yet nullable: every reading must set it explicitly, even if only to null where it
    /// does not apply.
    /// </summary>
    public required SupportCondition? Support { get; init; }
    public required BeamFireExposure? Exposure { get; init; }
    public required Bracing? Bracing { get; init; }
    /// <summary>
    /// In metres, unlike the millimetre values in WallReading; required, but may be null.
    /// </summary>
    public required double? BucklingLengthInFire_m { get; init; }
    public required WallFireExposure? WallExposure { get; init; }
    public required IReadOnlyList<FireBar> Bars { get; init; }
    public required IReadOnlyList<FireBar> Tendons { get; init; }

    /// <summary>Tendons laid in a slab's plane, one ranked layer per primitive — the layer at
    /// its highest fire temperature is first; empty where there are none.</summary>
    public required IReadOnlyList<SlabFireTendonLayer> SlabTendons { get; init; }

    public required TendonTensioning Tensioning { get; init; }
    public required string StrandGrade { get; init; }
}
