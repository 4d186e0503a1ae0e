/*
 * Looks up a minimum durability cover for prestressing steel from a fixed table keyed by exposure
 * class and structural class, without using the per-exposure-class rule objects. XC2 and XC3, XD1
 * and XS1, XD2 and XS2, and XD3 and XS3 each share one row. From XC2/XC3 down, every row rises by
 * 5 mm per structural class from S1 to S6.
 */
using static UnitsNet.Units.LengthUnit;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability;

/// <summary>
/// Only the X0 row gives the same values as StructuralClassCoverTable. Every other row is higher,
/// by 5 to 10 mm in XC1 and by 10 mm from XC2/XC3 down; for example, XC2 with S1 gives 20 mm here
/// and 10 mm there.
/// </summary>
public static class PrestressingSteelCoverTable
{
    /// <summary>
    /// The outer switch picks the row by exposure class, and the inner switch picks the column by
    /// structural class. For example, XC4 with S3 gives 35 mm. An exposure or structural class
    /// without an arm throws ArgumentOutOfRangeException naming the parameter that failed.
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
                StructuralClass.S1 => Mm(15),
                StructuralClass.S2 => Mm(15),
                StructuralClass.S3 => Mm(20),
                StructuralClass.S4 => Mm(25),
                StructuralClass.S5 => Mm(30),
                StructuralClass.S6 => Mm(35),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XC2 or ExposureClass.XC3 => sc switch
            {
                StructuralClass.S1 => Mm(20),
                StructuralClass.S2 => Mm(25),
                StructuralClass.S3 => Mm(30),
                StructuralClass.S4 => Mm(35),
                StructuralClass.S5 => Mm(40),
                StructuralClass.S6 => Mm(45),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XC4 => sc switch
            {
                StructuralClass.S1 => Mm(25),
                StructuralClass.S2 => Mm(30),
                StructuralClass.S3 => Mm(35),
                StructuralClass.S4 => Mm(40),
                StructuralClass.S5 => Mm(45),
                StructuralClass.S6 => Mm(50),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD1 or ExposureClass.XS1 => sc switch
            {
                StructuralClass.S1 => Mm(30),
                StructuralClass.S2 => Mm(35),
                StructuralClass.S3 => Mm(40),
                StructuralClass.S4 => Mm(45),
                StructuralClass.S5 => Mm(50),
                StructuralClass.S6 => Mm(55),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD2 or ExposureClass.XS2 => sc switch
            {
                StructuralClass.S1 => Mm(35),
                StructuralClass.S2 => Mm(40),
                StructuralClass.S3 => Mm(45),
                StructuralClass.S4 => Mm(50),
                StructuralClass.S5 => Mm(55),
                StructuralClass.S6 => Mm(60),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            ExposureClass.XD3 or ExposureClass.XS3 => sc switch
            {
                StructuralClass.S1 => Mm(40),
                StructuralClass.S2 => Mm(45),
                StructuralClass.S3 => Mm(50),
                StructuralClass.S4 => Mm(55),
                StructuralClass.S5 => Mm(60),
                StructuralClass.S6 => Mm(65),
                _ => throw new ArgumentOutOfRangeException(nameof(sc))
            },

            _ => throw new ArgumentOutOfRangeException(nameof(ec))
        };

    /// <summary>
    /// Wraps a millimetre count in a UnitsNet Length so each table cell reads as a plain number.
    /// </summary>
    private static Length Mm(double mm) => new(mm,Millimeter);
}
