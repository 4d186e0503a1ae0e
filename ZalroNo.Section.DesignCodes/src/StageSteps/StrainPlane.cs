using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>The `ε = ε0 − y·φ` plane, its two rungs carried as gradient expressions
/// [STAGE-STEEL-HOLDER-2]: instants here, the strain contribution of a long-term step there.</summary>
/// <param name="AxialStrain">The plane's centroid strain `ε0`.</param>
/// <param name="Curvature">The plane's curvature `φ` in 1/m.</param>
public sealed record StrainPlane(
    CalcExpr AxialStrain,
    CalcValue<ReciprocalLength> Curvature);

/// <summary>A strain plane carried by its losses, each rung its own partial [param] — the
/// pretensioning's elastic shortening, and nothing else until a later step takes losses of
/// its own. Carried in equivalent steel, so the strain it owns is minus the stress
/// `(Ep − Ec0,28)·εp` evaluated over the modulus [eq. 2-1].</summary>
/// <param name="Elastic">The transfer's elastic plane — the plane the loss rungs vary from.</param>
/// <param name="Creep">The long-term step's creep plane [REF-2103 p.1], the strain contribution
/// of its four integrals [eq. 4-1] — the prestress that act response carries carries it, while
/// the concrete it loses the load to and the rebar flexural mirror read them off the concrete
/// stress. The elastic rung is its basis-ratio invert [REF-2103 p.3 eq. 3-6].</param>
/// <param name="Shrinkage">The drying-shrinkage plane [loss 2.3], the strain contribution of a
/// step's rung `εcs(Da,t) − εcs(Da,ti)`.</param>
/// <param name="Relaxation">The rebar relaxation plane [loss 2.6], the strain contribution of a
/// step's take `ΔP = A·f·r` carried through its rebar's own modulus (creep/eq. 4-4).</param>
public sealed record StrainPlaneByPart(
    StrainPlane Elastic,
    StrainPlane Creep,
    StrainPlane Shrinkage,
    StrainPlane Relaxation)
{
    /// <summary>The plane's axial strains summed — the elastic shortening, the creep [REF-2103
    /// p.1], the shrinkage [loss 2.3], and the relaxation [loss 2.6] planes together, each
    /// evaluated to its value.</summary>
    public double AxialStrain =>
        Elastic.AxialStrain.Value + Creep.AxialStrain.Value + Shrinkage.AxialStrain.Value +
        Relaxation.AxialStrain.Value;

    /// <summary>The plane's curvatures summed in 1/m — the elastic, the creep [REF-2103 p.1],
    /// the shrinkage [loss 2.3] and the relaxation [loss 2.6] curvatures together.</summary>
    public double Curvature_perM =>
        Elastic.Curvature.Value.InverseMeters + Creep.Curvature.Value.InverseMeters +
        Shrinkage.Curvature.Value.InverseMeters + Relaxation.Curvature.Value.InverseMeters;

    /// <summary>The evaluated strain at a height — axial minus `y` times the curvature.</summary>
    public double StrainAt(double y_m) => AxialStrain - y_m * Curvature_perM;
}
