using System;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
///     A corner of a nested opening as stated: the two coordinates as the table displays
///     them, millimetres along each axis of the section's named coordinate system, and null
///     where a column has been left blank. Absence is its own state here. The geometry
///     editor offers no "unstated" entry, so a blank coordinate is the signal that a corner
///     is not yet stated, rather than a value the user chose.
/// </summary>
public readonly partial record struct OutlineCorner(double? X_mm, double? Y_mm)
{
    /// <summary>Whether both coordinates are filled in.</summary>
    public bool IsStated => X_mm.HasValue && Y_mm.HasValue;

    /// <summary>
    ///     The corner as the geometry model stores it, converted once to the model's own unit.
    ///     Throws on a blank coordinate: a corner unstated by its table has no position, and a
    ///     value taken from it is a program error, not a state to carry on from.
    /// </summary>
    public Point AsPoint => IsStated
        ? new Point(Length.FromMillimeters(X_mm!.Value), Length.FromMillimeters(Y_mm!.Value))
        : throw new InvalidOperationException(
            "A corner with a blank coordinate has no position. Ask IsStated first.");
}
