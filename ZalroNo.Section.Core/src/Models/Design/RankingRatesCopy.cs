using System.Globalization;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Sustainability;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// What a rates pane calls itself, for one objective.
/// </summary>
/// 
/// <remarks>
/// <para>
/// A pane that could not be told apart from its sibling would invite an edit the other one answered to —
/// and an edit that moved one run while the other ranked on without it.
/// </para>
/// </remarks>
public static class RankingRatesCopy
{
    /// <summary>The CO₂ pane's title.</summary>
    public const string Co2Title = "CO₂ rates";

    /// <summary>The cost pane's title.</summary>
    public const string CostTitle = "Prices";

    /// <summary>The per-row reset's tooltip.</summary>
    public const string ResetToDefaults = "Reset to defaults";

    /// <summary>The pane's footer — a dismissal, not an action the engineer would expect an edit to need.</summary>
    public const string Done = "Done";

    /// <summary>A shared row's trigger — the value plus what it opens.</summary>
    public const string Change = "Change…";

    /// <summary>An override's name is never "custom" — it is owned.</summary>
    public const string OwnFigure = "Your own figure";

    /// <summary>A converted price's name is never "custom" either — it is owned, and it is not an estimate.</summary>
    public const string OwnPrice = "Your own price";

    /// <summary>The named price set's own name for itself.</summary>
    public const string Indicative = "ZalroNo indicative";

    /// <summary>A set's owner where it has none.</summary>
    public const string NoPublishedFigure = "n/a";

    /// <summary>The pane's title, for one objective.</summary>
    public static string Title(DesignObjective objective) =>
        objective.Match(
            (DesignObjective.Co2 _) => Co2Title,
            (DesignObjective.Cost _) => CostTitle,
            (DesignObjective.SteelMass _) => null!);

    /// <summary>The pane's note on where its figures come from.</summary>
    public static string Note(DesignObjective objective) =>
        objective.Match(
            (DesignObjective.Co2 _) =>
                "Boverket klimatdatabas 02.07.000, stages A1-A3. A klimatdeklaration may not use the typical values.",
            (DesignObjective.Cost _) => "ZalroNo's indicative prices are not a public source.",
            (DesignObjective.SteelMass _) => null!);

    /// <summary>The dialog's own name, for the same reason the trigger button has a name to give.</summary>
    public static string ChangeAccessibleName(DesignObjective objective) =>
        objective.Match(
            (DesignObjective.Co2 _) => "Change CO₂ rates",
            (DesignObjective.Cost _) => "Change prices",
            (DesignObjective.SteelMass _) => null!);

    /// <summary>The row's own label — <c>S500 reinforcement</c>.</summary>
    public static string RowLabel(DesignRateSlot slot) =>
        slot.PopupLabel;

    /// <summary>
    /// An editable row's code, where the row has one — concrete does; rebar's lives on the group caption above.
    /// </summary>
    public static string? RowCode(DesignRateSlot slot, string concreteGrade) =>
        IsReinforcement(slot) ? null : concreteGrade;

    /// <summary>The caption of the group the row sits in.</summary>
    public static string GroupName(DesignRateSlot slot) =>
        IsReinforcement(slot) ? "Reinforcement" : "Concrete";

    /// <summary>The row's own grade (<c>C35/45</c>).</summary>
    public static string GroupGrade(DesignRateSlot slot, string rebarGrade, string concreteGrade) =>
        IsReinforcement(slot) ? rebarGrade : concreteGrade;

    /// <summary>
    /// Whether the row is reinforcement — and so whether <see cref="GroupGrade"/> names the rebar grade — or
    /// concrete.
    /// </summary>
    public static bool IsReinforcement(DesignRateSlot slot) =>
        slot.Match(
            (DesignRateSlot.SteelCo2Rate _) => true,
            (DesignRateSlot.ConcreteCo2Rate _) => false,
            (DesignRateSlot.SteelCostRate _) => true,
            (DesignRateSlot.ConcreteCostRate _) => false);

    /// <summary>The name a Boverket row ranks under.</summary>
    public static string Boverket(BoverketSteelQuality quality) =>
        $"Boverket, {Word(quality)}";

    /// <summary>The name a Boverket row ranks under, for the concrete column.</summary>
    public static string Boverket(BoverketConcreteColumn column) =>
        $"Boverket, {Word(column)}";

