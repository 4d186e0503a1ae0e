using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The single thing a design search is asked to minimise, out of
/// <see cref="DesignObjective.All"/>.
///
/// <para>
/// A closed family rather than an enum because each case prices a design from a different set
/// of rates and in very different units: CO₂ is a mass, money a sum, steel a mass once more.
/// The label, unit, sort direction and the expression the result panel shows are all things the
/// mapping owns, not three things each caller has to line up again.
/// </para>
/// </summary>
public abstract record DesignObjective
{
    /// <summary>The tie-band rounding of the objectives priced from rates.</summary>
    const int FloatNoiseDecimals = 6;

    public static DesignObjective MinimumCo2 { get; } = new Co2();

    public static DesignObjective MinimumCost { get; } = new Cost();

    public static DesignObjective MinimumSteelMass { get; } = new SteelMass();

    /// <summary>Every objective, in the order the Criteria dropdown appends them.</summary>
    public static ImmutableArray<DesignObjective> All { get; } =
        [MinimumCo2, MinimumCost, MinimumSteelMass];

    /// <summary>
    /// Short and stable (<c>"MinimumCo2"</c>, <c>"MinimumCost"</c>, <c>"MinimumSteelMass"</c>) and
    /// what the criteria record round-trips through settings. Never shown to the user.
    /// </summary>
    public abstract string Key { get; }

    /// <summary>The unit the value is read in.</summary>
    public abstract string UnitLabel { get; }

    /// <summary>
    /// Read by SortKey. When false, the value is negated so that an ascending sort still puts the
    /// best design first. All three cases return true.
    /// </summary>
    public abstract bool LowerIsBetter { get; }

    /// <summary>
    /// The design's price in this objective's unit, or <c>null</c> when a rate it charges is not
    /// resolved in <paramref name="rates"/>.
    ///
    /// <para>
    /// Returned as a <see cref="CalcExpr"/> for the same reason the geometry results are: the
    /// result panel shows how the headline number was worked out.
    /// </para>
    /// </summary>
    public abstract CalcExpr? Price(QuantityTakeoff takeoff, MaterialRateResolution rates);

    /// <summary>The decimals <see cref="TieBand"/> rounds on.</summary>
    protected abstract int TieBandDecimals { get; }

    /// <summary>The rates this charges by, named for the settings notes that speak of them.</summary>
    public abstract ImmutableArray<DesignRateSlot> RateSlots { get; }

    /// <summary>Double-dispatch over the closed family.</summary>
    public abstract TResult Match<TResult>(
        Func<Co2, TResult> co2,
        Func<Cost, TResult> cost,
        Func<SteelMass, TResult> steelMass);

    /// <summary>
    /// A private constructor closes the family: only the nested records can derive, so the three
    /// arms of Match cover every case.
    /// </summary>
    private DesignObjective()
    {
    }

    /// <summary>The objective's name as the Criteria dropdown shows it.</summary>
    public string Name => DesignObjectiveCopy.For(this);

    /// <summary>
    /// <see cref="Price"/> for an objective that is ranked on, where a missing rate is an error.
    /// </summary>
    public CalcExpr PriceRated(QuantityTakeoff takeoff, MaterialRateResolution rates) =>
        Price(takeoff, rates)
        ?? throw new InvalidOperationException(
            "'" + Key + "' is ranked on, but a rate it charges is missing from the rates it was priced at.");

    /// <summary>The priced value turned so that ascending order puts the best design first.</summary>
    public double SortKey(double pricedValue) => LowerIsBetter ? pricedValue : -pricedValue;

    /// <summary>The decimals the ranking's value is printed with.</summary>
    protected virtual int ValueDecimals => 0;

    /// <summary>The rates this charges by as input rows, each row naming the setting behind it.</summary>
    public ImmutableArray<ProposalInputRow> PricedInputs(MaterialRateResolution rates) =>
        ImmutableCollectionsMarshal.AsImmutableArray(
            RateSlots
                .Select(slot => new ProposalInputRow(slot.PopupLabel, slot.Value(rates), slot.Unit))
                .ToArray());

    /// <summary>
    /// The objective minted with <paramref name="key"/>; throws on a key nothing minted.
    /// </summary>
    public static DesignObjective FromKey(string key) =>
        All.FirstOrDefault(o => o.Key == key)
        ?? throw new ArgumentOutOfRangeException(nameof(key), key, "Unknown design objective key.");

    /// <summary>
    /// A value rounded to the ranking's own decimals — the figure its headline and comparison
    /// island print.
    /// </summary>
    public string FormatValue(double value) => value.ToString($"N{ValueDecimals}", CultureInfo.CurrentCulture);

    /// <summary>
    /// <paramref name="value"/> rounded to the ranking's own decimals — the printed figure as a
    /// number, so a caller compares what the user reads rather than the floats behind it.
    /// </summary>
    public double Printed(double value) => Math.Round(value, ValueDecimals, MidpointRounding.AwayFromZero);

