/*
 * Holds a prestressed section, a stress per level keyed by Guid, and a cancellable callback that
 * returns a section for a given Guid-to-strand mapping.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;
public sealed record StrandStage(
    PrestressedSection Section,
    ImmutableDictionary<Guid, Pressure> StressPerLevel,
    Func<Func<Guid, SteelStrand>, CancellationToken, PrestressedSection> Restrand);
