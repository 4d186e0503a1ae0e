using System;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The state whose figures the readout reports, as strings a table binds directly.
/// </summary>
public sealed record MomentCurvatureReadout(
    string Kappa,
    string Moment,
    string TangentRigidity,
    string NeutralAxisDepth,
    string CompressedFibreStrain,
    string TensionFibreStrain,
    string ConcreteStress,
    string SteelStress)
{
    public const string NoNeutralAxis = "∞";

    /// <remarks>
    /// <para>
    /// Strains and stresses are given tension-positive; the moment is the one signed about the bending angle.
    /// </para>
    /// </remarks>
    public static MomentCurvatureReadout Of(MomentCurvatureResults results, MomentCurvaturePoint point)
    {
        // This one signed value feeds both the moment and the rigidity columns, so their signs
        // agree.
        UnitsNet.Torque moment = results.SignedMomentAboutTheta(point);

        // Rigidity is the signed moment over curvature, scaled by 1e-6: 150 kN·m at κ = 0.01 gives
        // 150000 / 0.01 / 1e6 = 15. Any κ at or below 1e-12, negatives included, reads 0 instead
        // of dividing by a near-zero curvature.
        return new MomentCurvatureReadout(
            Kappa: point.Kappa.AsTableValue(5),
            Moment: moment.KilonewtonMeters.AsTableValue(1),
            TangentRigidity: (point.Kappa > 1e-12
                ? moment.NewtonMeters / point.Kappa / 1e6
                : 0d).AsTableValue(1),
            NeutralAxisDepth: ZalroNo.Section.Core.Services.UnboundedDepth.IsUnbounded_m(point.DepthNA.Meters) ? NoNeutralAxis : point.DepthNA.Millimeters.AsTableValue(0),
            CompressedFibreStrain: TensionPositive(point.EpsTopFibre).AsPermille(),
            TensionFibreStrain: TensionPositive(point.EpsBottomFibre).AsPermille(),
            ConcreteStress: TensionPositive(point.SigmaTopConcrete.Megapascals).AsStress(),
            SteelStress: TensionPositive(point.SigmaSteelMaxStrained.Megapascals).AsStress());
    }

    /// <summary>
    /// The compressed and the tension face for a moment at the angle <paramref name="theta"/>.
    /// </summary>
    public static (string Compressed, string Tension) Faces(UnitsNet.Angle theta)
    {
        double yMom = Math.Cos(theta.Radians);
        double zMom = Math.Sin(theta.Radians);

        // Top or bottom wins when the cosine part is at least as large, so 45° counts as
        // top/bottom. θ = 0 compresses the top, 180° the bottom, and 90° the left.
        return Math.Abs(yMom) >= Math.Abs(zMom)
            ? yMom is > 0 ? (Compressed: "top", Tension: "bot") : (Compressed: "bot", Tension: "top")
            : zMom > 0 ? (Compressed: "left", Tension: "right") : (Compressed: "right", Tension: "left");
    }

    /// <summary>
    /// The label for one face's fibre strain.
    /// </summary>
    public static string FibreStrainLabel(string face) => $"$\\varepsilon_{{{face}}}$";

    public static string FibreConcreteStressLabel(string face) => $"$\\sigma_{{{face}}}$ concrete";

    /// <remarks>
    /// Turns a compression-positive figure tension-positive, leaving zero as zero.
    /// </remarks>
    private static double TensionPositive(double compressionPositive)
        => compressionPositive == 0 ? 0 : -compressionPositive;
}
