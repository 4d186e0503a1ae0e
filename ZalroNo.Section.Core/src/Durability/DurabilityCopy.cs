using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Durability;

/// <summary>
/// The standard's own words for the durability catalog — <see cref="DurabilityPopupBuilder"/>.
///
/// <para>The input headings, the mode labels, and the titles and references of the
/// popups, kept in one place so the popups cannot word the same item apart.</para>
/// </summary>
internal static class DurabilityCopy
{
    /// <summary>
    /// These headings label the input rows of every popup, so changing one rewords it in all of
    /// them.
    /// </summary>
    public const string ExposureClassInput = "Exposure class";
    public const string StructuralClassInput = "Structural class";
    public const string LifeClassInput = "Life class";
    public const string PcKlinkerInput = "Portland clinker, PC-klinker";
    public const string MaxWaterCementRatioInput = "w/c ratio (max)";
    public const string CorrosionSensitivityInput = "Corrosion sensitivity";
    public const string ModeInput = "Mode";

    /// <summary>
    /// Manual popups show this mode as their only input and head their single step with the step
    /// wording.
    /// </summary>
    public const string ManualOverrideMode = "Manual override";
    public const string ManualOverrideStep = "User-supplied value";

    /// <summary>
    /// The computed and manual cover popups have different titles but share one reference.
    /// </summary>
    public const string NominalCoverTitle = "Required Cover";
    public const string NominalCoverManualTitle = "Required Cover (Manual override)";
    public const string NominalCoverReference = "EC2 §4.4.1.1";

    public const string CrackWidthTitle = "Maximum Crack Width";
    public const string CrackWidthReference = "EC2 §7.3.1";

    /// <summary>
    /// The zeta popups use the same computed and manual pairing as cover. The reference cites EKS
    /// 12, not EC2.
    /// </summary>
    public const string ZetaTitle = "Crack Safety Factor";
    public const string ZetaManualTitle = "Crack Safety Factor (Manual override)";
    public const string ZetaReference = "EKS 12 §4";

    /// <summary>
    /// The water-cement and grade popups have no reference constant here. Their references come
    /// from the caller.
    /// </summary>
    public const string MaxVctEkvTitle = "Max. Water-Cement Ratio";
    public const string GradeTitle = "Minimum Concrete Grade";

    /// <summary>
    /// The explanation shown when no crack width is set for a bonded prestressed member
    /// and decompression governs instead: the concrete within the requirement's depth of
    /// every bonded tendon or duct must stay in compression under the prescribed combination.
    /// </summary>
    public static string CrackWidthDecompressionGoverns(
        DecompressionRequirement requirement, string exposureClassCode) =>
        $"{Citation(requirement)} sets no maximum crack width for a bonded prestressed member in exposure class {exposureClassCode}: the concrete within {requirement.Depth.Millimeters:F0} mm of every bonded tendon " +
        $"or duct must stay in compression under the {CombinationWord(requirement.CodePrescribed).ToLowerInvariant()} combination, verified by the Decompression check.";

    /// <summary>
    /// Only these two requirement kinds have a citation. Any other kind throws, so
    /// CrackWidthDecompressionGoverns fails until an arm is added.
    /// </summary>
    private static string Citation(DecompressionRequirement requirement) => requirement switch
    {
        DecompressionRequirement.Ec2Table71N => "EC2 Table 7.1N",
        DecompressionRequirement.NorwegianTableNA71N na => na.Citation,
        _ => throw new ArgumentOutOfRangeException(nameof(requirement)),
    };

    /// <summary>
    /// The heading of the grade result step, depending on whether the grade is required
    /// or only recommended.
    /// </summary>
    public static string GradeResultStep(bool isRequired) => isRequired ? "Result (required)" : "Result (recommended)";

    /// <summary>The combination's word: characteristic, frequent or quasi-permanent for the SLS ones.</summary>
    private static string CombinationWord(LimitState limitState) => limitState switch
    {
        LimitState.SLS_Characteristic => "Characteristic",
        LimitState.SLS_Frequent => "Frequent",
        LimitState.SLS_QuasiPermanent => "Quasi-permanent",
        _ => limitState.DisplayName(),
    };
}
