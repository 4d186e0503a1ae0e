using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.Services;

// Whether the topping mesh the operator entered can be placed at all, and if not, why.
//
// The checks run in order and the first that fails is reported:
//   1. A diameter of zero or less is not a bar.
//   2. A negative cover.
//   3. A spacing that does not exceed the bar diameter by the 2 mm clearance.
//   4. A spacing that puts more bars across the width than are drawn.
//   5. A cover that, with the bar's diameter, does not fit inside the thickness.
public static class ToppingMeshFit
{
    // null where the mesh fits.
    public static string? FaultOf(ToppingMeshState mesh,
                                  double toppingThickness_mm, double width_mm)
    {
        // Zero itself is refused, not only negative diameters.
        if (mesh.Diameter_mm <= 0)
            return ToppingMeshCopy.NoDiameter;

        // A cover of exactly 0 mm passes; only a cover below zero is refused.
        if (mesh.Cover_mm < 0)
            return ToppingMeshCopy.NegativeCover;

        // Checked before the bar count, so a spacing too tight for the bars is not
        // reported as a mesh that merely places too many of them.
        if (mesh.Spacing_mm < mesh.Diameter_mm + 2)
            return ToppingMeshCopy.SpacingBelowClearance;

        // The count is worked out again only for the message. A null count is worded as "too
        // many".
        if (SlabRepresentativeBars.ExceedsCeiling(mesh.Spacing_mm, width_mm))
            return ToppingMeshCopy.BarsAboveCeiling(SlabRepresentativeBars.CountFor(mesh.Spacing_mm, width_mm), width_mm);

        // The depth, and only the depth: a sheet that does not divide evenly along the
        // face is not refused here.
        if (mesh.Cover_mm + mesh.Diameter_mm > toppingThickness_mm)
            return ToppingMeshCopy.OutsideTheTopping(mesh, toppingThickness_mm);

        // Every bound passes on equality. For example, Ø10 at 12 mm spacing and 30 mm cover fits a
        // 40 mm topping.
        return null;
    }
}
