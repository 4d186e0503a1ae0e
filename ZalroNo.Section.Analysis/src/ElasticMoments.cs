using System.Collections.Generic;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using static ZalroNo.Section.NumericExtensions.UnitsNetExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Elastic section moments about the global origin, each scaled by an elastic modulus:
/// <paramref name="EA"/>, <paramref name="EQ_x"/>, <paramref name="EQ_y"/>,
/// <paramref name="EI_xx"/>, <paramref name="EI_yy"/>, <paramref name="EI_xy"/>. The additive
/// quantity summed geometry by geometry.
/// </summary>
internal readonly record struct ElasticMoments(double EA, double EQ_x, double EQ_y, double EI_xx, double EI_yy, double EI_xy)
{
    /// <summary>
    /// Adding component by component is valid only because every term is about the same global
    /// origin.
    /// </summary>
    public static ElasticMoments operator +(ElasticMoments left, ElasticMoments right)
        => new(left.EA + right.EA, left.EQ_x + right.EQ_x, left.EQ_y + right.EQ_y, left.EI_xx + right.EI_xx, left.EI_yy + right.EI_yy, left.EI_xy + right.EI_xy);

    /// <summary>Elastic moments of a single geometry about the global origin.</summary>
    public static ElasticMoments Of(CPGeom geometry)
    {
        // The calculator works on a collection, so the single geometry is wrapped in a one-element
        // array.
        CPGeom[] geometries = [geometry];
        var (ea, eq_x, eq_y) = SectionPropertyCalculator.CalculateElasticFirstMoments(geometries);
        var (ei_xx, ei_yy, ei_xy) = SectionPropertyCalculator.CalculateElasticGlobalSecondMoments(geometries);

        return new ElasticMoments(ea, eq_x, eq_y, ei_xx, ei_yy, ei_xy);
    }

    /// <summary>Sums the elastic moments of several geometries.</summary>
    public static ElasticMoments Sum(IEnumerable<CPGeom> geometries)
    {
        // With no geometries, every component of the result is zero.
        var sum = new ElasticMoments();
        foreach (var geometry in geometries)
        {
            sum += Of(geometry);
        }

        return sum;
    }

    /// <summary>Scales local moments taken about <paramref name="x_ref"/>, <paramref name="y_ref"/> by a single elastic modulus, about the global origin.</summary>
    /// <param name="x_ref">x-coordinate reference, in meters.</param>
    /// <param name="y_ref">y-coordinate reference, in meters.</param>
    public static ElasticMoments Of(PolygonSecondMoments.LocalMoments local, double E, double x_ref, double y_ref)
    {
        var (q_x, q_y) = local.FirstMomentsAboutOrigin(x_ref, y_ref);
        var (i_xx, i_yy, i_xy) = local.SecondMomentsAboutOrigin(x_ref, y_ref);

        // Each local quantity is multiplied by the single modulus. For example, an area of 0.2 m²
        // with E = 30e9 Pa gives EA = 6e9 N.
        return new ElasticMoments(local.A * E, q_x * E, q_y * E, E * i_xx, E * i_yy, E * i_xy);
    }

    /// <summary>Transfers the moments to the elastic centroid.</summary>
    /// <returns>A <see cref="StiffnessTensor"/> about the elastic centroid.</returns>
    public StiffnessTensor ToTensor()
    {
        // EQ_y comes first on purpose: x̄ = EQ_y/EA and ȳ = EQ_x/EA. For example, EQ_y = 3 and EA
        // = 6 give x̄ = 0.5.
        var (centroidX, centroidY) = SectionPropertyCalculator.CalculateCentroid(EQ_y, EQ_x, EA);
        var (Ixx, Iyy, Ixy) = SectionPropertyCalculator.TransferToCentroidal(EI_xx, EI_yy, EI_xy, EQ_x, EQ_y, EA);
        return new StiffnessTensor(EA.Newtons(), new Point(centroidX, centroidY), Ixx, Iyy, Ixy);
    }
}
