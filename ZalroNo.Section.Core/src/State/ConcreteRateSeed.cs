using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.State;

/// What a picked rate table is before the database reaches the users: the
/// source the user chose in the method card and what the user said for the
/// cost, turned into the table the picker shows and the design runs against.
/// The same pair doubles as the seed a method card offers before anyone has
/// picked a table (ProjectDefaults is the stored pair for the same reason).
public sealed record ConcreteRateSeed(ConcreteCo2Source Co2, ConcreteCostSource Cost)
{
    /// Boverket's typical figure and the published rates: the method card's
    /// entry values, and the rates table before the user has picked one.
    public static ConcreteRateSeed SwedishDefault { get; } =
        new(ConcreteCo2Source.SwedishDefault, ConcreteCostSource.Default);

    public ConcreteRateTable TableFor(string concreteGradeName)
    {
        var grade = ConcreteRateTable.ClassOf(concreteGradeName);
        var table = ConcreteRateTable.PublishedSeed
            .WithActiveConcrete(RowFor(concreteGradeName));
        // Entered turns a zero or non-finite cost into none instead of letting the row's check
        // throw.
        var price = ConcreteRateRow.Entered(Cost.ResolveCostPerM3(grade));
        // Only a cost the user typed counts as the designer's own; every other source is flagged
        // indicative.
        return Cost is ConcreteCostSource.Custom
            ? table.WithPriceOnActive(price)
            : table.WithIndicativePriceOnActive(price);
    }

    /// <summary>
    /// The CO2 figure goes through Entered too, so a custom zero becomes no figure; the quote is
    /// tagged with the grade name and no date.
    /// </summary>
    private ConcreteRateRow RowFor(string concreteGradeName) => Co2 switch
    {
        ConcreteCo2Source.Boverket b => new ConcreteRateRow.Boverket(b.Column),
        ConcreteCo2Source.Custom c   => new ConcreteRateRow.Engineer(
            "Your concrete", ConcreteRateRow.Entered(c.Co2PerM3), concreteGradeName, null),
    };
}
