namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>The sand used with the coarse aggregate.</summary>
public enum AggregateSand
{
    SandFromSameRock,
    SiliceousSand
}
