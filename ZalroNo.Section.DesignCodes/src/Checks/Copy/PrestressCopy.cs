namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The words prestress and stressing-stress say across the report.
/// </summary>
public static class PrestressCopy
{
    /// <summary>
    /// The calculation-method line the SLS prestress cases share.
    /// </summary>
    public const string ConcreteStressWithDuctsOpen =
        "Concrete stress taken on the section with the tendon ducts open.";

    /// <summary>Stressing-stress method lead-in when the editor typed the strand force.</summary>
    public const string TensioningStressFromTypedForce =
        "Tensioning stress from the force per strand typed";

    /// <summary>Stressing-stress method lead-in when the product carries a published force for the strand.</summary>
    public const string TensioningStressFromPublishedForce =
        "Tensioning stress from the published force per strand";

    /// <summary>The source of the stressing force: the producer's drawing.</summary>
    public const string ForcePerStrandOnProducersDrawing =
        "Force per strand, stated on the producer's drawing.";

    /// <summary>Why the jacking stress is not verified here.</summary>
    public const string JackingNotVerifiedAtSectionLevel =
        "Jacking stress at the anchorage is not verified at section level.";

    /// <summary>Why, when the transfer concrete stresses did not resolve.</summary>
    public const string TransferConcreteStressUnresolved =
        "The concrete stresses at transfer could not be resolved.";

    /// <summary>Why, when no SLS case gave a tendon stress.</summary>
    public const string NoSlsCaseForTendonStress =
        "Tendon stress could not be evaluated for any SLS case.";

    /// <summary>Why, when there are no tendons to decompress.</summary>
    public const string NoBondedTendonsForDecompression =
        "The section has no bonded tendons to check for decompression.";

    /// <summary>The actions of the named combination are left out of the elastic shortening.</summary>
    public static string ActionsAtStressingNotInElasticShortening(string combinationName) =>
        $"The actions of load combination '{combinationName}' are not included: " +
        $"they act from the first stressing, before the tendons stressed later add their stress.";

    /// <summary>Which tendon the losses calculation reports over in the multi-strand case.</summary>
    public static string GoverningTendon(string tendonName) => $"Governing tendon: {tendonName}.";

    /// <summary>Which tendon the losses are shown for when the section has several tendons.</summary>
    public static string LossesShownForTendon(string tendonName, int tendonCount) =>
        $"Losses are computed for each tendon; these are {tendonName}'s, the largest of {tendonCount}.";

    /// <summary>The source of the stressing force: a numbered drawing.</summary>
    public static string ForcePerStrandOnDrawing(string drawingNumber) =>
        "Force per strand, stated on drawing " + drawingNumber + ".";

    /// <summary>The decompression why when no case evaluates.</summary>
    public static string NoCaseForDecompression(string limitStateWord) =>
        $"Decompression could not be evaluated for any {limitStateWord} case.";

    /// <summary>The lead every uncomputable-losses why starts with.</summary>
    public static string LossesNotComputable(string reason) =>
        "The prestress losses are not computable. " + reason;

    /// <summary>The age of concrete is earlier than the age at transfer. Both values are quoted, in days.</summary>
    public static string LossesNotComputableBeforeTransfer(double ageOfConcrete_days, double ageAtTransfer_days) =>
        LossesNotComputable(
            $"The age of concrete ({Days(ageOfConcrete_days)}) is earlier than the age at transfer " +
            $"({Days(ageAtTransfer_days)}). Raise the age of concrete under Creep & Shrinkage " +
            "or lower the age at transfer under Prestressing.");

    /// <summary>
    /// At most one decimal is shown. For example, 28 gives "28 days" and 7.5 gives "7.5 days". The
    /// singular is used only when the value equals exactly 1.
    /// </summary>
    static string Days(double days) =>
        days.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) +
        (days == 1 ? " day" : " days");

    /// <summary>The notional size is zero where no face is exposed to drying; names the derived quantity that cannot be had.</summary>
    public static string LossesNotComputableWithoutDrying(bool autoCreep, bool autoShrinkage)
    {
        // At least one of creep or shrinkage must be derived from the notional size. With both
        // entered manually, a zero notional size does not block the losses, so the call throws.
        string what = (autoCreep, autoShrinkage) switch
        {
            (true,  true)  => "creep coefficient and shrinkage strain",
            (true,  false) => "creep coefficient",
            (false, true)  => "shrinkage strain",
            _ => throw new ArgumentException("A sealed section refuses the losses only while creep or shrinkage is derived from the notional size.")
        };
        // The reason ends in a space, so the appended advice reads as a separate sentence.
        return LossesNotComputable("The notional size is zero, as no face is exposed to drying. ") +
               $"Expose a face or enter the {what} manually under Creep & Shrinkage.";
    }

    /// <summary>A Manual creep coefficient left empty: names the input and the page that holds it.</summary>
    public static string LossesWaitOnTheManualCreepCoefficient { get; } =
        LossesNotComputable("The creep coefficient is set to Manual and no value is entered. ") +
        "Enter it on the Creep & Shrinkage page, or set it to Auto.";

    /// <summary>The shrinkage-strain half of the Manual gap (<see cref="LossesWaitOnTheManualCreepCoefficient"/>).</summary>
    public static string LossesWaitOnTheManualShrinkageStrain { get; } =
        LossesNotComputable("The shrinkage strain is set to Manual and no value is entered. ") +
        "Enter it on the Creep & Shrinkage page, or set it to Auto.";
}
