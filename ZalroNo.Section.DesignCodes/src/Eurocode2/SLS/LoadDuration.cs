namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>The load duration that sets k<sub>t</sub> (EC2 7.3.4(2)).</summary>
public enum LoadDuration
{
    ShortTerm,
    LongTerm
}
