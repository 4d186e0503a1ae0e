namespace ZalroNo.Section.DesignCodes;

/// <summary>A check whose evaluated combination the user can override.</summary>
public enum OverridableCheck
{
    CrackWidth,
    Decompression,
    MinReinforcementCrackControl
}
