namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// How far a capacity sits from its demand, in the unit the requirement
/// column reads the capacity in.
/// </summary>
public enum DeficitShape {
    /// <summary>Shortfall is shown as <c>(demand − capacity) / demand × 100 %</c>.</summary>
    ResistanceShortfall,

    /// <summary>Shortfall is shown as <c>(N_Ed − N_Rd) / N_Rd × 100 %</c>.</summary>
    AxialResistanceShortfall,

    /// <summary>Shortfall is shown as <c>(T_Ed − ΔN_Rd) / ΔN_Rd × 100 %</c>.</summary>
    ChordResistanceShortfall,

    /// <summary>Shortfall is read off a compression chord's own steel.</summary>
    CompressionChordSteelShortfall,

    /// <summary>Shortfall is shown as <c>(V_Ed − V_Rd) / V_Rd × 100 %</c>.</summary>
    LimitExceeded,

    /// <summary>Shortfall is shown as the crack width's own excess over its limit in millimetres.</summary>
    CrackWidthExceeded,

    /// <summary>Decompression was lost, so the shortfall reads as simply lost.</summary>
    DecompressionLost,

    /// <summary>Shortfall is shown as how far below the minimum the provided value sits.</summary>
    BelowRequiredMinimum,

    /// <summary>
    /// The shortfall of a cracking force measured against the tendons alone. The next value
    /// measures it against bars and tendons together.
    /// </summary>
    CrackingForceOverTendons,

    /// <summary>
    /// The same as above, with the bars counted alongside the tendons.
    /// </summary>
    CrackingForceOverBarsAndTendons,

    /// <summary>The mandrel size falls short of the required minimum.</summary>
    MandrelBelowMinimum,

    /// <summary>A check's provided size exceeds the bound it is held to.</summary>
    AbovePermittedMaximum,

    /// <summary>A bound the check holds the reading beneath was missed.</summary>
    BoundMissed,
}
