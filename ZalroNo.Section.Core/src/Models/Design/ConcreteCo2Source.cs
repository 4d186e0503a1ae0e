/*
 * Chooses where concrete CO2 per m3 comes from, either a Boverket database column or a fixed
 * custom figure; the private constructor limits it to these two cases.
 */
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Sustainability;

namespace ZalroNo.Section.Core.Models.Design;

public abstract record ConcreteCo2Source
{
    private ConcreteCo2Source() { }

    public sealed record Boverket(BoverketConcreteColumn Column) : ConcreteCo2Source;

    public sealed record Custom(double Co2PerM3) : ConcreteCo2Source;

    /// <summary>
    /// Custom ignores the grade; Boverket returns null without a grade, otherwise whatever the
    /// database lookup gives.
    /// </summary>
    public double? ResolveCo2PerM3(ConcreteStrengthClass? grade) =>
        this switch
        {
            Custom c => c.Co2PerM3,
            Boverket b when grade is { } g
                => BoverketClimateDatabase_2026_01.TryConcreteCo2PerM3(g, b.Column),
            Boverket _ => null,
        };

    public static ConcreteCo2Source SwedishDefault { get; } =
        new Boverket(BoverketConcreteColumn.Typical);
}
