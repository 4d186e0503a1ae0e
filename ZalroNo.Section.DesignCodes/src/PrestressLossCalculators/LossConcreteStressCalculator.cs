namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

/// <summary>
/// Linear-elastic gross-section concrete-stress model feeding the shortening and creep losses —
/// their input, not an Eurocode formula.
/// </summary>
public static class LossConcreteStressCalculator
{
    /// <summary>
    /// The concrete fibre stress at a point's level, from the gross-section properties under the
    /// tendon forces together with the external axial force and the biaxial external moments.
    /// </summary>
    public static Pressure ConcreteStressAtLevel(
        PrestressLossBasis basis, IEnumerable<TendonStressPoint> tendons,
        Length levelX, Length levelY, Force externalAxial,
        Torque externalMomentX, Torque externalMomentY)
    {
        double A = basis.GrossArea.SquareMeters;
        double Ix = basis.GrossSecondMoment.MetersToTheFourth;
        double Iy = basis.GrossSecondMomentYY.MetersToTheFourth;
        double Ixy = basis.GrossProductMoment.MetersToTheFourth;
        double x0 = basis.GrossReferenceX.Meters;
        double y0 = basis.GrossReferenceY.Meters;

        double strandAxial = 0, strandMomentX = 0, strandMomentY = 0;
        // With no tendons, the result comes from the external actions alone.
        foreach (var (Area, X, Y, Stress) in tendons)
        {
            // Tendon force is stress times area. Example: 1300 MPa on 140 mm² gives 182 kN.
            double f = Stress.Pascals * Area.SquareMeters;
            strandAxial += f;
            // The moment about X takes the Y lever arm from the reference point, and the moment
            // about Y takes the X lever arm.
            strandMomentX += f * (Y.Meters - y0);
            strandMomentY += f * (X.Meters - x0);
        }
        // ey holds the X offset of the level and ex the Y offset. The formula below relies on that
        // pairing.
        double ey = levelX.Meters - x0;
        double ex = levelY.Meters - y0;

        // Tendon force and external axial force enter with opposite signs, so a positive external
        // axial force lowers what the tendons raise.
        double NX = -externalAxial.Newtons + strandAxial;
        double MX = externalMomentX.NewtonMeters + strandMomentX;
        double MY = externalMomentY.NewtonMeters + strandMomentY;
        double denom = Ix * Iy - Ixy * Ixy;

        // Biaxial bending with the product moment. With Ixy = 0 it reduces to N/A + MX·ex/Ix +
        // MY·ey/Iy. A zero denominator (Ix·Iy = Ixy²) gives a non-finite stress.
        return (NX / A + (MX * (Iy * ex - Ixy * ey) + MY * (Ix * ey - Ixy * ex)) / denom).Pascals();
    }

    /// <summary>
    /// The fibre stress at the strand centroid, with the whole tendon area lumped there and the
    /// external moment acting about X only.
    /// </summary>
    public static Pressure ConcreteStressAtTendon(
        PrestressLossBasis basis, Pressure strandStress,
        Force externalAxial, Torque externalMomentX) =>
        ConcreteStressAtLevel(basis,
            new[] { new TendonStressPoint(basis.TendonArea,
                basis.StrandCentroidX, basis.StrandCentroidY, strandStress) },
            basis.StrandCentroidX, basis.StrandCentroidY,
            externalAxial, externalMomentX, Torque.Zero);
}
