using System.Globalization;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services;

// The words the refusal shows, held apart from the judgement so they are asserted
// exactly — and so a mesh that places too many bars is told apart from one that cannot
// be placed at all.
public static class ToppingMeshCopy
{
    // The first two are the same sentences ToppingMeshFit produces — here so one source
    // owns them.
    public const string NoDiameter = "The topping mesh has no bar diameter. Enter one, or remove the mesh.";
    /// <summary>
    /// These are asserted word for word, so changing a sentence means changing the tests that quote
    /// it.
    /// </summary>
    public const string NegativeCover = "The topping mesh's cover is below zero. Enter a cover of 0 mm or more.";

    // The clearance is stated by the validation's own text.
    public static string SpacingBelowClearance =>
        "The topping mesh's spacing must exceed its bar diameter by at least " +
        PlacementEnvironment.MinimumClearanceText + ".";

    /// <summary>
    /// The invariant culture keeps a decimal point whatever the user's locale, so the words can be
    /// asserted exactly. A width of 1200.25 reads "1200.3". The ceiling in the sentence is the
    /// literal 100 passed here.
    /// </summary>
    public static string BarsAboveCeiling(int? count, double width_mm) =>
        string.Format(CultureInfo.InvariantCulture,
            "The topping mesh's spacing puts {0} bars across the {1:0.#} mm slab, more than {2}. Increase the spacing.",
            count?.ToString(CultureInfo.InvariantCulture) ?? "too many",
            width_mm, 100);
    /// <summary>
    /// For example, Ø12 at 35 mm cover in a 45 mm topping reads "needs 47 mm, and the topping is 45
    /// mm thick".
    /// </summary>
    public static string OutsideTheTopping(ToppingMeshState mesh,
                                           double toppingThickness_mm) =>
        string.Format(CultureInfo.InvariantCulture,
            "The topping mesh does not fit in the topping: Ø{0:0.#} at {1:0.#} mm cover needs {2:0.#} mm, and the topping is {3:0.#} mm thick. Reduce the cover or the bar, or thicken the topping.",
            mesh.Diameter_mm, mesh.Cover_mm,
            mesh.Cover_mm + mesh.Diameter_mm, toppingThickness_mm);
}
