namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>How a member in fire is supported, which picks the EN 1992-1-2 table read.</summary>
public enum SupportCondition
{
    SimplySupported,
    Continuous
}