    /// <summary>
    /// <paramref name="value"/> rounded to <see cref="TieBandDecimals"/>, so prices that differ
    /// only by float noise compare as a tie.
    /// </summary>
    public double TieBand(double value) => Math.Round(value, TieBandDecimals);

    /// <summary>
    /// The value with its <see cref="UnitLabel"/> — the headline and the comparison islands.
    /// </summary>
    public string Format(double value) => FormatValue(value) + " " + UnitLabel;

    /// <summary>
    /// Prices steel mass per metre times a steel CO₂ rate, plus concrete volume per metre times a
    /// concrete CO₂ rate. For example, 10 kg/m × 1.5 kg CO₂e/kg = 15, and 0.12 m³/m × 250 kg
    /// CO₂e/m³ = 30, giving 45 kg CO₂e/m.
    /// </summary>
    public sealed record Co2 : DesignObjective
    {
        /// <summary>
        /// The slot order is the order of the rows PricedInputs returns.
        /// </summary>
        readonly ImmutableArray<DesignRateSlot> rateSlots =
        [
            DesignRateSlot.SteelCo2, DesignRateSlot.ConcreteCo2,
        ];

        /// <summary>
        /// Stored in settings and read back through FromKey, which throws on a key it doesn't know.
        /// Renaming this breaks saved criteria.
        /// </summary>
        public override string Key => "MinimumCo2";
        public override string UnitLabel => "kg CO₂e/m";
        public override bool LowerIsBetter => true;

        /// <summary>
        /// Six decimals absorb the float noise of rate × quantity products, so designs whose prices
        /// differ by less than that rank as a tie.
        /// </summary>
        protected override int TieBandDecimals => FloatNoiseDecimals;

        public override CalcExpr? Price(QuantityTakeoff takeoff, MaterialRateResolution rates)
        {
            // Both rates must be resolved. If either one is missing, the whole price is null
            // rather than a partial total, and PriceRated turns that null into an exception.
            if (rates is not { SteelCo2PerKg: RateResolution.Resolved steelCo2Rate, ConcreteCo2PerM3: RateResolution.Resolved concreteCo2Rate })
            {
                return null;
            }

            var steelCo2 = Expr.Var("g_s", steelCo2Rate.Value, "kg CO₂e/kg") with { Label = "steel CO₂ rate" };
            var concreteCo2 = Expr.Var("g_c", concreteCo2Rate.Value, "kg CO₂e/m³") with { Label = "concrete CO₂ rate" };
            // Each term is its own named step, so the panel shows the steel part and the concrete
            // part separately. Both terms come out in kg CO₂e/m: kg/m × kg CO₂e/kg, and m³/m × kg
            // CO₂e/m³.
            var total =
                new StepExpr("G_s", takeoff.SteelMassPerMetre.Expr * steelCo2, "Steel CO₂", "kg CO₂e/m") +
                new StepExpr("G_c", takeoff.ConcreteVolumePerMetre.Expr * concreteCo2, "Concrete CO₂", "kg CO₂e/m");
            return new CalcExpr(new StepExpr("G", total, "Total CO₂", "kg CO₂e/m"), siConversionFactor: 1d);
        }

        public override ImmutableArray<DesignRateSlot> RateSlots => rateSlots;

        public override TResult Match<TResult>(
            Func<Co2, TResult> co2,
            Func<Cost, TResult> cost,
            Func<SteelMass, TResult> steelMass) =>
            co2(this);
    }

    /// <summary>
    /// Same shape as Co2, priced in SEK. For example, 10 kg/m × 12 SEK/kg = 120, and 0.12 m³/m ×
    /// 1,500 SEK/m³ = 180, giving 300 SEK/m.
    /// </summary>
    public sealed record Cost : DesignObjective
    {
        readonly ImmutableArray<DesignRateSlot> rateSlots =
        [
            DesignRateSlot.SteelCost, DesignRateSlot.ConcreteCost,
        ];

        public override string Key => "MinimumCost";
        public override string UnitLabel => "SEK/m";
        public override bool LowerIsBetter => true;

        protected override int TieBandDecimals => FloatNoiseDecimals;

        public override CalcExpr? Price(QuantityTakeoff takeoff, MaterialRateResolution rates)
        {
            // As in Co2, a missing steel or concrete rate yields null for the whole price, never a
            // partial sum.
            if (rates is not { SteelCostPerKg: RateResolution.Resolved steelCostRate, ConcreteCostPerM3: RateResolution.Resolved concreteCostRate })
            {
                return null;
            }

            var steelCost = Expr.Var("k_s", steelCostRate.Value, "SEK/kg") with { Label = "steel unit cost" };
            var concreteCost = Expr.Var("k_c", concreteCostRate.Value, "SEK/m³") with { Label = "concrete unit cost" };
            var total =
                new StepExpr("K_s", takeoff.SteelMassPerMetre.Expr * steelCost, "Steel cost", "SEK/m") +
                new StepExpr("K_c", takeoff.ConcreteVolumePerMetre.Expr * concreteCost, "Concrete cost", "SEK/m");
            return new CalcExpr(new StepExpr("K", total, "Total cost", "SEK/m"), siConversionFactor: 1d);
        }

