namespace ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;

/// <summary>How the bars at a member end are anchored.</summary>
public enum EndBarAnchorage
{
    Straight,
    LoopOrWelded
}
