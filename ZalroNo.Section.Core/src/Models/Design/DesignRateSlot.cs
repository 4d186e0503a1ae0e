using System.Globalization;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// One overrideable design rate for the Emissions coverage popup.
/// Every slot can read its current value off a resolved rate set without consulting the
/// project policy, letting the application service ask for the explicitly authored project
/// value without losing its typeless with-cache / without-cache semantics.
/// </summary>
public abstract record DesignRateSlot
{
    /// <summary>
    /// The wording shown beside this rate's unit inside the Emissions coverage popup.
    /// Material-disambiguated for the co2 slots ("Reinforcement" / "Concrete") because the
    /// popup prints them without the material name its anchor row gives the other two.
    /// </summary>
    public abstract string PopupLabel { get; }

    /// <summary>
    /// The value's unit, printed after the value across the coverage popover text and the
    /// checks-view pill's compact surrogate. Steel and concrete co₂ differ 1000×, hence the ton.
    /// </summary>
    public abstract string Unit { get; }

    /// <summary>Reads this rate's cell off a resolved set — the value plus how it was found.</summary>
    public abstract RateResolution Read(MaterialRateResolution rates);

    /// <summary>
    /// The resolved value as the popup displays it, unit excluded — steel co₂ per ton to whole
    /// kilograms, concrete co₂ to whole kilograms, steel cost to at most two decimals, concrete
    /// cost to whole units.
    /// </summary>
    public abstract string Format(double value);

    /// <summary>
    /// Calls the function that matches this slot's concrete rate and returns its result.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<SteelCo2Rate, TResult> steelCo2,
        Func<ConcreteCo2Rate, TResult> concreteCo2,
        Func<SteelCostRate, TResult> steelCost,
        Func<ConcreteCostRate, TResult> concreteCost);

    /// <summary>
    /// The formatted value for a resolved rate, or the missing-rate fact for an unresolved one.
    /// </summary>
    public string Value(MaterialRateResolution rates)
    {
        // A missing rate shows its fact text instead of a number. Callers that append Unit after
        // this string would also append it after that fact.
        return Read(rates).Match(
            (resolved) => Format(resolved.Value),
            (missing) => missing.Fact);
    }

    /// <summary>
    /// The private constructor means only the four nested records can derive from this type. That
    /// keeps Match exhaustive: adding a slot means adding a Match parameter and updating every
    /// caller.
    /// </summary>
    private DesignRateSlot() { }

    /// <summary>
    /// Each slot is a single shared instance. The records hold no state, so value equality matches
    /// any other instance of the same slot too.
    /// </summary>
    public static DesignRateSlot SteelCo2 { get; } = new SteelCo2Rate();

    public static DesignRateSlot ConcreteCo2 { get; } = new ConcreteCo2Rate();

    public static DesignRateSlot SteelCost { get; } = new SteelCostRate();

    public static DesignRateSlot ConcreteCost { get; } = new ConcreteCostRate();

    /// <summary>
    /// <para>
    /// Steel global-warming factor in kg CO₂e per kg steel — the carbon intensity of the
    /// production route behind the scrap fraction the project selects.
    /// </para>
    /// </summary>
    public sealed record SteelCo2Rate : DesignRateSlot
    {
        public override string PopupLabel => "Reinforcement";

        public override string Unit => "kg CO₂e/ton";

        /// <summary>
        /// This is the per-kilogram cell, not the per-ton figure the popup shows. Only Format
        /// converts to tons, so code doing arithmetic on the Read value must work in kilograms.
        /// </summary>
        public override RateResolution Read(MaterialRateResolution rates) => rates.SteelCo2PerKg;

        /// <summary>
        /// The resolved cell is per kilogram of steel, but the unit shows per ton, so the value is
        /// scaled by 1000 and rounded to whole kilograms. For example, 1.85 kg CO₂e/kg prints as
        /// "1850".
        /// </summary>
        public override string Format(double value) => (value * 1000).ToString("0", CultureInfo.CurrentCulture);

        public override TResult Match<TResult>(
            Func<SteelCo2Rate, TResult> steelCo2,
            Func<ConcreteCo2Rate, TResult> concreteCo2,
            Func<SteelCostRate, TResult> steelCost,
            Func<ConcreteCostRate, TResult> concreteCost) => steelCo2(this);
    }

    /// <summary>
    /// <para>
    /// Concrete global-warming factor in kg CO₂e per m³ of concrete — the carbon intensity of
    /// the cement class the project selects, independent of the design compressive strength.
    /// </para>
    /// </summary>
    public sealed record ConcreteCo2Rate : DesignRateSlot
    {
        public override string PopupLabel => "Concrete";

        public override string Unit => "kg CO₂e/m³";

        public override RateResolution Read(MaterialRateResolution rates) => rates.ConcreteCo2PerM3;

        public override string Format(double value) => value.ToString("0", CultureInfo.CurrentCulture);

        public override TResult Match<TResult>(
            Func<SteelCo2Rate, TResult> steelCo2,
            Func<ConcreteCo2Rate, TResult> concreteCo2,
            Func<SteelCostRate, TResult> steelCost,
            Func<ConcreteCostRate, TResult> concreteCost) => concreteCo2(this);
    }

    /// <summary>
    /// <para>
    /// Steel cost rate in Swedish kronor per kg steel. The one currency-bearing project measure, so the
    /// measurement carries its currency on the value rather than the view assuming one.
    /// </para>
    /// </summary>
    public sealed record SteelCostRate : DesignRateSlot
    {
        /// <summary>
        /// This is the same label as SteelCo2. The popup tells the two apart only by their Unit.
        /// </summary>
        public override string PopupLabel => "Reinforcement";

        public override string Unit => "SEK/kg";

        public override RateResolution Read(MaterialRateResolution rates) => rates.SteelCostPerKg;

        /// <summary>
        /// "0.##" keeps at most two decimals and drops trailing zeros. For example, 12.50 prints as
        /// "12.5" and 12 prints as "12". It formats with the current culture, so the decimal
        /// separator follows the user's locale.
        /// </summary>
        public override string Format(double value) => value.ToString("0.##", CultureInfo.CurrentCulture);

        public override TResult Match<TResult>(
            Func<SteelCo2Rate, TResult> steelCo2,
            Func<ConcreteCo2Rate, TResult> concreteCo2,
            Func<SteelCostRate, TResult> steelCost,
            Func<ConcreteCostRate, TResult> concreteCost) => steelCost(this);
    }

    /// <summary>
    /// <para>
    /// Concrete cost rate in Swedish kronor per m³ of concrete. The one currency-bearing project measure, so the
    /// measurement carries its currency on the value rather than the view assuming one.
    /// </para>
    /// </summary>
    public sealed record ConcreteCostRate : DesignRateSlot
    {
        public override string PopupLabel => "Concrete";

        public override string Unit => "SEK/m³";

        public override RateResolution Read(MaterialRateResolution rates) => rates.ConcreteCostPerM3;

        public override string Format(double value) => value.ToString("0", CultureInfo.CurrentCulture);

        public override TResult Match<TResult>(
            Func<SteelCo2Rate, TResult> steelCo2,
            Func<ConcreteCo2Rate, TResult> concreteCo2,
            Func<SteelCostRate, TResult> steelCost,
            Func<ConcreteCostRate, TResult> concreteCost) => concreteCost(this);
    }
}
