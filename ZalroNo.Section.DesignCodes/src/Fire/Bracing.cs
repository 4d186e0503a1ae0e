namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>Whether a column in fire is braced.</summary>
public enum Bracing
{
    Braced,
    Unbraced
}
