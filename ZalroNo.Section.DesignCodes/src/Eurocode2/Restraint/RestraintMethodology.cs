namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>The method a restraint crack width is worked by.</summary>
public enum RestraintMethodology
{
    En1992_3,
    CiriaC766
}
