using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The code-limited maximum spacings for the reinforcement of a checked action — the longitudinal leg spacing (along
/// the member) and the transverse leg spacing (across it).
/// </summary>
public sealed record MaxLinkSpacings(StepExpr Longitudinal, StepExpr Transverse)
{
    /// <summary>
    /// The spacings for a beam checked about <paramref name="axis"/> of <paramref name="section"/>, with bare symbol names.
    /// </summary>
    public static MaxLinkSpacings? OfBeam(
        BeamLinkSpacingLimits limits,
        ConcreteSection section,
        ShearAxis axis) =>
        OfBeam(limits, section, axis, LinkPlaneNaming.Bare);

    /// <summary>
    /// The spacings for a beam checked about <paramref name="axis"/> of <paramref name="section"/>, or <see langword="null"/> whenever
    /// the effective depth is not (yet) known — no reinforcement layout has been drawn yet — leaving the caller to supply the spacings by hand.
    /// <para>
    /// The limits either derive from the effective depth directly or, for the centroid-distance variant, additionally need the
    /// depth of the compression steel; that variant is <em>also</em> <see langword="null"/> whenever that steel is absent.
    /// </para>
    /// </summary>
    internal static MaxLinkSpacings? OfBeam(
        BeamLinkSpacingLimits limits,
        ConcreteSection section,
        ShearAxis axis,
        LinkPlaneNaming naming)
    {
        // Beams and slabs both go through this tension partition, so a section with no drawn
        // layout gives null here as well.
        var report = EffectiveDepthCalculator.ReinforcedShearTensilePartition(section, axis);
        if (report is null)
            return null;

        // The symbol goes through the naming so beam output can carry plane-specific names; slabs
        // always use the bare name through D.
        var d = Expr.Var(naming.Of("d"), report.D.Millimeters, "mm") with { Label = "effective depth" };

        // The first arm feeds the effective depth straight into the limits; the second builds the
        // centroid-distance expression from d and d_2 instead.
        Expr? ratioForm = limits.Match<Expr?>(
            _ => d,
            _ =>
            {
                // The centroid-distance variant needs the depth of the compression steel; without it no spacing is found.
                Length? compressionSideDepth =
                    report.A_sl > Area.Zero
                        ? EffectiveDepthCalculator.CompressionSideDepth(section, axis, report.CompressionAtMaxFibre)
                        : null;
                // Null when the partition reports no compression steel area or its depth cannot be
                // found; that null then voids both spacings below.
                return compressionSideDepth is { } depth
                    ? EC2ShearDetailingExprs.ReinforcementCentroidDistance(d,
                        Expr.Var(naming.Of("d_2"), depth.Millimeters, "mm")
                            with { Label = "depth of the compression steel" },
                        naming)
                    : null;
            });

        // Both spacings derive from the same ratio form, so either both are present or the whole
        // result is null.
        return ratioForm is null
            ? null
            : new MaxLinkSpacings(
                EC2ShearDetailingExprs.MaxBeamStirrupSpacing(limits, ratioForm, naming),
                EC2ShearDetailingExprs.MaxTransverseLegSpacing(limits, ratioForm, naming));
    }

    /// <summary>
    /// The spacings for an RC slab, derived from the effective depth alone, so there is no
    /// per-national-annex variation to pick.
    /// </summary>
    public static MaxLinkSpacings? OfSlab(ConcreteSection section, ShearAxis axis)
    {
        var report = EffectiveDepthCalculator.ReinforcedShearTensilePartition(section, axis);
        if (report is null)
            return null;
        return new MaxLinkSpacings(
            EC2ShearDetailingExprs.MaxSlabLinkSpacing(D(report)),
            EC2ShearDetailingExprs.MaxSlabTransverseSpacing(D(report)));
    }

    /// <summary>
    /// Slab symbols are always bare; each call builds a fresh but identical variable, once per
    /// spacing.
    /// </summary>
    private static Var D(ShearTensilePartition partition) =>
        Expr.Var("d", partition.D.Millimeters, "mm") with { Label = "effective depth" };
}
