namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Renders where the shear geometry's web width was measured, as words.
/// </summary>
public static class WebWidthProvenanceText
{
    /// <summary>
    /// Describes the web width of <paramref name="geom" />, naming the coordinate with the section's axis letters.
    /// </summary>
    public static string WebWidthProvenance(this SectionShearGeometry geom, SectionAxisLetters letters)
    {
        // For Vx the width is a vertical extent located by the horizontal coordinate, so Vx pairs
        // the horizontal letter with "height".
        var coordinateName = geom.Axis is ShearAxis.Vx ? letters.Horizontal : letters.Vertical;
        var coordinateWord = geom.Axis is ShearAxis.Vx ? "height" : "width";
        // The face named lies opposite the compression fibre: compression at the max fibre gives
        // the left face or base.
        var face = geom.Axis is ShearAxis.Vx
            ? geom.Band.CompressionAtMaxFibre ? "the left face" : "the right face"
            : geom.Band.CompressionAtMaxFibre ? "the section base" : "the section top";
        return $"Narrowest concrete {coordinateWord} from {face} to the compression chord at {coordinateName} = {geom.Band.Chord.Millimeters:F0} mm (EN 1992-1-1 §6.2.3(3)), measured at {coordinateName} = {geom.GoverningWebLevel.Millimeters:F0} mm.";
    }
}
