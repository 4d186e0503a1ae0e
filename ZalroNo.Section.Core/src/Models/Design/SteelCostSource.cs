using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Where the steel-reinforcement cost of a run comes from.
///
/// A closed record hierarchy rather than an enum, because one of the sources carries a value.
/// </summary>
public abstract record SteelCostSource
{
    /// <summary>
    /// Private, so only the nested records can derive and the switch in ResolveCostPerKg is
    /// exhaustive. The discard arm fires only if a new case is added without an arm.
    /// </summary>
    private SteelCostSource()
    {
    }

    /// <summary>The indicative market cost.</summary>
    public static SteelCostSource Default { get; } = new Seeded();

    /// <summary>A figure the user entered; a figure that is not finite and above zero gives <see cref="CustomNotEntered"/>.</summary>
    public static SteelCostSource Entered(double? costPerKg) =>
        costPerKg is { } value && IsAFigure(value)
            ? new Custom(value)
            : new CustomNotEntered();

    private static bool IsAFigure(double value) => double.IsFinite(value) && value > 0d;

    /// <summary>
    /// The cost figure in Swedish kronor per kilogram; <see langword="null"/> when none can be resolved.
    ///
    /// A <see cref="CustomNotEntered"/> source has no figure.
    /// </summary>
    public double? ResolveCostPerKg(string steelGradeName)
    {
        // Only Seeded uses steelGradeName; Custom and CustomNotEntered ignore it.
        return this switch
        {
            Custom custom => custom.CostPerKg,
            CustomNotEntered => null,
            Seeded => IndicativeMarketCosts_2026_07.TryRebarCostPerKg(steelGradeName),
            _ => throw new SwitchExpressionException(this)
        };
    }

    /// <summary>The indicative market cost for the steel grade.</summary>
    public sealed record Seeded : SteelCostSource;

    /// <summary>A figure the user entered - a mill quote, or a locally negotiated bulk rate.</summary>
    public sealed record Custom : SteelCostSource
    {
        public Custom(double CostPerKg)
        {
            // This is the same test that Entered uses, so Entered never throws. A direct caller
            // passing 0 or NaN gets the exception.
            if (!IsAFigure(CostPerKg)) throw new ArgumentOutOfRangeException(nameof(CostPerKg), CostPerKg, "A custom steel cost is above 0.");
            this.CostPerKg = CostPerKg;
        }

        public double CostPerKg { get; }

        /// <summary>
        /// Keeps Custom(var cost) patterns working, which the explicit constructor does not
        /// generate.
        /// </summary>
        public void Deconstruct(out double CostPerKg) => CostPerKg = this.CostPerKg;
    }

    /// <summary>The user chose to run custom by cost but supplied no figure.</summary>
    public sealed record CustomNotEntered : SteelCostSource;
}
