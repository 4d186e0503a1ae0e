using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The topping's words, in the same place its section's are, so that the view and the
/// presenter already speaking of it say the same.
/// </summary>
public static class StructuralToppingCopy {
    /// <summary>
    /// The view and the presenter both read these constants, so changing one changes what both
    /// show.
    /// </summary>
    public const string Heading = "Structural topping";
    public const string CastLabel = "Cast on the slab";
    public const string ThicknessLabel = "Thickness";

    /// <summary>
    /// This label pairs with NoCastingAgeAssumed, which is shown while no age is stated.
    /// </summary>
    public const string CastingAgeLabel = "Cast at slab age";
    public const string DaysBeforeItActsLabel = "Acts compositely after";

    /// <summary>
    /// Shown when no casting age is stated: without it the stresses of the serviceability
    /// limit states are not checked, and this says both.
    /// </summary>
    public const string NoCastingAgeAssumed = "No casting age is assumed. The SLS stresses are not checked until one is stated.";

    public const string MeshLabel = "Mesh in the topping";
    public const string MeshDiameterLabel = "Bar diameter";
    public const string MeshSpacingLabel = "Spacing";
    public const string MeshCoverLabel = "Cover to top";

    public const string LinksAcrossLabel = "Links cross the interface";
    /// <summary>
    /// The hint stays beside LinksAcrossLabel because the links count as interface steel only when
    /// anchored on both sides.
    /// </summary>
    public const string LinksAcrossHint = "The member's links count as steel crossing the interface. Each link must be anchored in the topping as well as in the beam (6.2.5(1)).";

    public const string ConcreteLabel = "Concrete";
    public const string InterfaceLabel = "Interface";

    /// <summary>
    /// There is one caption for each InterfaceRoughness value, matched by Of. A value with no arm
    /// there makes Of throw at run time.
    /// </summary>
    public const string VerySmooth = "Very smooth";
    public const string Smooth = "Smooth";
    public const string Rough = "Rough";
    public const string Indented = "Indented";

    /// <summary>
    /// Like the casting-age notice, this says both that nothing is assumed and which check waits on
    /// the choice.
    /// </summary>
    public const string NoRoughnessAssumed = "No roughness is assumed. Interface shear is not checked until one is chosen.";

    /// <summary>
    /// Why a basic load's loading condition has to be stated at all, beside the control that
    /// states it.
    /// </summary>
    public const string LoadingConditions = "Each basic load states its loading condition on the Forces page: I on the slab alone, II on the composite section.";

    /// <summary>
    /// What the unit's picture beside the topping's is, so that it is not mistaken for one
    /// the composite section can be checked from.
    /// </summary>
    public const string PropertiesAreTheUnitsAlone = "These are the unit's properties alone, without the topping. The checks on the composite section use the unit and the topping together.";

    /// <summary>
    /// The caption of an interface roughness, as quoted beside <see cref="InterfaceLabel"/>.
    /// </summary>
    public static string Of(InterfaceRoughness roughness) => roughness switch {
        InterfaceRoughness.VerySmooth => VerySmooth,
        InterfaceRoughness.Smooth => Smooth,
        InterfaceRoughness.Rough => Rough,
        InterfaceRoughness.Indented => Indented,
    };
}
