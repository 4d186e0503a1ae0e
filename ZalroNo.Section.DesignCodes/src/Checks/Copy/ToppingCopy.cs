using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// User-facing wording of the structural topping check.
///
/// <para>Condition I is the slab alone under the loads it carries before the topping acts;
/// condition II is the composite section under the later loads, together with the differential
/// shrinkage between the two concretes.</para>
/// </summary>
public static class ToppingCopy {

    /// <summary>Shown when the topping has no thickness.</summary>
    public const string NoThickness = "The structural topping has no thickness. "
        + "Enter its thickness, or remove the topping.";

    /// <summary>Shown when a topping sits on a slab that carries no prestress.</summary>
    public const string NeedsPrestress = "A structural topping is cast on a prestressed slab. "
        + "Add strands, or remove the topping.";

    /// <summary>Shown when the interface roughness is not stated.</summary>
    public const string NoRoughness = "The interface roughness is not stated. "
        + "Choose it on the Geometry page.";

    /// <summary>No compression across the interface is counted in its shear resistance.</summary>
    public const string NormalStressNotCounted = "No compression across the interface is counted.";

    /// <summary>
    /// Why the uncracked reading of the staged stresses was not kept: they exceed the tensile
    /// strength of a concrete.
    /// </summary>
    public const string StagedStressCracked = "The staged stresses exceed the tensile strength of a "
        + "concrete, so the uncracked reading does not hold.";

    /// <summary>
    /// What the stress rows say when their staged reading is cracked: condition I is read on the
    /// slab alone and uncracked, condition II on the cracked composite.
    /// </summary>
    public const string CrackedStagedState = "Cracked staged state: condition I uncracked on the slab "
        + "alone, condition II and the differential shrinkage on the cracked composite.";

    /// <summary>
    /// A figure read in the same cracked staged state as the neutral-axis depth; see
    /// <see cref="CrackedStagedState"/>.
    /// </summary>
    public const string InTheCrackedStagedState = "Read in the same cracked staged state as $x$.";

    /// <summary>
    /// This is a lower-case phrase, unlike the full sentences around it.
    /// TendonStressInTheUncrackedStagedState is the full-sentence wording of the same stress.
    /// </summary>
    public const string TendonStressBeforeCracking = "tendon stress before cracking";

    public const string TendonStressInTheUncrackedStagedState =
        "Tendon stress in the uncracked staged state the crack opens from.";

    /// <summary>
    /// The concrete strain at the tendon in the uncracked staged state the crack opens from.
    /// </summary>
    public const string ConcreteStrainInTheUncrackedStagedState = "Concrete strain at the tendon "
        + "in the uncracked staged state the crack opens from, compression positive.";

    public const string SlabAloneStep = "Stress under the loads on the slab alone (condition I)";

    public const string CompositeStep = "Stress under the loads on the composite section (condition II)";

    /// <summary>The step title of the stresses under both loading conditions and the differential shrinkage.</summary>
    public const string StagedStressStep =
        "Stress under the loads in both loading conditions and the differential shrinkage";

    /// <summary>
    /// These are peak-value step titles. GovernsInTheTopping and PeakTensionInTheTopping state
    /// which layer holds the peak.
    /// </summary>
    public const string SlabCompressionStep = "Peak compressive stress in the slab";

    public const string ToppingCompressionStep = "Peak compressive stress in the topping";

    public const string BarStressStep = "Peak reinforcement stress";

    public const string TendonStressStep = "Peak strand stress";

    public const string GovernsInTheTopping = "The peak compression is in the topping.";

    public const string PeakTensionInTheTopping = "The peak tension is in the topping.";

    public const string CompositeShearZeroInEveryCombination =
        "Shear on the composite section (condition II) is zero in every ULS combination.";

    /// <summary>
    /// This explains a factor set to 1. The text claims that treating the whole compression zone as
    /// topping is conservative.
    /// </summary>
    public const string WholeCompressionInTheTopping = "Taken as 1, as if the whole compression zone "
        + "lay in the topping. This is conservative.";

    public const string InterfaceLeverArm =
        "Lever arm of the composite section at the interface.";

    public const string SlabAloneBendingNotChecked = "The slab alone is not checked in bending "
        + "under the loads it carries before the topping acts (condition I).";

    public const string CompositeEffectiveDepth =
        "Effective depth of the composite section, on which $M_{\\mathrm{Rd}}$ is read.";

    /// <summary>
    /// CompositeShearDepth gives the reason for the composite depth: the topping acts at the
    /// ultimate limit state, as it does for bending.
    /// </summary>
    public const string CompositeShearDepthStep = "Effective depth of the composite section";

    public const string CompositeConcreteAreaStep = "Concrete area of the composite section";

    public const string CompositeShearDepth = "The topping acts with the slab at the ultimate limit "
        + "state, as it does for the moment resistance.";

    /// <summary>
    /// These three notes justify reading on the slab alone, and each states that the result is on
    /// the safe side. Use them only where that reading over-states the effect.
    /// </summary>
    public const string UncrackedShearOnTheSlabAlone = "Uncracked in bending, the shear is read on "
        + "the slab alone under the whole combination. This over-states the principal tension under "
        + "the loads on the composite section (condition II), so it is on the safe side.";

    public const string SlabAloneOverStatesTheStress = "Read on the slab alone under the whole "
        + "combination. This over-states the tension under the loads on the composite section "
        + "(condition II), so it is on the safe side.";

