using System;
using ZalroNo.Section.DomainObjects.Section;

#nullable enable
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Linear about the centroid level, e.g. 2 MPa, 0.01 MPa/mm, centroid 100 mm gives 4 MPa at level
/// 300.
/// </summary>
internal sealed record LevelStressLine(double AtCentroidMPa, double GradientMPaPerMm, double CentroidLevelMm)
{
    /// <summary>Stress at a level.</summary>
    public double At(double levelMm) => this.AtCentroidMPa + this.GradientMPaPerMm * (levelMm - this.CentroidLevelMm);
}

/// <summary>
/// A stress that varies linearly along the across coordinate and is zero at the centroid across coordinate.
/// </summary>
internal sealed record AcrossStressGradient(double GradientMPaPerMm, double CentroidAcrossMm)
{
    /// <summary>Stress along the across coordinate.</summary>
    public double At(double acrossMm) => this.GradientMPaPerMm * (acrossMm - this.CentroidAcrossMm);
}

/// <summary>
/// A duct counts only if the level lies strictly inside it: diameter 40 at centre 100 covers levels
/// 80–120, edges excluded. No centres gives 0.
/// </summary>
internal sealed record LevelDucts(DuctConfig Config, double[] CentresMm, double DiameterMm)
{
    /// <summary>A level's sum diameter of ducts.</summary>
    public double SumDiameterAt(double levelMm)
    {
        var count = 0;
        foreach( var centreMm in this.CentresMm )
            if( Math.Abs(centreMm - levelMm) < (this.DiameterMm / 2.0) )
                count++;
        return count * this.DiameterMm;
    }
}
