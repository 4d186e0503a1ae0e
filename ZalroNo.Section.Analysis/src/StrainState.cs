using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public record StrainState
{
    public required double StrainAtReferenceAxis
    {
        get;
        init;
    }

    public required double Curvature
    {
        get;
        init;
    }

    public required Point ReferencePoint
    {
        get;
        init;
    }

    // Upwards is negative strain
    public double GetStrainAtPoint(Length y)
    {
        // This is not independant stress, only a function of kappa and zero stress point
        var relativeYPosition = y - ReferencePoint.Y;

        // Example: a reference strain of 0.001, a curvature of 0.002 per metre and a point 0.5 m
        // above the reference give 0.001 − 0.5 × 0.002 = 0.
        return StrainAtReferenceAxis - (relativeYPosition.Meters * Curvature);
    }
}
