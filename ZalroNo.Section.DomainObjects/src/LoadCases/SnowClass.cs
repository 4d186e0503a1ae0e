namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The snow load classes distinguished for the characteristic value of a snow load.
/// </summary>
public enum SnowClass
{
    /// <summary>Snow load class above 1000 m.</summary>
    SnowAbove1000m = 0,

    /// <summary>Snow load class below 1000 m.</summary>
    SnowBelow1000m = 1,

    /// <summary>Nordic snow load class.</summary>
    SnowNordic = 2,

    /// <summary>Snow load zone 1.</summary>
    SnowZone1 = 3,

    /// <summary>Snow load zone 2.</summary>
    SnowZone2 = 4,

    /// <summary>Snow load zone 3 and above.</summary>
    SnowZone3Plus = 5
}
