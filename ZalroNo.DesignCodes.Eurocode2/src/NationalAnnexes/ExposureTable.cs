/*
 * Holds one required value of type T for each of the eleven exposure classes X0 to XS3, so an
 * initializer must set all eleven, though T may be a nullable type whose entries are null; For
 * returns the value for a given class.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>One value per exposure class; only the classes a code books are populated, the rest stay null.</summary>
public sealed record ExposureTable<T>
{
    public required T X0 { get; init; }

    public required T XC1 { get; init; }

    public required T XC2 { get; init; }

    public required T XC3 { get; init; }

    public required T XC4 { get; init; }

    public required T XD1 { get; init; }

    public required T XD2 { get; init; }

    public required T XD3 { get; init; }

    public required T XS1 { get; init; }

    public required T XS2 { get; init; }

    public required T XS3 { get; init; }

    /// <summary>
    /// A value outside the eleven listed arms, such as a cast integer, makes this switch expression
    /// throw SwitchExpressionException.
    /// </summary>
    public T For(ExposureClass ec) => ec switch
    {
        ExposureClass.X0 => X0,
        ExposureClass.XC1 => XC1,
        ExposureClass.XC2 => XC2,
        ExposureClass.XC3 => XC3,
        ExposureClass.XC4 => XC4,
        ExposureClass.XD1 => XD1,
        ExposureClass.XD2 => XD2,
        ExposureClass.XD3 => XD3,
        ExposureClass.XS1 => XS1,
        ExposureClass.XS2 => XS2,
        ExposureClass.XS3 => XS3
    };
}
