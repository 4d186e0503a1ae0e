/*
 * Tags that a model reports or selects: the cracking-stress form, and the crack-width table
 * column.
 */
namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public enum CrackingStressForm
{
    Fctm,
    Fctk005OverZeta
}

public enum CrackWidthColumn
{
    ReinforcedOrUnbonded,
    BondedTendons
}
