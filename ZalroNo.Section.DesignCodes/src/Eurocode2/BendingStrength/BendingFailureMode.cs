using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
///     Which kind of failure a solved ULS strain field ended in. Built only by that classification, one
///     of five <c>sealed</c> states.
/// </summary>
public abstract record BendingFailureMode
{
    /// <summary>
    ///     The relative band around the yield strain <c>εy</c> within which the extreme tension bar's strain
    ///     counts as the balanced state, the concrete crushing as the bar yields.
    /// </summary>
    public const double BalancedBandRelative = 0.05;

    protected BendingFailureMode(ReinforcementStrainState ExtremeTensionReinforcement)
    {
        this.ExtremeTensionReinforcement = ExtremeTensionReinforcement;
    }

    /// <summary>The bar whose state decided the classification.</summary>
    public ReinforcementStrainState ExtremeTensionReinforcement { get; init; }

    /// <summary>
    ///     The curvature <c>φy</c> at which the extreme tension bar first reaches its yield strain <c>εy</c>.
    ///     <c>null</c> outside <see cref="Balanced" />, <see cref="Ductile" /> and
    ///     <see cref="SteelStrainLimit" />.
    /// </summary>
    public abstract double? YieldCurvature { get; }

    /// <summary>
    /// This lets positional patterns match on the extreme bar across all five states.
    /// </summary>
    public void Deconstruct(out ReinforcementStrainState ExtremeTensionReinforcement)
    {
        ExtremeTensionReinforcement = this.ExtremeTensionReinforcement;
    }

    /// <summary>
    ///     Classifies the solved strain field by the state of the reinforcement pinned at its limits.
    ///     <c>null</c> for a section with no reinforcement.
    /// </summary>
    public static BendingFailureMode? Classify(UltimateStrainState state, Func<double?> yieldCurvature)
    {
        // An empty list yields null before the index 0 read below could throw.
        if (state.Reinforcement.Count == 0) return null;

        var extreme = state.Reinforcement[0];
        // Strain is signed with tension negative, so the lowest strain marks the most tensile bar.
        foreach (var bar in state.Reinforcement) if (bar.Strain < extreme.Strain) extreme = bar;

        // Among all bars at their anchorage cap, the most tensile one is chosen, not merely the
        // first found.
        ReinforcementStrainState? capped = null;
        foreach (var bar in state.Reinforcement)
            if (bar.AtAnchorageCap && (capped == null || bar.Strain < capped.Value.Strain))
                capped = bar;

        ReinforcementStrainState? limited = null;
        foreach (var bar in state.Reinforcement)
            if (bar.AtStrainLimit && (limited == null || bar.Strain < limited.Value.Strain))
                limited = bar;

        return ClassifyAt(state.DepthNA, state.EffectiveDepthToExtremeTensionReinforcement, extreme, capped,
            limited, yieldCurvature);
    }

    /// <summary>
    ///     The classification itself, from the neutral-axis depth, the effective depth to the extreme
    ///     tension bar, that bar's strain and the bars pinned at their caps and limits. <c>null</c> where
    ///     <paramref name="extreme" /> is not in tension, or where the depths cannot be measured.
    /// </summary>
    private static BendingFailureMode? ClassifyAt(Length depthNA, Length effectiveDepth,
        ReinforcementStrainState extreme,
        ReinforcementStrainState? capped, ReinforcementStrainState? limited,
        Func<double?> yieldCurvature)
    {
        // A bar at its anchorage cap outranks one at its strain limit; either outranks the extreme bar's
        // own strain.
        if (capped is { } cap && Measurable(depthNA, effectiveDepth))
            return new StrandAnchorage(cap);
        // Unlike the anchorage case, this needs only a finite neutral-axis depth. A zero or
        // negative depth, or an unmeasurable effective depth, still classifies as a strain limit.
        if (limited is { } limit && double.IsFinite(depthNA.Millimeters))
            return new SteelStrainLimit(limit, yieldCurvature);
        return ClassifyByTheExtremeStrain(depthNA, effectiveDepth, extreme, yieldCurvature);
    }

    private static bool Measurable(Length depthNA, Length effectiveDepth) =>
        double.IsFinite(depthNA.Millimeters) && depthNA.Millimeters > 0 &&
        double.IsFinite(effectiveDepth.Millimeters) && effectiveDepth.Millimeters > 0;

    /// <summary>
    ///     The classification <see cref="Classify" /> applies, for a point whose neutral-axis depth and
    ///     extreme tension bar are already in hand.
    /// </summary>
    public static BendingFailureMode? ClassifyAtExtremeReinforcement(Length depthNA, Length effectiveDepth,
        ReinforcementStrainState mostTensileReinforcement, ReinforcementStrainState? barAtStrainLimit,
        Func<double?> yieldCurvature)
    {
        // A supplied bar must already sit at its strain limit, or it would be reported as
        // SteelStrainLimit without having reached it.
        if (barAtStrainLimit is { } limited && !limited.AtStrainLimit)
            throw new ArgumentException("The bar is short of its strain limit.", nameof(barAtStrainLimit));
        var extreme = mostTensileReinforcement;
        // Only the given most tensile bar is tested for the anchorage cap here, whereas Classify
        // scans every bar.
        return ClassifyAt(depthNA, effectiveDepth, extreme,
            mostTensileReinforcement.AtAnchorageCap ? mostTensileReinforcement : null, barAtStrainLimit,
            yieldCurvature);
    }

