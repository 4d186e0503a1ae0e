using UnitsNet;
namespace BeamEC2.Core.Result;

/// <summary>
/// The SectionalResult provides the results of an analysis on a section in the beam, in which the maximum and minimum forces and moments are available.
/// </summary>
public readonly struct SectionalResult(Force Vmax, Force Vmin, Torque MmaxPermanent, Torque MminPermanent, Torque MmaxVariable, Torque MminVariable, Angle theta_max, Angle theta_min, Length ymin, Length ymax)
{
    /// <summary>
    /// All ten values are zero, so Mmax and Mmin are zero as well.
    /// </summary>
    public static SectionalResult Empty { get; } = new(default, default, default, default, default, default, default, default, default, default);
    public Force Vmax { get; } = Vmax;
    public Force Vmin { get; } = Vmin;
    /// <summary>
    /// Combined moments are fixed at construction as permanent plus variable, e.g. 40 kNm + 25 kNm
    /// gives 65 kNm; they are not recomputed.
    /// </summary>
    public Torque Mmax { get; } = MmaxPermanent + MmaxVariable;
    public Torque Mmin { get; } = MminPermanent + MminVariable;
    public Torque MmaxPermanent { get; } = MmaxPermanent;
    public Torque MminPermanent { get; } = MminPermanent;
    public Torque MmaxVariable { get; } = MmaxVariable;
    public Torque MminVariable { get; } = MminVariable;
    public Angle Theta_max { get; } = theta_max;
    public Angle Theta_min { get; } = theta_min;
    public Length ymax { get; } = ymax;
    public Length ymin { get; } = ymin;

    /// <summary>
    /// Only shear, combined moments and the y range are printed; the split moments and angles are
    /// left out.
    /// </summary>
    public override string ToString() => $"Vmax: {Vmax}{Environment.NewLine}Vmin: {Vmin}{Environment.NewLine}Mmax: {Mmax}{Environment.NewLine}Mmin: {Mmin}{Environment.NewLine}ymax: {ymax}{Environment.NewLine}ymin: {ymin}";

}
