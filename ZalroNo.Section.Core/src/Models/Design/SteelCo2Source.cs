using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Where the steel-reinforcement CO2 figure of a run comes from.
///
/// It is the same question as <see cref="SteelCostSource"/> asks about cost, and it follows the
/// same shape: a closed set of sources, so the figure's provenance is part of the design record.
/// </summary>
/// 
/// <remarks>
/// A record hierarchy rather than an enum, because one of the sources carries a value.
/// </remarks>
public abstract record SteelCo2Source
{
    /// <summary>
    /// Private, so only the nested records can derive. The set of sources stays closed, and the
    /// switch in ResolveCo2PerKg covers every case.
    /// </summary>
    private SteelCo2Source()
    {
    }

    /// <summary>The Swedish figure for hot-rolled Ks 500 S reinforcing bar.</summary>
    public static SteelCo2Source SwedishDefault { get; } = new Boverket(BoverketSteelQuality.Typical);

    /// <summary>A figure the user entered; a figure that is not finite and above zero gives <see cref="CustomNotEntered"/>.</summary>
    /// 
    /// <remarks>
    /// The same discipline as <see cref="SteelCostSource.Entered"/>.
    /// </remarks>
    public static SteelCo2Source Entered(double? co2PerKg) =>
        co2PerKg is { } value && IsAFigure(value)
            ? new Custom(value)
            : new CustomNotEntered();

    /// <summary>
    /// Entered and the Custom constructor share this test, so Entered never reaches the throw. NaN,
    /// infinities, 0 and -1.5 all become CustomNotEntered.
    /// </summary>
    private static bool IsAFigure(double value) => double.IsFinite(value) && value > 0d;

    /// <summary>The CO2 figure in kilograms carbon dioxide equivalent per kilogram of steel; <see langword="null"/> when a <see cref="CustomNotEntered"/> run did not supply a figure.</summary>
    public double? ResolveCo2PerKg() =>
        this switch
        {
            Custom custom => custom.Co2PerKg,
            CustomNotEntered => null,
            Boverket boverket => BoverketClimateDatabase_2026_01.RebarCo2PerKg(boverket.Quality),
            _ => throw new SwitchExpressionException(this)
        };

    /// <summary>The Swedish figure, chosen by quality.</summary>
    public sealed record Boverket(BoverketSteelQuality Quality) : SteelCo2Source;

    /// <summary>A figure the user entered - a mill certificate, or a product-category declaration.</summary>
    public sealed record Custom : SteelCo2Source
    {
        public Custom(double Co2PerKg)
        {
            // Direct construction throws instead of falling back to CustomNotEntered. Entered is
            // the route for raw input.
            if (!IsAFigure(Co2PerKg)) throw new ArgumentOutOfRangeException(nameof(Co2PerKg), Co2PerKg, "A custom steel CO2 figure is above 0.");
            this.Co2PerKg = Co2PerKg;
        }

        public double Co2PerKg { get; }

        /// <summary>
        /// Keeps the positional pattern Custom(var co2) working, which the explicit constructor
        /// does not generate.
        /// </summary>
        public void Deconstruct(out double Co2PerKg) => Co2PerKg = this.Co2PerKg;
    }

    /// <summary>The user chose to run custom by CO2 but supplied no figure - a hole in a sweep, not a failure.</summary>
    public sealed record CustomNotEntered : SteelCo2Source;
}
