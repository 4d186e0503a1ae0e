/*
 * Turns load actions, imposed categories, snow classes and load action kinds into fixed English
 * labels. LoadAction variants are matched by type, and the Imposed and Snow variants pass their
 * Category or Class on to the per-enum helpers below, which supply the wording for both the full
 * and short forms. No switch has a fallback arm, so a value matching none of the listed cases
 * throws SwitchExpressionException at run time.
 */
namespace ZalroNo.Section.DomainObjects.LoadCases;

public static class LoadActionDisplay
{
    /// <summary>
    /// Full label for an action. Imposed gives e.g. "Cat. B - Offices" for CategoryB, and Snow
    /// gives its snow class label.
    /// </summary>
    public static string DisplayName(this LoadAction action) =>
        action switch
        {
            LoadAction.Permanent => "Permanent",
            LoadAction.Accidental => "Accidental",
            LoadAction.Imposed i => ImposedCategoryDisplayName(i.Category),
            LoadAction.Snow s => SnowClassDisplayName(s.Class),
            LoadAction.Wind => "Wind",
            LoadAction.Temperature => "Temperature",
            LoadAction.Custom => "Custom",
        };

    /// <summary>
    /// Differs from DisplayName only for Imposed, where the part after the dash is dropped:
    /// CategoryB gives "Cat. B".
    /// </summary>
    public static string ShortName(this LoadAction action) =>
        action switch
        {
            LoadAction.Permanent => "Permanent",
            LoadAction.Accidental => "Accidental",
            LoadAction.Imposed i => ImposedCategoryShortName(i.Category),
            LoadAction.Snow s => SnowClassShortName(s.Class),
            LoadAction.Wind => "Wind",
            LoadAction.Temperature => "Temperature",
            LoadAction.Custom => "Custom",
        };

    /// <summary>
    /// The text equals the short name, then " - ", then ImposedCategoryDescription. It is written
    /// out rather than built from them, so a new category must be added to all three methods.
    /// </summary>
    public static string ImposedCategoryDisplayName(ImposedCategory category) =>
        category switch
        {
            ImposedCategory.CategoryA => "Cat. A - Residential",
            ImposedCategory.CategoryB => "Cat. B - Offices",
            ImposedCategory.CategoryC => "Cat. C - Assembly",
            ImposedCategory.CategoryD => "Cat. D - Shopping",
            ImposedCategory.CategoryE => "Cat. E - Storage",
            ImposedCategory.CategoryF => "Cat. F - Traffic ≤30kN",
            ImposedCategory.CategoryG => "Cat. G - Traffic 30-160kN",
            ImposedCategory.CategoryH => "Cat. H - Roofs",
        };

    public static string ImposedCategoryShortName(ImposedCategory category) =>
        category switch
        {
            ImposedCategory.CategoryA => "Cat. A",
            ImposedCategory.CategoryB => "Cat. B",
            ImposedCategory.CategoryC => "Cat. C",
            ImposedCategory.CategoryD => "Cat. D",
            ImposedCategory.CategoryE => "Cat. E",
            ImposedCategory.CategoryF => "Cat. F",
            ImposedCategory.CategoryG => "Cat. G",
            ImposedCategory.CategoryH => "Cat. H",
        };

    /// <summary>
    /// Description alone, without the "Cat. X" prefix, e.g. "Storage" for CategoryE.
    /// </summary>
    public static string ImposedCategoryDescription(ImposedCategory category) =>
        category switch
        {
            ImposedCategory.CategoryA => "Residential",
            ImposedCategory.CategoryB => "Offices",
            ImposedCategory.CategoryC => "Assembly",
            ImposedCategory.CategoryD => "Shopping",
            ImposedCategory.CategoryE => "Storage",
            ImposedCategory.CategoryF => "Traffic ≤30kN",
            ImposedCategory.CategoryG => "Traffic 30-160kN",
            ImposedCategory.CategoryH => "Roofs",
        };

    public static string SnowClassDisplayName(SnowClass snowClass) =>
        snowClass switch
        {
            SnowClass.SnowAbove1000m => "Snow (>1000m)",
            SnowClass.SnowBelow1000m => "Snow (≤1000m)",
            SnowClass.SnowNordic => "Snow (Nordic)",
            SnowClass.SnowZone1 => "Snow Zone 1/1.5",
            SnowClass.SnowZone2 => "Snow Zone 2/2.5",
            SnowClass.SnowZone3Plus => "Snow Zone 3+",
        };

    /// <summary>
    /// Snow labels have no separate short form, so ShortName and DisplayName give the same text for
    /// Snow actions.
    /// </summary>
    public static string SnowClassShortName(SnowClass snowClass) =>
        SnowClassDisplayName(snowClass);

    /// <summary>
    /// States the criterion behind each class: an altitude band, no altitude dependence, or a range
    /// of ground snow load s₀.
    /// </summary>
    public static string SnowClassDescription(SnowClass snowClass) =>
        snowClass switch
        {
            SnowClass.SnowAbove1000m => "Altitude > 1000 m",
            SnowClass.SnowBelow1000m => "Altitude ≤ 1000 m",
            SnowClass.SnowNordic => "Altitude-independent (NO, FI, IS)",
            SnowClass.SnowZone1 => "Ground snow 1.0 ≤ s₀ < 2.0 kN/m²",
            SnowClass.SnowZone2 => "Ground snow 2.0 ≤ s₀ < 3.0 kN/m²",
            SnowClass.SnowZone3Plus => "Ground snow s₀ ≥ 3.0 kN/m²",
        };

    /// <summary>
    /// Labels the coarser LoadActionKind rather than a LoadAction, so Imposed reads "Variable (live
    /// load)" with no category or snow class.
    /// </summary>
    public static string KindDisplayName(LoadActionKind kind) =>
        kind switch
        {
            LoadActionKind.Permanent => "Permanent (dead load)",
            LoadActionKind.Imposed => "Variable (live load)",
            LoadActionKind.Wind => "Wind",
            LoadActionKind.Snow => "Snow",
            LoadActionKind.Temperature => "Temperature",
            LoadActionKind.Accidental => "Accidental",
            LoadActionKind.Custom => "Custom",
        };
}
