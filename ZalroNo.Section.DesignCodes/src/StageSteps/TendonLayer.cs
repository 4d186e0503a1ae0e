using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>One sweep of tendon strand on the tendon axis 3.1. The geometry is the steel's
/// own — <see cref="Strand"/> is the analysis-layer <see cref="StrandGeometry"/>, so its
/// centroid, area, and material are read back out of the same section steel so the strand
/// drawn into the steel [STEEL1] and the section the strain compatibility sees cannot drift
/// apart. The prestress stress is the strand material's own
/// <see cref="StrandGeometry.Material"/> `PrestressStress`, and the elastic modulus is the
/// material's.</summary>
/// <param name="Strand">The strand-layer geometry drawn in the steel [STEEL1] — its
/// centroid, area, and material are read back out through the accessors below.</param>
/// <param name="Bond">How this tendon bonds with the concrete, or why it does not.</param>
public sealed record TendonLayer(StrandGeometry Strand, TendonBond Bond)
{
    /// <summary>The height of the strand's centroid in metres.</summary>
    public double Y_m => Strand.Centroid.Y.Meters;

    /// <summary>The strand area in square metres.</summary>
    public double Area_m2 => Strand.Area.SquareMeters;

    /// <summary>The strand material's elastic modulus in megapascals.</summary>
    public double Ep_MPa => Strand.Material.ElasticModulus.Megapascals;

    /// <summary>The stress the prestress jacks in — the strand material's own
    /// <see cref="StrandGeometry.Material"/> `PrestressStress`, before any loss.</summary>
    public double InitialStress_MPa => Strand.Material.PrestressStress.Megapascals;

    /// <summary>The stress the tendon carries into the section at transfer, before the elastic
    /// shortening: <see cref="InitialStress_MPa"/> as a named expression.</summary>
    public CalcValue<UnitsNet.Pressure> Stress => Expr.Named(
        new SymbolDef("\\sigma", "p,i", true),
        Expr.Var(new SymbolDef("\\sigma", "p,i", true), InitialStress_MPa, "MPa") with { Label = "tendon stress before transfer" },
        UnitConversion.Megapascals).AsCalcValue<UnitsNet.Pressure>();

    /// <summary>The heat-curing loss the tendon lost at its stage-1 change `Δσ_tts` [eq. 5.16]
    /// — the contribution of the thermal interval to Table 5.5's `Δσ_p,tts` [clause 5.9.3.2.2].</summary>
    public StepExpr HeatCuringLoss { get; init; }
}
