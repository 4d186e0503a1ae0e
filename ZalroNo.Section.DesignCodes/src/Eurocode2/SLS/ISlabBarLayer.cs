namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>One bar layer of a slab: bar diameter, spacing, area per metre and height above the bottom fibre.</summary>
public interface ISlabBarLayer
{
    double Diameter_mm { get; }

    double Spacing_mm { get; }

    double Depth_Y_mm { get; }

    double AsPerMetre_mm2 { get; }
}
