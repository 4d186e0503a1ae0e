namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// EN 1992-1-1 8.2(2): the clear distance between bars is at least k1·φ; a national annex may set
// k1 for bars within one horizontal layer and for bars in different layers.
public sealed record BarClearSpacingK1(double WithinLayer, double BetweenLayers);