    private static BendingFailureMode? ClassifyByTheExtremeStrain(Length depthNA, Length effectiveDepth,
        ReinforcementStrainState extreme, Func<double?> yieldCurvature)
    {
        // A yield strain of zero or less would divide by zero or flip the ratio's sign at the next
        // step, so no class is given.
        if (!Measurable(depthNA, effectiveDepth) || extreme.YieldStrain <= 0) return null;
        // A bar at zero strain or in compression cannot decide a tension failure mode.
        if (extreme.Strain >= 0) return null;

        // Tension strain is negative here, so the ratio compares magnitudes. For example, εy =
        // 0.00217 and a strain of −0.00200 give 0.922, below 0.95, so the section is
        // over-reinforced. With εy = 0.002, a strain of −0.0021 gives exactly 1.05, which still
        // counts as balanced because the upper edge is inclusive.
        var yieldRatio = Math.Abs(extreme.Strain) / extreme.YieldStrain;
        if (yieldRatio < 1 - BalancedBandRelative) return new OverReinforced(extreme);
        if (yieldRatio <= 1 + BalancedBandRelative) return new Balanced(extreme, yieldCurvature);
        return new Ductile(extreme, yieldCurvature);
    }

    /// <summary>The extreme tension bar is short of its yield strain, below the balanced band.</summary>
    public sealed record OverReinforced(ReinforcementStrainState ExtremeTensionReinforcement)
        : BendingFailureMode(ExtremeTensionReinforcement)
    {
        /// <summary>
        /// No yield curvature applies, so the closure is never run.
        /// </summary>
        public override double? YieldCurvature => null;
    }

    /// <summary>
    ///     The extreme tension bar's strain lies within <see cref="BalancedBandRelative" /> of its yield
    ///     strain.
    /// </summary>
    public sealed record Balanced : BendingFailureMode
    {
        private readonly DeferredYieldCurvature _yieldCurvature;

        internal Balanced(ReinforcementStrainState extremeTensionReinforcement, Func<double?> yieldCurvature)
            : base(extremeTensionReinforcement)
        {
            // The yield curvature is solved only when first read and at most once. Under Lazy's
            // default mode, a solve that throws rethrows the same exception on every later read.
            _yieldCurvature = new DeferredYieldCurvature(yieldCurvature);
        }

        public override double? YieldCurvature => _yieldCurvature.Value;
    }

    /// <summary>The extreme tension bar has yielded beyond the balanced band.</summary>
    public sealed record Ductile : BendingFailureMode
    {
        private readonly DeferredYieldCurvature _yieldCurvature;

        internal Ductile(ReinforcementStrainState extremeTensionReinforcement, Func<double?> yieldCurvature)
            : base(extremeTensionReinforcement)
        {
            _yieldCurvature = new DeferredYieldCurvature(yieldCurvature);
        }

        public override double? YieldCurvature => _yieldCurvature.Value;
    }

    /// <summary>
    ///     A tendon has reached its anchorage cap, with both the neutral-axis depth and the effective depth
    ///     measurable.
    /// </summary>
    public sealed record StrandAnchorage(ReinforcementStrainState ExtremeTensionReinforcement)
        : BendingFailureMode(ExtremeTensionReinforcement)
    {
        /// <summary>
        /// No yield curvature applies to an anchorage failure.
        /// </summary>
        public override double? YieldCurvature => null;
    }

    /// <summary>
    ///     A bar has reached its usable strain limit with the neutral axis at a finite depth.
    /// </summary>
    public sealed record SteelStrainLimit
        : BendingFailureMode
    {
        private readonly DeferredYieldCurvature _yieldCurvature;

        internal SteelStrainLimit(ReinforcementStrainState extremeTensionReinforcement, Func<double?> yieldCurvature)
            : base(extremeTensionReinforcement)
        {
            _yieldCurvature = new DeferredYieldCurvature(yieldCurvature);
        }

        public override double? YieldCurvature => _yieldCurvature.Value;
    }

    /// <summary>
    ///     A <see cref="Lazy{T}" /> that compares equal to another deferred value by its solved
    ///     <see cref="Value" />, so that records holding one compare by that value rather than by the closure.
    /// </summary>
    private sealed class DeferredYieldCurvature : IEquatable<DeferredYieldCurvature>
    {
        private readonly Lazy<double?> _value;

        public DeferredYieldCurvature(Func<double?> solve) => _value = new Lazy<double?>(solve);

        public double? Value => _value.Value;

        /// <summary>
        /// Comparing two records by this value forces both solves, and GetHashCode forces a solve
        /// too.
        /// </summary>
        public bool Equals(DeferredYieldCurvature? other) => other != null && Nullable.Equals(Value, other.Value);
        public override bool Equals(object? obj) => Equals(obj as DeferredYieldCurvature);
        public override int GetHashCode() => Value.GetHashCode();
    }
}
