/*
 * Looks up a minimum durability cover from a fixed table keyed by exposure class and structural
 * class, without using the per-exposure-class rule objects. Exposure classes are grouped in the
 * same pairs as in PrestressingSteelCoverTable. Each value here is at or below the matching cell
 * there.
 */
using static UnitsNet.Units.LengthUnit;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability;

/// <summary>
/// In X0, S1 to S4 share 10 mm, and in XC1, S1 to S3 share 10 mm. Every row rises by 5 mm per class
/// above its shared values. From XC2/XC3 onward, each row starts 5 mm above the row before at S1,
/// going from 10 mm for XC2/XC3 up to 30 mm for XD3/XS3.
/// </summary>
public static class StructuralClassCoverTable
{
    /// <summary>
    /// The outer switch selects the exposure row, and the inner switch selects the structural-class
    /// column. So XD2 with S4 gives 40 mm, and XC1 with S6 gives 25 mm, 10 mm below XC2/XC3 at S6.
    /// A value without an arm in either switch throws ArgumentOutOfRangeException naming that
    /// parameter.
    /// </summary>
    public static Length GetMinimumCoverDurability(
        ExposureClass ec,
        StructuralClass sc) =>
        ec switch
        {
            ExposureClass.X0 => sc switch
            {
                StructuralClass.S1 or StructuralClass.S2 or
                StructuralClass.S3 or StructuralClass.S4 => Mm(10),
                StructuralClass.S5 => Mm(15),
                StructuralClass.S6 => Mm(20),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XC1 => sc switch
            {
                StructuralClass.S1 or StructuralClass.S2 or
                StructuralClass.S3 => Mm(10),
                StructuralClass.S4 => Mm(15),
                StructuralClass.S5 => Mm(20),
                StructuralClass.S6 => Mm(25),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XC2 or ExposureClass.XC3 => sc switch
            {
                StructuralClass.S1 => Mm(10),
                StructuralClass.S2 => Mm(15),
                StructuralClass.S3 => Mm(20),
                StructuralClass.S4 => Mm(25),
                StructuralClass.S5 => Mm(30),
                StructuralClass.S6 => Mm(35),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XC4 => sc switch
            {
                StructuralClass.S1 => Mm(15),
                StructuralClass.S2 => Mm(20),
                StructuralClass.S3 => Mm(25),
                StructuralClass.S4 => Mm(30),
                StructuralClass.S5 => Mm(35),
                StructuralClass.S6 => Mm(40),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD1 or ExposureClass.XS1 => sc switch
            {
                StructuralClass.S1 => Mm(20),
                StructuralClass.S2 => Mm(25),
                StructuralClass.S3 => Mm(30),
                StructuralClass.S4 => Mm(35),
                StructuralClass.S5 => Mm(40),
                StructuralClass.S6 => Mm(45),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD2 or ExposureClass.XS2 => sc switch
            {
                StructuralClass.S1 => Mm(25),
                StructuralClass.S2 => Mm(30),
                StructuralClass.S3 => Mm(35),
                StructuralClass.S4 => Mm(40),
                StructuralClass.S5 => Mm(45),
                StructuralClass.S6 => Mm(50),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD3 or ExposureClass.XS3 => sc switch
            {
                StructuralClass.S1 => Mm(30),
                StructuralClass.S2 => Mm(35),
                StructuralClass.S3 => Mm(40),
                StructuralClass.S4 => Mm(45),
                StructuralClass.S5 => Mm(50),
                StructuralClass.S6 => Mm(55),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            _ => throw new ArgumentOutOfRangeException(nameof(ec))
        };

    /// <summary>
    /// Wraps a millimetre count in a UnitsNet Length so each table cell reads as a plain number.
    /// </summary>
    private static Length Mm(double mm) => new(mm,Millimeter);
}
