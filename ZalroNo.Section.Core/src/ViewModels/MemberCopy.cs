using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The wording of a fire member's support conditions, bracing, and wall exposure.
/// </summary>
/// <remarks>
/// The names are the presentation layer's, not the design code's, so that the names and the
/// notes beside the controls are defined once and hold one another to the same text.
/// </remarks>
public static class MemberCopy
{
    /// <summary>The key's <see cref="SupportCondition.SimplySupported" /> end.</summary>
    public const string SimplySupported = "Simply supported";

    /// <summary>The key's <see cref="SupportCondition.Continuous" /> end.</summary>
    public const string Continuous = "Continuous";

    /// <summary>The definition beside it, saying what the choice selects rather than what a name means.</summary>
    public const string SupportConditionHint =
        "Selects the fire table: EN 1992-1-2 Table 5.5 or 5.6 for a beam, Table 5.8 column 3 or 4 for a slab.";

    /// <summary>The key's <see cref="Bracing.Braced" /> end.</summary>
    public const string Braced = "Braced";

    /// <summary>The key's <see cref="Bracing.Unbraced" /> end.</summary>
    public const string Unbraced = "Unbraced";

    /// <summary>The key's <see cref="WallFireExposure.OneSide" /> end.</summary>
    public const string OneSide = "One side";

    /// <summary>The key's <see cref="WallFireExposure.TwoSides" /> end.</summary>
    public const string TwoSides = "Two sides";

    /// <summary>The weaker axis's buckling length, as Table 5.8 names it.</summary>
    public const string BucklingLength = "Buckling length,";

    /// <summary>What a wall's clear height is and why the field asks for it.</summary>
    public const string ClearHeight = "Clear height";

    /// <summary>The definition beside the clear height, and the limit the code puts on it.</summary>
    public const string ClearHeightHint =
        "The wall's height between the floors that hold it; EN 1992-1-2 §5.4.1(3) "
        + "limits it to 40 times the thickness.";

    /// <summary>
    /// The statement that holds the check to what its tables cover, bracing and nothing else.
    /// </summary>
    public const string BracingHint =
        "The fire tables for columns and walls cover braced structures only (EN 1992-1-2 §5.3.1).";

    /// <summary>The wording of a <see cref="SupportCondition" /> in the key of Table 5.8.</summary>
    public static string Name(SupportCondition condition) => condition switch
    {
        SupportCondition.SimplySupported => SimplySupported,
        SupportCondition.Continuous => Continuous,
    };

    /// <summary>The wording of a <see cref="Bracing" />.</summary>
    public static string Name(Bracing bracing) => bracing switch
    {
        Bracing.Braced => Braced,
        Bracing.Unbraced => Unbraced,
    };

    /// <summary>The wording of a <see cref="WallFireExposure" />.</summary>
    public static string Name(WallFireExposure exposure) => exposure switch
    {
        WallFireExposure.OneSide => OneSide,
        WallFireExposure.TwoSides => TwoSides,
    };
}
