using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The camber column's total row. Up and down shade against the parts'
/// shared scale; the signed value is what prints.
/// </summary>
public sealed record CamberTotalRow(string Name, string Value, double Up, double Down);

/// <summary>
/// One piece that rests on this stage, and the camber it sits at.
/// </summary>
public sealed record CamberRestsOn(string Name, string Value);
