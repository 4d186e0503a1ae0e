using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// One cross-section in the working (serviceability) state, in a solvable shape: a strain plane
/// (centroid strain <c>Epsilon0</c>, curvatures <c>KappaX</c>/<c>KappaY</c>) about a reference point plus
/// the neutral axis depth — from which every stress follows. Compression-negative, throughout.
/// </summary>
public sealed record WorkingState(
    WorkingStrainPlane Plane,
    Angle Theta,
    Length DepthNA,
    double StrainAtExtremeCompressionFibre,
    double StrainAtFarFibre,
    WorkingStateResultant Compression,
    WorkingStateResultant Tension,
    IReadOnlyList<WorkingReinforcementState> Reinforcement,
    bool StressBlockReplacedByParabola)
{
    /// <summary>The reinforcement carrying tension (stress > 0).</summary>
    public IReadOnlyList<WorkingReinforcementState> InTension => Reinforcement.Where(r => r.Stress > Pressure.Zero).ToArray();
}

/// <summary>A strain plane as its three coefficients: the centroid strain and the two curvatures.</summary>
public sealed record WorkingStrainPlane(double Epsilon0, double KappaX, double KappaY, Point Reference)
{
    /// <summary>
    /// The strain at a cross-section at a chosen point. Formula reads:
    /// ε(x, y) = ε₀ + κ_X·(y - y₀) + κ_Y·(x - x₀)
    /// where (x₀, y₀) is the reference point.
    /// </summary>
    public double StrainAt(Point point) => Epsilon0 + KappaX * (point.Y - Reference.Y).Meters + KappaY * (point.X - Reference.X).Meters;
}

/// <summary>One side of the section: a compression-negative <c>Force</c> and its working-plane <c>Position</c>.</summary>
public sealed record WorkingStateResultant(Force Force, Point Position);

/// <summary>
/// One reinforcement piece in the working state. <c>Area</c> is the steel area; <c>Strain</c> is signed (tension +) and
/// <c>Stress</c> is compression-negative and scalar for each piece.
/// </summary>
public sealed record WorkingReinforcementState(Point Centroid, Area Area, double Strain, Pressure Stress);
