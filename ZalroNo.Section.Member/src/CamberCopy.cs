/*
 * Holds fixed report text for each camber component as constants, plus two methods that build
 * deflection text around a place the caller supplies.
 */
namespace ZalroNo.Section.Member;

/// <summary>
/// The text the camber report prints for each component.
/// </summary>
internal static class CamberCopy {
    public const string Total = "Camber at midspan, up positive; the creep and shrinkage parts each carry the prestress loss they cause";
    public const string Prestress = "Camber from the prestress after relaxation; in a cracked section, also from the stresses the crack releases";
    public const string SelfWeight = "Camber from the self-weight";
    public const string Topping = "Camber from the topping's weight";
    /// <summary>
    /// The two cut-off labels are short phrases, not full sentences like the other entries.
    /// </summary>
    public const string CreepCutOff = "creep scatter, 8 in 10";
    public const string ShrinkageCutOff = "shrinkage scatter, 8 in 10";
    /// <summary>
    /// Spread and the two range ends cover only the creep and shrinkage scatter, at the same
    /// 8-in-10 level as the cut-off labels.
    /// </summary>
    public const string Spread = "How far the scatter of creep and shrinkage alone moves the camber, either way, in 8 cases in 10";
    public const string RangeLow = "Lower end of the range the camber could take from the scatter of creep and shrinkage";
    public const string RangeHigh = "Upper end of the range the camber could take from the scatter of creep and shrinkage";
    public const string AddedLoads = "Camber from the added loads";
    public const string Creep = "Camber from creep, with the prestress loss it causes";
    public const string CompositeCreep = "Camber from creep on the composite section, with the prestress loss it causes";
    public const string DifferentialShrinkage = "Camber from differential shrinkage between topping and slab, including the creep of its stresses";
    public const string CompositeShrinkage = "Camber from uniform shrinkage of the composite section, with the prestress loss it causes";
    public const string ShorteningAtSlabCentroid = "Composite shortening integrated along the span at the centroid of the precast slab";
    public const string Shrinkage = "Camber from shrinkage, with the prestress loss it causes";
    /// <summary>
    /// The argument goes right after the word Deflection, so Final("at midspan") gives "Deflection
    /// at midspan at the end of the design working life...".
    /// </summary>
    public static string Final(string at) => $"Deflection {at} at the end of the design working life under the sustained loads, up positive";
    /// <summary>
    /// Built the same way as Final, but for the moment the finishes go on.
    /// </summary>
    public static string FinishesOn(string at) => $"Deflection {at} as the finishes go on, at the start of final short, up positive";
}
