/*
 * Holds the concrete strengths, web width, axial force and concrete area for a shear check as
 * UnitsNet quantities, and exposes each as a plain double in MPa, mm, N or mm² for formula code.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

public record ShearParameters(
    Pressure Fck,
    Pressure Fcd,
    Length Bw,
    Force NEd,
    Area Ac
)
{
    public static ShearParameters Create(
        Pressure fck,
        Pressure fcd,
        Length bw,
        Force nEd,
        Area ac) =>
        new(fck, fcd, bw, nEd, ac);

    public static ShearParameters ForRectangular(
        Pressure fck,
        Pressure fcd,
        Length b,
        Length h)
    {
        // Gross area is b times h converted to mm², e.g. 300 mm by 500 mm gives 150000 mm².
        Area ac = Area.FromSquareMillimeters(b.Millimeters * h.Millimeters);
        // The full width b becomes Bw and NEd is set to zero, so the section carries no axial
        // force.
        return new ShearParameters(fck, fcd, b, Force.Zero, ac);
    }

    public double Fck_MPa => Fck.Megapascals;

    public double Fcd_MPa => Fcd.Megapascals;

    public double Bw_mm => Bw.Millimeters;

    public double NEd_N => NEd.Newtons;

    public double Ac_mm2 => Ac.SquareMillimeters;
}
