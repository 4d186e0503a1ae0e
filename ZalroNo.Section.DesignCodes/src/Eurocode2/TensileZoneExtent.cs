using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Closed two-case union: either the uncracked neutral axis clips the tensile zone, or the gross
/// concrete area applies.
/// </summary>
public abstract record TensileZoneExtent
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so every extent is either
    /// ClippedByNeutralAxis or WhollyTensile.
    /// </summary>
    private TensileZoneExtent()
    {
    }

    /// <summary>
    /// Section is not wholly tensile; neutral axis exists. 
    /// Clipped polygon area = clipped by the uncracked neutral axis, which is the most accurate representation of the tensile zone for a prestressed section, accounting for both prestress and applied moment. 
    /// The cracked situation (using the equilibrium neutral axis) gives a substantially lower Ac_eff,
    /// encouraging the design to be driven entirely by the fsp caps rather than a realistic stress distribution.
    /// </summary>
    public sealed record ClippedByNeutralAxis(UncrackedNeutralAxis Na) : TensileZoneExtent;
    /// <summary>
    /// Section is wholly in tension ⇒ effective = gross.
    /// </summary>
    public sealed record WhollyTensile(Area GrossConcreteArea) : TensileZoneExtent ;
}