        public override ImmutableArray<DesignRateSlot> RateSlots => rateSlots;

        public override TResult Match<TResult>(
            Func<Co2, TResult> co2,
            Func<Cost, TResult> cost,
            Func<SteelMass, TResult> steelMass) =>
            cost(this);
    }

    /// <summary>
    /// The value is the steel mass per metre, priced without any rate.
    /// </summary>
    public sealed record SteelMass : DesignObjective
    {
        public override string Key => "MinimumSteelMass";
        public override string UnitLabel => "kg/m";
        public override bool LowerIsBetter => true;

        /// <summary>
        /// Rounds to one decimal with Math.Round's default midpoint rule (to even), unlike Printed,
        /// which rounds away from zero. So 12.34 and 12.26 kg/m both band to 12.3 and tie.
        /// </summary>
        protected override int TieBandDecimals => 1;

        /// <summary>
        /// Ignores rates and never returns null, so PriceRated never throws for this objective.
        /// </summary>
        public override CalcExpr? Price(QuantityTakeoff takeoff, MaterialRateResolution rates) =>
            new CalcExpr(takeoff.SteelMassPerMetre.Expr, siConversionFactor: 1d);

        /// <summary>
        /// Charges no rate, so PricedInputs yields no rows.
        /// </summary>
        public override ImmutableArray<DesignRateSlot> RateSlots => [];

        public override TResult Match<TResult>(
            Func<Co2, TResult> co2,
            Func<Cost, TResult> cost,
            Func<SteelMass, TResult> steelMass) =>
            steelMass(this);
    }
}

/// <summary>
/// Prints an objective's name and the copy around it.
/// </summary>
public static class DesignObjectiveCopy
{
    public const string ChangeRate = "Change…";

    /// <summary>
    /// UnderFreeGeometry returns this only for the steel-mass objective; the other two return null.
    /// </summary>
    public const string SteelMassRunsToTheSmallEndOfTheRange =
        "Runs to the small end of the range you allowed: a deeper section needs more steel, not less.";

    /// <summary>
    /// The Criteria dropdown entries and the title line.
    /// </summary>
    public static string For(DesignObjective objective) =>
        objective.Match(
            co2: _ => "Lowest CO₂",
            cost: _ => "Lowest cost",
            steelMass: _ => "Least steel");

    /// <summary>Lower-cased for a sentence — the settings note, the change panel.</summary>
    public static string InSentence(DesignObjective objective) =>
        objective.Match(
            co2: _ => "lowest CO₂",
            cost: _ => "lowest cost",
            steelMass: _ => "least steel");

    /// <summary>
    /// The note shown when the section geometry is left free, or <c>null</c> when the objective
    /// has nothing to add.
    /// </summary>
    public static string? UnderFreeGeometry(DesignObjective objective) =>
        objective.Match<string?>(
            co2: _ => null,
            cost: _ => null,
            steelMass: _ => SteelMassRunsToTheSmallEndOfTheRange);

    /// <summary>
    /// Takes a fraction, not a percent. The "+" is added only above zero, and any magnitude under
    /// 0.005 reads "&lt;1 %" with no sign, so both 0.004 and −0.004 print the same.
    /// </summary>
    public static string DeltaAgainst(double fraction, DesignObjective end) =>
        SignedPercent(fraction) + " vs " + InSentence(end);

    /// <summary>The current-design chip: "−12 % vs current".</summary>
    public static string DeltaAgainstCurrent(double fraction) =>
        SignedPercent(fraction) + " vs current";

    /// <summary>
    /// The fraction as a signed percent; under half a percent it reads "&lt;1 %" without a sign.
    /// </summary>
    static string SignedPercent(double fraction) =>
        Math.Abs(fraction) < 0.005 ? "<1\u202F%" : (fraction > 0 ? "+" : "") + fraction.AsPercent(null);

    /// <summary>
    /// The selected-rate strip's menu item while that pick is the search's input — the pick moves
    /// what the row means, so the segment says where the move goes.
    /// </summary>
    public static string ChangeRateNamed(string rateLabel) =>
        "Change " + rateLabel.ToLowerInvariant();

    /// <summary>The settings-note lead when the steel row is what the search ranks on.</summary>
    public static string RankedOnSteelWhileTheSectionIsFixed { get; } =
        "Ranked by " + InSentence(DesignObjective.MinimumSteelMass) +
        ". With the section size fixed, cost and CO₂ fall in the same order.";
}
