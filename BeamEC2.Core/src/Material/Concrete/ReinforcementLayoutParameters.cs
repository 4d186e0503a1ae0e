/*
 * Stores the chosen bar and shear diameters, the cover and the actual spacings, and gives static
 * helpers that compute required centre-to-centre spacings from national annex factors. Each helper
 * takes the largest of three clear-spacing limits and adds the bar diameter. For layers, the
 * Norwegian 2018 annex can also cap the result.
 */
using UnitsNet.Units;

namespace BeamEC2.Core.Material.Concrete;
using UnitsNet;

[DataContract]
public readonly record struct ReinforcementLayoutParameters(
    [property: DataMember] Length ReinforcementDiameter,
    [property: DataMember] Length ShearDiameter,
    [property: DataMember] Reporting.Calculation<Length> ActualCover,
    [property: DataMember] Length ActualBarCenterSpacing,
    [property: DataMember] Length ActualLayerCenterSpacing)
{
    public static Length GetRequiredBarCenterSpacing(Length diameter, Length aggregateSize, Eurocode.NationalAnnex.INationalAnnex nationalAnnex)
    {
        // The clear spacing is the largest of k1 times the diameter, the aggregate size plus k2,
        // and 20 mm; with k1 = 1, k2 = 5 mm, a 16 mm aggregate and a 25 mm bar, that is max(25,
        // 21, 20) = 25 mm, so 50 mm centre to centre.
        var min = new[]
        {
            nationalAnnex.chp82_k1_bar * diameter,
            aggregateSize + nationalAnnex.chp82_k2,
            20.Millimeters()
        };

        return diameter + min.Max();
    }


    public static Length GetRequiredLayerCenterSpacing(Length diameter, Length aggregateSize, Eurocode.NationalAnnex.INationalAnnex nationalAnnex)
    {
        var min = new[]
        {
            nationalAnnex.chp82_k1_layer * diameter,
            aggregateSize + nationalAnnex.chp82_k2,
            20.Millimeters()
        };


        var spacing = diameter + min.Max();

        // The annex is matched by Name, and for bars up to phi_large the spacing is capped at
        // diameter plus 32 mm, so a 25 mm bar gets at most 57 mm.
        if (nationalAnnex.Name == Eurocode.NationalAnnex.NorwegianNationalAnnex2018.Instance.Name &&
            diameter <= nationalAnnex.phi_large)
        {
            return MathHelper.Min(diameter + 32.Millimeters(), spacing);
        }

        return spacing;
    }
}
