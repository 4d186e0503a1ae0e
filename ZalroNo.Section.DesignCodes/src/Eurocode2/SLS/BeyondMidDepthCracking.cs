namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>How a face whose crack would have to reach beyond mid-depth is read.</summary>
public enum BeyondMidDepthCracking
{
    DeterminedNotPossible,
    AlwaysCracked
}
