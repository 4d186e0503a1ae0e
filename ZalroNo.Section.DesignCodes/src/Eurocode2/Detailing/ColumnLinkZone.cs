namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>Where along a column its links are read (EC2 9.5.3(4)); Uncharted when the input does not say.</summary>
public enum ColumnLinkZone
{
    Uncharted,
    ClearOfBoth,
    NearBeamOrSlab,
    AtLap
}
