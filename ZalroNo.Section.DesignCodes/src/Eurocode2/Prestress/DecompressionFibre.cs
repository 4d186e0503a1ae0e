using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// One fibre the decompression check reads, in the section's axes, with the letters naming those axes.
/// </summary>
public sealed record DecompressionFibre(Length X, Length Y, SectionAxisLetters Axes);
