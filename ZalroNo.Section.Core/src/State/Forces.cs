/*
 * Immutable bundle of six force components implementing IForceComponents; Zero is the default
 * instance, with every component 0.
 */
namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.DesignCodes.Loads;

public readonly record struct Forces(double N_kN, double Mx_kNm, double My_kNm, double Vx_kN, double Vy_kN, double T_kNm) : IForceComponents
{
    /// <summary>
    /// These redeclare the positional values as init properties, while T_kNm keeps the generated
    /// one.
    /// </summary>
    public double N_kN { get; init; } = N_kN;

    public double Mx_kNm { get; init; } = Mx_kNm;

    public double My_kNm { get; init; } = My_kNm;

    public double Vx_kN { get; init; } = Vx_kN;

    public double Vy_kN { get; init; } = Vy_kN;

    public static Forces Zero => default;
}
