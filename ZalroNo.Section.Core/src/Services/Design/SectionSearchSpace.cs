using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The search's start and its box.</summary>
/// <param name="Seed">The search's starting genome.</param>
/// <param name="Bounds">The bounds of the gene space.</param>
public sealed record SectionSearchSpace(SectionGenome Seed, SectionGenomeBounds Bounds);
