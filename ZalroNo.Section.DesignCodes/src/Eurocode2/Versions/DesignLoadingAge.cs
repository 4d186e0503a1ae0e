namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

/// <summary>The age at which the design load is first applied.</summary>
public enum DesignLoadingAge
{
    AnyAge,
    AtLeastThreeMonths
}
