namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The level a crack width is read at: the tension surface or the reinforcement.</summary>
public enum CrackWidthStrainLevel
{
    TensionSurface,
    Reinforcement
}
