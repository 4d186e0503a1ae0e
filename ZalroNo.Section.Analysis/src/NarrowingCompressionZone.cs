using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     A compression zone whose width narrows past a constant-width region.
/// </summary>
/// <param name="CentroidDepth">The depth of the zone's centroid.</param>
/// <param name="BlockDepth">The depth of the compression block.</param>
/// <param name="SectionDepth">The depth of the section.</param>
/// <param name="Reduction">The reduction factor.</param>
/// <param name="TaperPastConstantWidth">The taper past the constant-width region.</param>
/// <param name="PlateauFactor">The plateau factor.</param>
public sealed record NarrowingCompressionZone(
    Length CentroidDepth,
    Length BlockDepth,
    Length SectionDepth,
    double Reduction,
    double TaperPastConstantWidth,
    double PlateauFactor);
