namespace ZalroNo.Section.Core.Services.Import;

using System.Collections.Immutable;
using ZalroNo.Section.Core.State;

/// <summary>
/// The stage between what the drawing says and the state a sketch is made of.
/// </summary>
public sealed record TracedSection(GeometryState Geometry, ImmutableList<ReinforcementBarState> Bars,
    PrestressLayout Strands, string? StrandGrade = null);
