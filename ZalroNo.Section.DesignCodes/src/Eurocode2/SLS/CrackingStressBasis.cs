/*
 * Records the basis of a cracking stress check: the uncracked field maximum with its loads and
 * location, an existing or earlier-stage crack, a withheld biaxial value, or a staged stress.
 */
using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public abstract record CrackingStressBasis {
    /// <summary>
    /// Only the nested records can derive from this private constructor, so these five cases are
    /// the only bases.
    /// </summary>
    private CrackingStressBasis() { }

    public sealed record UncrackedFieldMax(
        Torque M_x,
        Force N,
        Torque M_y,
        DomainObjects.Geometry.Point MaxLocation,
        Pressure NumericValue
    ) : CrackingStressBasis;
    
    public sealed record AlreadyCracked(
        Pressure Criterion 
    ) : CrackingStressBasis;
    public sealed record WithheldBiaxial(
        Pressure NumericValue
    ) : CrackingStressBasis;
    
    public sealed record CrackedInEarlierStage(
        Pressure Criterion,
        string Stage
    ) : CrackingStressBasis;
    public sealed record Staged(
        StagedStress Stress,
        bool InTheTopping
    ) : CrackingStressBasis;
}
