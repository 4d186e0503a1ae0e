namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The member type whose crack control the national annex prescribes: none, or bonded prestressing tendons.</summary>
public enum CrackWidthMemberType
{
    None,
    PrestressedBondedTendons
}
