namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>
/// A cross-section's stress or strain field made drawable: the triangles that
/// carry the quantity, gathered into the bands of a coloured, labelled legend
/// and set beside the scale's extremes, so the view can shade the mesh.
/// </summary>
/// <param name="Kind">Which field this is, so the caller keeps or drops it against the shell's selection.</param>
/// <param name="Bands">The triangles of the field, gathered per value band in legend order.</param>
/// <param name="Scale">The colour legend the bands are shaded by.</param>
/// <param name="Symbol">The quantity's symbol, written before a value.</param>
/// <param name="Unit">The unit a value is read in, written after it.</param>
/// <param name="Decimals">How many decimals a value is written to, fixed per measure.</param>
/// <param name="Minimum">The least value of the scale, in <paramref name="Unit"/>.</param>
/// <param name="Maximum">The greatest value of the scale, in <paramref name="Unit"/>.</param>
/// <param name="BasisNote">What the drawn values were read off, and what the field leaves out.</param>
public sealed record MeshFieldRenderModel(
    MeshFieldKind Kind,
    IReadOnlyList<MeshFieldBand> Bands,
    MeshFieldScale Scale,
    string Symbol,
    string Unit,
    int Decimals,
    double Minimum,
    double Maximum,
    string BasisNote)
{
    /// <summary>
    /// Writes a value at the number of decimals this measure is read to.
    /// </summary>
    public string Format(double value) => value.ToString($"F{Decimals}");
}
