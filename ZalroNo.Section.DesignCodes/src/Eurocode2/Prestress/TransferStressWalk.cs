using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The stress walk of the transfer condition.
///
/// Reads the per-fibre stress the transfer analysis already computed — it does not run
/// its own, so the walk and the analysis cannot disagree. It sums the prestress and the
/// section's stress at the desired fibre (EC2 §5.10.2.1). The desired fibre is where the
/// transfer analysis found the minimum fibre stress; the walk is written only where that
/// stress is compressive.
/// </summary>
public static class TransferStressWalk
{
    private const string WalkName = "Transfer stress walk";

    /// <summary>Tendon levels that agree within this many metres are one layer.</summary>
    const double OneLayer_m = .000001;

    /// <summary>
    /// The walk of the maximum compressive concrete stress at transfer (EC2 §5.10.2.1), reading
    /// the compression the analysis found on <paramref name="result"/>: the extreme fibre stress
    /// where that analysis found the section in compression.
    /// </summary>
    public static SLS.StressReading ConcreteCompression(
        StressAnalysisResult result,
        PrestressedSection section,
        UnitsNet.Force n, UnitsNet.Torque mx, UnitsNet.Torque my,
        TransferLoadingBasis loading, SectionAxisLetters axes,
        PerMetreUnits units)
    {
        // Compression is negative, so the minimum stress is the most compressive fibre.
        var (fibre, sigma) = result.ConcreteStressField.GetMinStress();
        var desired = new SLS.StressReading.Stated(sigma);

        // When there is no elastic state, or the stress is not compressive, the analysis's reading
        // is returned unwalked. Written as !(x < 0) so a NaN stress also takes this path.
        if (result.ElasticSection is not { } elastic || !(sigma.Megapascals < 0))
            return desired;

        // No discard arm, so an unlisted state throws at run time. The uniform state has no frame,
        // so every layer sits at depth zero and the annotation reads as uniform.
        var (eCm, frame, tendons) = elastic switch
        {
            ElasticSectionState.Cracked cracked => (cracked.ConcreteModulus, cracked.Frame, cracked.Tendons),
            ElasticSectionState.Uncracked gross => (gross.ConcreteModulus, gross.Frame, gross.Tendons),
            ElasticSectionState.UniformlyStressed uniform => (uniform.ConcreteModulus, null, uniform.Tendons),
        };

        var walker = new ElasticStressWalker(
            elastic, n, mx, my, axes, units,
            SLS.WalkedModulus.AtLoading(Expr.Var("E_{\\mathrm{cm}}(t)", eCm, PressureUnit.Gigapascal) with
            {
                Label = "concrete modulus at transfer",
                Explanation = TransferStressWalkCopy.ModulusAtTransfer,
            }),
            SLS.StressActions.AtTransfer,
            true);

        var prestressForces = PrestressForces(walker, section, tendons, frame, units);
        // A bonded layer with no strand modulus cannot be walked, so the analysis's reading
        // stands.
        if (prestressForces is null)
            return desired;

        var (sigmaOfConcrete, cptUnits) = walker.ConcreteCompressionAtTheFibre(prestressForces);
        var loadingWalked = LoadingOf(loading);
        var walked = Expr.Step("σ_c", sigmaOfConcrete, "Maximum concrete compressive stress", cptUnits) with
        {
            Annotation = frame is not null && walker.ReadsAFibre
                ? TransferStressWalkCopy.AtTheFibre(FibreOf(frame, fibre, axes), loadingWalked)
                : TransferStressWalkCopy.Uniform(loadingWalked),
        };

        // Both the walked step and the analysis's own reading go to Agreed, so the walk is set
        // against the figure it reproduces.
        return SLS.ElasticStressWalker.Agreed(walker.Finish(walked), desired, WalkName, "concrete");
    }

