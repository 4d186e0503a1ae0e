/*
 * Holds the shear coefficients α_cw and ν1, given directly or derived from concrete strengths and
 * mean axial stress.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

public record EC2DesignParameters(double AlphaCw, double Nu1)
{
    /// <summary>
    /// Throws ArgumentException when sigma_cp is not less than f_cd, because AlphaCw rejects ratios
    /// of 1 or more.
    /// </summary>
    public EC2DesignParameters(Pressure f_ck, Pressure f_cd, Pressure sigma_cp) : this(
        AlphaCw: EC2Formulas.AlphaCw(sigma_cp, f_cd),
        Nu1: EC2Formulas.Nu1(f_ck))
    {
    }
}
