namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>The combination of actions a bending check meets, read from which of N, Mx and My are zero.</summary>
public enum BendingRegime
{
    PureBending,
    Eccentric,
    Biaxial,
    AxialOnly,

    // Names the callers in 007 use (issue 13).
    UniaxialMx,
    UniaxialMy,
    ClosedForm,
    Irregular,
    Stabilized,
}
