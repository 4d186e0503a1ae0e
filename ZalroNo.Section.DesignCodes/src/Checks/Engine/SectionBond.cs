/*
 * Closed union for a section's bond state: either fully bonded, or within bonded lengths with
 * lower and upper BondedAt data and a lower transfer section.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record SectionBond {
    /// <summary>
    /// Only the nested records can derive from SectionBond because its constructor is private, so
    /// FullyBonded and Within are its only cases.
    /// </summary>
    private SectionBond() { }

    public sealed record FullyBonded : SectionBond;

    public sealed record Within(
        BondedLengths BondedLengths, 
        BondedAt Lower,  
        BondedAt Upper,   
        PrestressedSection LowerTransferSection) : SectionBond;
}
