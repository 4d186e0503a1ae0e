using System.Collections.Immutable;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The camber, shown as its total and the parts that add up to it.
/// </summary>
public sealed record CamberDerivation(
    PopupContent Total,
    ImmutableArray<CamberPartDerivation> Parts);

/// <summary>
/// One contribution to the camber: its name, a one-line description, its displayed value, its signed figure in millimetres and the slices it is broken down into.
/// </summary>
public sealed record CamberPartDerivation(
    string Name,
    string Description,
    string Value,
    double Value_mm,
    ImmutableArray<CamberSectionRow> Sections);

/// <summary>
/// One slice of a camber part, one row of its table: its position, its length, the unit moment, the curvature and the camber the slice adds.
/// </summary>
public sealed record CamberSectionRow(
    string X_m,
    string Length_m,
    string UnitMoment_m,
    string Curvature,
    string Contribution_mm);
