using System.Collections.Immutable;
using NetTopologySuite.Geometries;
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Tests;

public class AemmStageStepTests
{
    static CalcExpr Value(double value) => CalcExpr.FromValue(value);

    static StageStepInput Stage(int k, double phi, InheritedStageState inherited) => new(
        k, 3 + k * 25, Value(30000), Value(40), Value(3), new LoadDuration.Sustained(), Value(0.8),
        [.. Enumerable.Repeat(Value(phi), k + 1)], Value(0),
        [Expr.Named(new SymbolDef("\\Delta\\sigma", "pr", true), Expr.Var(new SymbolDef("\\Delta\\sigma", "pr", true), 0, "MPa"),
            UnitConversion.Megapascals).AsCalcValue<Pressure>()],
        0, SustainedMoment.None, inherited);

    [Fact]
    public void A_concentric_prestress_creeps_by_the_age_adjusted_modulus_and_loses_its_stress()
    {
        // A 400 × 500 mm section about the origin with a 1000 mm² Y1860S tendon (Ep = 195 GPa) at its centroid, at 1200 MPa.
        var square = new GeometryFactory().CreatePolygon([new(-0.0158114, -0.0158114), new(0.0158114, -0.0158114),
            new(0.0158114, 0.0158114), new(-0.0158114, 0.0158114), new(-0.0158114, -0.0158114)]);
        var strand = EC2PrestressingSteel.Create(EC2PrestressingSteel.GradeByName("Y1860S"), Pressure.FromMegapascals(1200));
        var step = new AemmStageStep(new StageSection(
            [new ConcreteRegion.SolidPolygon([new(-0.2, -0.25), new(0.2, -0.25), new(0.2, 0.25), new(-0.2, 0.25)])], [],
            [new TendonLayer(new StrandGeometry(new CPGeom(square, strand), strand), new TendonBond.Pretensioned(5))],
            Value(30000), 10));

        var transfer = Assert.IsType<StageStepResult.Solved>(step.Step(Stage(0, 0, new InheritedStageState.NoneAtTransfer()))).State;
        var later = Assert.IsType<StageStepResult.Solved>(step.Step(Stage(1, 2, new InheritedStageState.From(transfer)))).State;

        // Transfer: ε0 = −P/(Ec·Ac + Ep·Ap) = −1.2e6/(30000·199000 + 195000·1000) = −1.94647e-4, σc = Ec·ε0 = −5.8394 MPa.
        Assert.Equal(-1.94647e-4, transfer.Uncracked.Plane.AxialStrain, 9);
        Assert.Equal(-5.8394, transfer.Uncracked.ConcreteStressAt_MPa(0.1), 3);
        // Over φ = 2 (χ = 0.8, E_ref = Ec): E_eff = 30000/2.6 = 11538.5 MPa, free creep φ·σc/Ec = −3.89295e-4, held back
        // by the tendon: Δε = −3.89295e-4·E_eff·Ac/(E_eff·Ac + Ep·Ap) = −3.89295e-4·2.29615e9/2.49115e9 = −3.58822e-4.
        Assert.Equal(-3.58822e-4, later.Uncracked.Plane.Creep.AxialStrain.Value, 9);
        Assert.Equal(0, later.Uncracked.Plane.Creep.Curvature.Value.InverseMeters, 9);
        // The tendon loses Ep·Δε = 69.97 MPa: 1200 − 195000·1.94647e-4 − 69.97 = 1092.07 MPa.
        Assert.Equal(1092.07, later.Uncracked.Tendons[0].Stress.Value.Megapascals, 1);
    }
}
