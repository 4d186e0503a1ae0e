using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing
{
    /// <summary>
    /// Whether the clear space between bars is measured within one horizontal
    /// layer or between bars in different horizontal layers — EN 1992-1-1
    /// §8.2(2) and its national annex.
    /// </summary>
    public abstract record BarLayerRelation
    {
        /// <summary>
        /// A private constructor limits the relation to WithinLayer and BetweenLayers, which K1 and
        /// K1Annotation switch over without a default.
        /// </summary>
        private BarLayerRelation()
        {
        }

        public sealed record WithinLayer : BarLayerRelation;
        public sealed record BetweenLayers : BarLayerRelation;

        /// <summary>
        /// These are shared instances, but records compare by value, so a fresh WithinLayer()
        /// equals Within.
        /// </summary>
        public static readonly BarLayerRelation Within = new WithinLayer();
        public static readonly BarLayerRelation Between = new BetweenLayers();

        /// <summary>
        /// The national annex's `k1` for this relation, read off the loaded
        /// `BarClearSpacingK1`.
        /// </summary>
        public double K1(BarClearSpacingK1 annex) => this switch
        {
            WithinLayer => annex.WithinLayer,
            BetweenLayers => annex.BetweenLayers,
        };

        /// <summary>
        /// The clause text the `k1` value is rendered with.
        /// </summary>
        internal string K1Annotation => this switch
        {
            WithinLayer => "Not between horizontal layers, NA.8.2(2)",
            BetweenLayers => "Bars in different horizontal layers, NA.8.2(2)",
        };
    }

    /// <summary>
    /// The ratio, expression and pass flag all read through Utilization, so the popup can never
    /// show them disagreeing.
    /// </summary>
    public sealed record MinimumBarSpacingResult(
        CalcValue<Length> S_min,
        CalcValue<Length> S_provided,
        RatioCheck Utilization,
        ClearSpacingPopulation Population) : IPopupDesignResult
    {
        public Expr UtilizationExpr => Utilization.Eta;

        public double UtilizationRatio => Utilization.Ratio;

        public bool IsPassing => Utilization.IsPassing;
    }
}
