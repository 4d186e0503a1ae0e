/*
 * Six action components, forces in kN and moments in kNm, read-only.
 */
namespace ZalroNo.Section.DesignCodes.Loads;

public interface IForceComponents
{
    double N_kN { get; }
    double Mx_kNm { get; }
    double My_kNm { get; }
    double Vx_kN { get; }
    double Vy_kN { get; }
    double T_kNm { get; }
}
