/*
 * Pairs each strut-angle reading with the 2023 clause it cites: shear alone, or torsion with or
 * without shear.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

internal sealed record StrutAngleReader
{
    StrutAngleReader(string clause2023) => Clause2023 = clause2023;

    public string Clause2023 { get; }

    public static StrutAngleReader Shear { get; } = new("EC2 8.2.3(4)");

    public static StrutAngleReader TorsionOrBoth { get; } = new("EC2 8.3.4(4)");
}
