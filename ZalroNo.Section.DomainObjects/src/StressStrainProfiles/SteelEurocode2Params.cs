using UnitsNet;


namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// The inputs behind the reinforcing steel of the code: the characteristic yield strength,
/// its partial factor and the elastic modulus, hence the design yield strength.
/// </summary>
/// <param name="F_yk">The characteristic yield strength.</param>
/// <param name="GammaS">The partial factor of the steel.</param>
/// <param name="E_s">The elastic modulus of the steel.</param>
/// <param name="F_sck">The characteristic strength of the positive branch.</param>
public sealed record SteelEurocode2Params(
    Pressure F_yk,
    double GammaS,
    Pressure E_s,
    Pressure F_sck)
{
    /// <summary>The design yield strength, f_yk / γ_S.</summary>
    public Pressure F_yd => F_yk / GammaS;


    /// <summary>The design strength of the positive branch, f_sck / γ_S.</summary>
    public Pressure F_scd => F_sck / GammaS;
}