    public const string SlabAloneWithoutTheTopping = "Read on the slab alone, without the resistance "
        + "the topping adds, which is on the safe side.";

    /// <summary>
    /// This pairs with SlabSealed. Either missing input stops the differential shrinkage, and each
    /// message names the page where that input is entered.
    /// </summary>
    public const string NoCastingAge = "The slab age at which the topping is cast is not stated, "
        + "so its differential shrinkage is not computed. State it on the Geometry page.";

    /// <summary>Shown when the slab has no drying perimeter, so its shrinkage cannot be computed.</summary>
    public const string SlabSealed = "The slab has no drying perimeter, so its shrinkage under the "
        + "topping is not computed. State its drying exposure on the Creep & Shrinkage page.";

    /// <summary>
    /// This is the age-adjusted modulus, not the mean modulus worded by SlabMeanModulus. The two
    /// step titles must not be swapped.
    /// </summary>
    public const string SlabModulusStep = "Age-adjusted modulus of the slab concrete";

    public const string ToppingModulusStep = "Age-adjusted modulus of the topping concrete";

    /// <summary>Names the loads whose loading condition is not stated.</summary>
    public static string UnstatedLoads(IReadOnlyList<string> loads) =>
        $"No loading condition is stated for {Join(loads)}. State it on the Forces page.";

    /// <summary>Names the combinations entered as forces, from which no loading condition can be read.</summary>
    public static string DirectForces(IReadOnlyList<string> combinations) =>
        $"{Join(combinations)} {(combinations.Count == 1 ? "is" : "are")} entered as forces, so no "
        + $"loading condition can be read. Build {(combinations.Count == 1 ? "it" : "them")} from basic loads.";

    /// <summary>Shown when the topping is cast no earlier than the age the long-term stresses are read at.</summary>
    public static string CastAfterTheReadAge(double t_c, double t) =>
        $"The topping is cast at slab age {Number(t_c)} days, not before the age of {Number(t)} days the "
        + "long-term stresses are read at. State an earlier casting age on the Geometry page.";

    /// <summary>Shown when the topping is cast before the slab starts drying.</summary>
    public static string CastBeforeDrying(double t_c, double t_s) =>
        $"The topping is cast at slab age {Number(t_c)} days, before the slab starts drying at "
        + $"{Number(t_s)} days. State a later casting age on the Geometry page.";

    /// <summary>
    /// Why no differential shrinkage is reported where it cannot be computed.
    /// </summary>
    public static string DifferentialShrinkageOutsideDomain(string reason) =>
        "The differential shrinkage of the topping is not computed. " + reason;

    /// <summary>
    /// grade is appended as given and followed by a full stop, so pass it without one.
    /// ToppingMeanModulus follows the same rule.
    /// </summary>
    public static string SlabMeanModulus(string grade) =>
        "Mean modulus of elasticity of the slab concrete, " + grade + ".";

    public static string ToppingMeanModulus(string grade) =>
        "Mean modulus of elasticity of the topping concrete, " + grade + ".";

    /// <summary>
    /// The slab's creep coefficient, from the age at which the topping is cast to the age the
    /// long-term stresses are read at.
    /// </summary>
    public static string SlabCreep(double t_c, double t, string clause) =>
        $"Creep coefficient of the slab concrete from slab age {Number(t_c)} days, when the topping "
        + $"is cast, to {Number(t)} days ({clause}).";

    /// <summary>The topping's creep coefficient, from the age it starts drying to the given age.</summary>
    public static string ToppingCreep(double t_s, double age, string clause) =>
        $"Creep coefficient of the topping concrete from age {Number(t_s)} days, when it starts "
        + $"drying, to age {Number(age)} days ({clause}).";

    /// <summary>
    /// The sentence says the topping dries from its top face only. h0 must be worked out for that
    /// one drying face, or the wording misstates it. h0 is in millimetres.
    /// </summary>
    public static string ToppingShrinkage(double age, double h0, string clause) =>
        $"Shrinkage of the topping concrete at age {Number(age)} days, h0 = {Number(h0)} mm as it "
        + $"dries from its top face only ({clause}).";

    /// <summary>
    /// t is in days and is printed through Number, as the ages in SlabCreep are.
    /// </summary>
    public static string SlabShrinkage(double t, string clause) =>
        $"Shrinkage of the slab concrete at age {Number(t)} days ({clause}).";

    /// <summary>The slab's shrinkage at the age the topping is cast.</summary>
    public static string SlabShrinkageAtCasting(double t_c, string clause) =>
        $"Shrinkage of the slab concrete at age {Number(t_c)} days, when the topping is cast ({clause}).";

    /// <summary>
    /// h_mm is the slab depth in millimetres, printed through Number, so 200.0 shows as "200".
    /// </summary>
    public static string SizeFactorAtTheSlabDepth(double h_mm) =>
        "Read at the slab's depth, $h$ = " + Number(h_mm) + " mm.";

    /// <summary>
    /// Invariant culture keeps a decimal point whatever the user's locale. "0.#" keeps at most one
    /// decimal and drops a trailing zero: 28.0 prints "28", 3.14 prints "3.1". Every age and depth
    /// in these sentences goes through it.
    /// </summary>
    static string Number(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>
    /// Needs at least one name, because an empty list throws from Last(). One name stands alone,
    /// two give "A and B", three give "A, B and C", with no comma before "and".
    /// </summary>
    static string Join(IReadOnlyList<string> names) => names.Count == 1
        ? names[0]
        : string.Join(", ", names.Take(names.Count - 1)) + " and " + names.Last();
}
