namespace ZalroNo.Section.Core.State;

/// <summary>
/// The shared phrasing of a measured geometry's provenance - the one string
/// two differently-styled provenance surfaces both read, so the words
/// themselves never drift between them.
/// </summary>
public static class GeometryProvenanceCopy
{
    /// <summary>The caption line a measured-from-a-published-profile note opens with.</summary>
    public static string MeasuredFromCatalogProfile(string citation) =>
        $"Measured from {citation}.";

    /// <summary>
    /// The caption line a measured-from-a-traced-drawing note opens with;
    /// the closure and declaration sentences follow it, and either or both
    /// may be empty for a drawing that declared nothing and closed on its own.
    /// </summary>
    public static string MeasuredFromTracedDrawing(string file, string layer, string closureSentence, string declarationSentence) =>
        $"Measured from {file}, layer {layer}{Facts(closureSentence, declarationSentence)}";

    /// <summary>
    /// <see cref="MeasuredFromTracedDrawing"/>'s twin for a drawing whose closed
    /// ring has since been edited - <paramref name="layer"/> names the layer the
    /// original was traced from.
    /// </summary>
    public static string MeasuredFromEditedDrawing(string file, string layer, string closureSentence, string declarationSentence) =>
        $"Measured from an edit of the boundary in {file}, layer {layer}{Facts(closureSentence, declarationSentence)}";

    /// <summary>
    /// Blank sentences are dropped, each kept one gets a "; " prefix, and the period is always
    /// added. ("closes", "") gives "; closes." and ("", "") gives just ".".
    /// </summary>
    private static string Facts(params string[] sentences) =>
        string.Concat(string.Concat(sentences.Where(s => !string.IsNullOrEmpty(s)).Select(s => $"; {s}")), ".");

    /// <summary>What every other geometry kind's provenance caption reads.</summary>
    public static string MeasuredFromOwnBoundary() =>
        "Measured from the section's own boundary.";
}