    /// <summary>
    /// The CO₂ pane's one answer to "where do these numbers come from" — one sentence where both rows agree,
    /// one a side where they do not.
    /// </summary>
    public static RatesSources Co2Source(
        SteelCo2Source steel,
        ConcreteRateRow concrete)
    {
        // Null for either hand-figure case, entered or not, so only a published quality can take
        // part in the shared sentence below.
        string? s = steel switch
        {
            SteelCo2Source.Boverket b => Word(b.Quality),
            SteelCo2Source.Custom or SteelCo2Source.CustomNotEntered => null,
            _ => throw new SwitchExpressionException(steel),
        };
        // The cast gives both arms the nullable result type, so an engineer's concrete figure maps
        // to null the same way a steel hand figure does.
        string? c = concrete.Match(
            (ConcreteRateRow.Boverket b) => Word(b.Column),
            (ConcreteRateRow.Engineer _) => null);

        // Both published and the same column — said once, because that is what both of them say. A hand
        // figure on either side forfeits the sentence: naming a published column would claim a provenance
        // the figure does not have.
        if (s is not null && s == c)
        {
            // The words are compared, not the enums: steel conservative and concrete conservative
            // share one sentence. The climate-improved column has no steel counterpart, so it
            // always falls through to per-row names.
            return RatesSources.Shared($"Boverket klimatdatabas, {s} values");
        }

        // Neither side names a published column, so one owned sentence covers both.
        if (s is null && c is null)
        {
            return RatesSources.Shared("Your own figures");
        }

        // From here the two rows differ, for example steel typical against concrete
        // climate-improved, so each row is named on its own.
        string? steelName = steel switch
        {
            SteelCo2Source.Boverket b => Boverket(b.Quality),
            SteelCo2Source.Custom or SteelCo2Source.CustomNotEntered => OwnFigure,
            _ => throw new SwitchExpressionException(steel),
        };
        // The same mapping as the nullable word above, but it gives the full row name instead of
        // the bare column word.
        string concreteName = concrete.Match(
            (ConcreteRateRow.Boverket b) => Boverket(b.Column),
            (ConcreteRateRow.Engineer _) => OwnFigure);
        return RatesSources.PerRow(steelName, concreteName);
    }

    /// <summary>
    /// The cost pane's one answer to the same question.
    /// </summary>
    public static RatesSources CostSource(SteelCostSource steel, ConcreteRateRow concrete)
    {
        // Seeded steel is the only steel case counted as indicative; every other steel source is
        // the engineer's own price.
        bool seeded = steel is SteelCostSource.Seeded;
        bool priceRow = concrete.PriceIsIndicative;
        if (seeded && priceRow)
        {
            // The month is formatted under the invariant culture, so this sentence reads the same
            // whatever the UI language is.
            return RatesSources.Shared($"ZalroNo indicative prices, {PriceLevel}");
        }

        // A concrete row with no price yet keeps the pair from being called entirely the
        // engineer's own.
        if (!seeded && !priceRow && concrete.PricePerM3 is not null)
        {
            return RatesSources.Shared("Your own prices");
        }

        // Reached whenever the two sides disagree, including the case where both are owned but
        // concrete is still unpriced.
        string steelName = seeded ? Indicative : OwnPrice;
        // An unpriced concrete row that is not indicative gets no name, because it has no price to
        // attribute.
        string? concreteName = priceRow ? Indicative : concrete.PricePerM3 is null ? null : OwnPrice;
        return RatesSources.PerRow(steelName, concreteName);
    }

    /// <summary>The word a steel quality goes by.</summary>
    private static string Word(BoverketSteelQuality quality) => quality switch
    {
        BoverketSteelQuality.Typical => "typical",
        BoverketSteelQuality.Conservative => "conservative",
        _ => throw new SwitchExpressionException(quality),
    };

    /// <summary>The word a concrete column goes by.</summary>
    private static string Word(BoverketConcreteColumn column) => column switch
    {
        BoverketConcreteColumn.Typical => "typical",
        BoverketConcreteColumn.Conservative => "conservative",
        BoverketConcreteColumn.KlimatForbattrad => "climate-improved",
        _ => throw new SwitchExpressionException(column),
    };

    /// <summary>The month the indicative prices date from.</summary>
    private static string PriceLevel { get; } =
        DateTime.ParseExact(
            "2026-07",
            "yyyy-MM",
            CultureInfo.InvariantCulture).ToString("MMMM yyyy", CultureInfo.InvariantCulture);
}
