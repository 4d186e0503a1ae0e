/*
 * Turns a chain's accumulated strain planes, tendon and rebar stresses and increments into a
 * ChainState, together with its deformation at the start and end of the stage. ToState calls
 * Deformation, which calls StartInstant, so both instants are built from the same index k and
 * centroid depth. At each instant, curvature is split by cause. The prestress share is what is
 * left of the elastic and relaxation curvature once the load curvatures are taken off.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using System;
using System.Collections.Immutable;
using System.Linq;
using ReciprocalLength = UnitsNet.ReciprocalLength;

namespace ZalroNo.Section.DesignCodes.StageSteps;

public sealed partial class AemmStageStep
{
    private sealed partial class Chain
    {
        /// <summary>
        /// Fails with InvalidOperationException as soon as any plane part or the post-step tendon
        /// stresses are unset, so it must only be called after the chain has been fully run.
        /// </summary>
        public ChainState ToState(StageSection section, int k, double centroid_m)
        {
            var elastic = Plane?.Elastic ?? throw new InvalidOperationException("A chain state needs its elastic plane.");
            var end = new StrainPlaneByPart(
                elastic,
                Plane.Creep ?? throw new InvalidOperationException("A chain state needs its creep plane."),
                Plane.Shrinkage ?? throw new InvalidOperationException("A chain state needs its shrinkage plane."),
                Plane.Relaxation ?? throw new InvalidOperationException("A chain state needs its relaxation plane."));
            // Tendon stresses are matched to section.Tendons by position, so both lists must have
            // the same order and length. The opening arrays are cloned so the returned state does
            // not change when the chain goes on writing to them.
            return new ChainState(
                end,
                [.. (TendonsAtStart ?? throw new InvalidOperationException("A chain state needs its tendons after the sudden step."))
                    .Select((stress, index) => new TendonLayerState(stress, section.Tendons[index].Bond))],
                [.. Tendons.Select((stress, index) => new TendonLayerState(stress, section.Tendons[index].Bond))],
                [.. Rebar],
                RebarAtStart,
                [.. LaterRebar.Select(layers => layers.ToImmutableArray())],
                LaterRebarAtStart,
                [.. Increments],
                (double[])OpeningValues.Clone(),
                (double[])OpeningSlopes.Clone(),
                CrackedConcretes,
                Differential,
                Deformation(end, k, centroid_m));
        }

        /// <summary>
        /// Describes the section just after the sudden step. Causes that were never set become
        /// named zero curvatures, so every term still shows up in the output.
        /// </summary>
        public SectionDeformation StartInstant(int k, double centroid_m)
        {
            var atStart = AtStart ?? throw new InvalidOperationException("A chain state needs its strain plane after the sudden step.");
            var tag = Kind.Tag;
            var curvature = new CurvatureByCause(
                Prestress(new SymbolDef("\\kappa", "P" + tag, true).Indexed(k), atStart.Elastic, atStart.Relaxation),
                SelfWeight ?? Zero(new SymbolDef("\\kappa", "sw" + tag, true).Indexed(k)),
                AddedLoads ?? Zero(new SymbolDef("\\kappa", "add" + tag, true).Indexed(k)),
                atStart.Creep?.Curvature ?? Zero(new SymbolDef("\\kappa", "cr" + tag, true)),
                atStart.Shrinkage?.Curvature ?? Zero(new SymbolDef("\\kappa", "cs" + tag, true)))
            {
                Topping = Topping,
            };
            // The strain at the slab centroid is only worked out for composite sections; otherwise
            // it stays null.
            CalcExpr? slabCentroidStrain = HasComposite
                ? SlabCentroidStrain([atStart.Elastic, atStart.Creep, atStart.Shrinkage, atStart.Relaxation], centroid_m, k)
                : null;
            return new SectionDeformation(SplitDifferential(curvature, DifferentialAtStart, HasComposite, k), atStart.StrainAt(centroid_m))
            {
                StrainAtSlabCentroid = slabCentroidStrain,
            };
        }

        /// <summary>
        /// Builds a named constant of 0 per metre, which stands in for a curvature cause that is
        /// absent.
        /// </summary>
        private static CalcValue<ReciprocalLength> Zero(SymbolDef symbol) =>
            Expr.Named(symbol, new Const(0d, null), UnitConversion.PerMetre).AsCalcValue<ReciprocalLength>();

        /// <summary>
        /// The prestress curvature is the elastic curvature plus any relaxation curvature, minus
        /// the self-weight, topping and added-load curvatures that are set. For example, 0.004 +
        /// (−0.0002) − (−0.001) = 0.0048 per metre.
        /// </summary>
        private CalcValue<ReciprocalLength> Prestress(SymbolDef symbol, StrainPlane elastic, StrainPlane? relaxation)
        {
            Expr expr;
            if (relaxation is not null)
                expr = elastic.Curvature.Expr + relaxation.Curvature.Expr;
            else
                expr = elastic.Curvature.Expr;

            if (SelfWeight is { } selfWeight)
                expr -= selfWeight.Expr;
            if (Topping is { } topping)
                expr -= topping.Expr;
            if (AddedLoads is { } addedLoads)
                expr -= addedLoads.Expr;

            return Expr.Step(symbol, expr, PrestressCurvature, UnitConversion.PerMetre).AsCalcValue<ReciprocalLength>();
        }

        /// <summary>
        /// The end instant keeps the start's self-weight, added-load and topping curvatures. Only
        /// the prestress, creep and shrinkage curvatures come from the end planes.
        /// </summary>
        private StageDeformation Deformation(StrainPlaneByPart end, int k, double centroid_m)
        {
            var start = StartInstant(k, centroid_m);
            var curvature = new CurvatureByCause(
                Prestress(new SymbolDef("\\kappa", "P,t" + Kind.Tag, true).Indexed(k), end.Elastic, end.Relaxation),
                start.Curvature.SelfWeight,
                start.Curvature.AddedLoads,
                end.Creep.Curvature,
                end.Shrinkage.Curvature)
            {
                Topping = start.Curvature.Topping,
            };
            CalcExpr? slabCentroidStrain = HasComposite
                ? SlabCentroidStrain([end.Elastic, end.Creep, end.Shrinkage, end.Relaxation], centroid_m, k)
                : null;
            // When BeforeNewLoads is unset, the start deformation also serves as the state before
            // new loads.
            return new StageDeformation(
                start,
                BeforeNewLoads ?? start,
                new SectionDeformation(SplitDifferential(curvature, Differential?.Curvatures, HasComposite, k), end.StrainAt(centroid_m))
                {
                    StrainAtSlabCentroid = slabCentroidStrain,
                });
        }
    }
}
