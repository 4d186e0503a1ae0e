namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>The combination of actions a bending check meets, read from which of N, Mx and My are zero.</summary>
public enum BendingRegime
{
    PureBending,
    Eccentric,
    Biaxial,
    AxialOnly,

    // Regimes ZalroNo.Section.Core's readings name; the engine gives none of them.
    UniaxialMx,
    UniaxialMy,
    ClosedForm,
    Irregular,
    Stabilized,
}