    /// <summary>
    /// The prestress forces, one per tendon layer, bonded layers first and unbonded after, each
    /// as a step the walk lists. <c>null</c> where a bonded layer is gathered but the walker has
    /// no strand modulus to take its strain in.
    /// </summary>
    private static IReadOnlyList<PointForce>? PrestressForces(
        SLS.ElasticStressWalker walker, PrestressedSection section,
        IReadOnlyList<TendonOnTheSection> tendons, CompressionFrame? frame, PerMetreUnits units)
    {
        // No frame prices no moment arms — the uniformly stressed slab's path.
        var bonded = Layers(tendons.OfType<TendonOnTheSection.Bonded>(), frame);
        var unbonded = Layers(tendons.OfType<TendonOnTheSection.Unbonded>(), frame);

        // One layer needs no index: EC2 indexes a symbol only where one symbol stands for several.
        int? IndexOf(int i) => bonded.Count + unbonded.Count <= 1 ? null : i + 1;

        // The check runs before any force is listed on the walker, so a null result leaves no
        // partial steps behind.
        if (bonded.Count > 0 && walker.StrandModulus is null)
            return null;

        var forces = new List<SLS.PointForce>(bonded.Count + unbonded.Count);

        foreach (var (layer, i) in bonded.Select((layer, i) => (layer, i)))
        {
            var index = IndexOf(i);
            var resolved = TendonStressAtZeroConcreteStrain.AreaWeighted(
                section, [.. layer.Actions.Select(a => a.Tendon)]);
            var area = AreaOf(layer, index, units);
            var force = Expr.Step(
                SymbolDef.Natural("P_b").Indexed(index),
                resolved.AsExpr(walker.StrandModulus!, index, TransferStressWalkCopy.StrandStress) * area,
                TransferStressWalkCopy.BondedStrandForce, units.Force);

            // Only bonded forces carry the area, because their stress is taken through the strand
            // modulus.
            forces.Add(walker.Lists(new SLS.PointForce(force, layer.Depth, index, area)));
        }

        foreach (var (layer, i) in unbonded.Select((layer, i) => (layer, i)))
        {
            var index = IndexOf(bonded.Count + i);
            // The layer's tendons pool into one area-weighted stress, so the layer's one dot
            // carries a pooled term.
            var tension = layer.Actions.Sum(a => a.Tendon.Area.SquareMillimeters);
            var stress = Expr.Var(SymbolDef.Natural("σ_pm").Indexed(index),
                Pressure.FromMegapascals(layer.Actions.Sum(a => a.StressAtItsDatum.Megapascals * a.Tendon.Area.SquareMillimeters) / tension),
                PressureUnit.Megapascal)
                with
                {
                    Label = "unbonded tendon stress",
                    Explanation = TransferStressWalkCopy.StrandStress,
                };
            var area = AreaOf(layer, index, units);
            var force = Expr.Step(
                SymbolDef.Natural("P_m").Indexed(index), stress * area,
                TransferStressWalkCopy.UnbondedTendonForce, units.Force);

            forces.Add(walker.Lists(new SLS.PointForce(force, layer.Depth, index, area)));
        }

        return forces;
    }

    /// <summary>The area of the tendons in one layer, under that layer's symbol.</summary>
    private static Expr AreaOf(Layer layer, int? index, PerMetreUnits units) => Expr.Var(
        SymbolDef.Natural("A_p").Indexed(index),
        layer.Actions.Sum(a => a.Tendon.Area.SquareMillimeters), units.AreaLabel) with
        {
            Label = "tendon area",
        };

    /// <summary>
    /// Groups the tendons into layers of one level, within <see cref="OneLayer_m"/>. Each layer's
    /// depth is the tension-weighted depth of its tendons measured from <paramref name="frame"/>;
    /// <c>null</c> (the uniformly stressed slab) puts every layer at zero. Ordered by depth.
    /// </summary>
    private static List<Layer> Layers(IEnumerable<TendonOnTheSection> tendons,
        CompressionFrame? frame)
    {
        var packed = new List<(double Level_m, List<TendonAction> Actions)>();

        foreach (var t in tendons)
        {
            var level_m = t.Action.Tendon.Centroid.Y.Meters;
            // A tendon joins the first layer whose first tendon's level is within tolerance, and
            // that level never moves. So levels 0.1000000, 0.1000008 and 0.1000016 m split into
            // two layers.
            var i = packed.FindIndex(p => Math.Abs(p.Level_m - level_m) <= OneLayer_m);

            if (i < 0)
                packed.Add((level_m, new List<TendonAction> { t.Action }));
            else
                packed[i].Actions.Add(t.Action);
        }

        return packed
            .Select(p => new Layer(p.Actions, frame is null ? Length.Zero : Length.FromMeters(
                p.Actions.Sum(a => a.TensionAtItsStressDatum.Newtons * frame.DepthOf(a.Tendon.Centroid).Meters)
                / p.Actions.Sum(a => a.TensionAtItsStressDatum.Newtons))))
            .OrderBy(layer => layer.Depth)
            .ToList();
    }

    /// <summary>The name the walk reads the transfer fibre under: a face where the frame bends
    /// about the horizontal axis, otherwise the fibre's coordinates.</summary>
    private static string FibreOf(CompressionFrame frame, Point fibre, SectionAxisLetters axes)
    {
        // The sign of the frame's normal picks the compressed face.
        if (frame.BendsAboutTheHorizontalAxis)
            return frame.NormalY > 0 ? TransferStressWalkCopy.TopFace : TransferStressWalkCopy.BottomFace;

        return TransferStressWalkCopy.FibreAt(axes, fibre.X.Millimeters, fibre.Y.Millimeters);
    }

    /// <summary>The loading a transfer stress check reads — the prestress with the named
    /// combination, or the prestress alone.</summary>
    private static string LoadingOf(TransferLoadingBasis loading)
    {
        return loading switch
        {
            TransferLoadingBasis.FromCombination f => TransferStressWalkCopy.UnderCombination(f.CombinationName),
            TransferLoadingBasis.PrestressAlone or TransferLoadingBasis.DesignatedCombinationMissing
                => TransferStressWalkCopy.UnderThePrestressAlone,
            _ => throw new UnreachableException($"Unhandled transfer loading basis '{loading.GetType().Name}'.")
        };
    }

    private sealed record Layer(IReadOnlyList<TendonAction> Actions, Length Depth);
}
