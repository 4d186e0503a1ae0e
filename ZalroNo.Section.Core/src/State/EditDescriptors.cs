/*
 * Builds the EditDescriptor values that tag each undoable change to the section model. Each
 * descriptor carries a dotted Name for the kind of edit, a readable label and an EditCause, and a
 * few also take a count as a fourth argument. Most factories only assemble strings from their
 * arguments through a few private helpers: Change adds a bracketed before → after, SetTyped picks
 * between "Clear …" and "Set … to", Days picks the singular or plural word, and EditForceCell and
 * EditDimension fix the shape of grid and dimension labels. The assistant variants reuse a manual
 * descriptor through AsAssistant, which copies it and prefixes its name. The class holds no state,
 * so every call returns a new descriptor and calls may come in any order.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.Durability;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The named descriptors for every user-edit in the app - and the wording and shape that
/// each must keep.
///
/// <para>
/// The Edit menu titles a descriptor <c>"Undo " + Label</c> and <c>"Redo " + Label</c>,
/// which is why every label here is a bare noun phrase, capitalised and without a trailing
/// full stop.
/// </para>
///
/// <para>
/// The <c>AI.*</c> descriptors mark the edits the assistant makes: they keep the label of
/// the matching manual edit and only prefix its name.
/// </para>
/// </summary>
public static class EditDescriptors
{
    /// <summary>
    /// Joins an edit's verb phrase to its target, as in "Rename load case - A → B". Several labels
    /// below write the same " - " inline instead, so changing this value alters only the labels
    /// that use the constant.
    /// </summary>
    private const string TargetSeparator = " - ";

    /// <summary>
    /// Magnitude below which EditCombinationFactor treats the new factor as absent. A to of 0 or
    /// 0.00005 drops the bracketed before → after. A to of 0.0001, or any larger magnitude of
    /// either sign, keeps it.
    /// </summary>
    private const double FactorAbsent = 0.0001;

    /// <summary>
    /// Holds the same text as the Name that BatchEditRebarRows writes as its own literal. The two
    /// agree only while both strings are changed together.
    /// </summary>
    public const string RebarRowsBatchEditDescriptor = "Reinforcement.BatchEditRows";

    /// <summary>
    /// Holds the same text as the Name that BatchEditBars writes as a literal, with the same need
    /// to keep the two strings identical.
    /// </summary>
    public const string RebarsBatchEditDescriptor = "Reinforcement.BatchEditBars";

    // ---------------------------------------------------------------------
    // Model-authored ("AI.") descriptors
    // ---------------------------------------------------------------------

    private static EditDescriptor AsAssistant(EditDescriptor manual)
    {
        // The record's with-expression copies every other member of the manual descriptor and
        // replaces only Name. For example, SetConcreteGrade("C30/37") becomes the name
        // "AI.Concrete.SelectGrade" and keeps the label "Set concrete grade to C30/37" unchanged.
        return manual with { Name = "AI." + manual.Name };
    }

    /// <summary>
    /// Shared by the three assistant dimension edits, which are built directly from literal names
    /// rather than through AsAssistant. All three undo entries therefore read the same, whichever
    /// shape was set.
    /// </summary>
    private const string DimensionsLabel = "Edit section dimensions";

    /// <summary>
    /// Wraps SetSectionType, so the name becomes "AI.Geometry.SwitchSectionType" while the label
    /// matches the manual switch word for word.
    /// </summary>
    public static EditDescriptor AssistantSetSectionType(string sectionTypeName)
    {
        return AsAssistant(SetSectionType(sectionTypeName));
    }

    public static EditDescriptor AssistantSetRectangularDimensions()
    {
        // The "AI." prefix is written into this literal rather than added by AsAssistant, so the
        // prefix convention here depends on the string itself.
        return new EditDescriptor("AI.Geometry.SetRectangular", DimensionsLabel, EditCause.UserEdit);
    }

    public static EditDescriptor AssistantSetSlabStripDimensions()
    {
        return new EditDescriptor("AI.Geometry.SetSlabStrip", DimensionsLabel, EditCause.UserEdit);
    }

    public static EditDescriptor AssistantSetTSectionDimensions()
    {
        return new EditDescriptor("AI.Geometry.SetTSection", DimensionsLabel, EditCause.UserEdit);
    }

    public static EditDescriptor AssistantSetConcreteGrade(string to)
    {
        // Wraps SetConcreteGrade: the grade text goes into the label unchanged and only the name
        // gains the prefix.
        return AsAssistant(SetConcreteGrade(to));
    }

    public static EditDescriptor AssistantSetSteelGrade(string to)
    {
        // Delegates to SetReinforcementSteelGrade, giving "AI.Steel.SelectGrade". The label still
        // reads "Set reinforcement steel grade to …" even though this method's name leaves out
        // "Reinforcement".
        return AsAssistant(SetReinforcementSteelGrade(to));
    }

    public static EditDescriptor AssistantSetIncludeSteelHardening(bool include)
    {
        // true gives a label ending "With Hardening" and false one ending "Elastic-Plastic", both
        // taken from SetIncludeSteelHardening.
        return AsAssistant(SetIncludeSteelHardening(include));
    }

    public static EditDescriptor AssistantSetUseParabolicRectangular(bool use)
    {
        // true gives "Parabolic-rectangular" and false "Rectangular", under the name
        // "AI.Concrete.SetParabolicRectangular".
        return AsAssistant(SetUseParabolicRectangular(use));
    }

    public static EditDescriptor AssistantAddLoadCase()
    {
        // Produces the name "AI.BasicLoad.Add" with the label "Add load case".
        return AsAssistant(AddLoadCase());
    }

    public static EditDescriptor AssistantDeleteLoadCase(string loadName)
    {
        // Maps the assistant's delete onto RemoveLoadCase. The label reads "Remove load case -
        // <name>" and the name becomes "AI.BasicLoad.Remove".
        return AsAssistant(RemoveLoadCase(loadName));
    }

    public static EditDescriptor AssistantRemoveAllLoadCases()
    {
        // Built from a literal name that already carries the prefix, with a fixed label that names
        // no case.
        return new EditDescriptor("AI.BasicLoad.RemoveAll", "Remove all load cases", EditCause.UserEdit);
    }

    public static EditDescriptor AssistantEditLoadCase(string loadName)
    {
        // Writes the separator inline as " - " rather than using TargetSeparator, so a case named
        // Snow gives "Edit load case - Snow".
        return new EditDescriptor("AI.BasicLoad.Modify", "Edit load case - " + loadName, EditCause.UserEdit);
    }

    public static EditDescriptor AssistantAddBar()
    {
        // AddBar's name is "Reinforcement.AddSuggestedBar", so the assistant's single bar becomes
        // "AI.Reinforcement.AddSuggestedBar" with the label "Add bar".
        return AsAssistant(AddBar());
    }

    public static EditDescriptor AssistantAddBars()
    {
        // The plural bar edit maps onto AddRebarRow, so its undo entry reads "Add rebar row" under
        // the name "AI.Reinforcement.AddRow".
        return AsAssistant(AddRebarRow());
    }

    public static EditDescriptor AssistantRemoveAllBars()
    {
        // RemoveAllBars belongs to the reinforcement-editor group, so the name becomes
        // "AI.ReinforcementEditor.ClearAllBars".
        return AsAssistant(RemoveAllBars());
    }

    public static EditDescriptor AssistantSetDefaultDiameter(double from, double to)
    {
        // Both diameters pass through DisplayFormat.AsWholeDimension and then Change with "mm".
        // The label has the shape "Edit default bar diameter (<from> → <to> mm)", with the unit
        // appearing once, after the new value.
        return new EditDescriptor("AI.Reinforcement.SetDefaultDiameter",
            "Edit default bar diameter" + Change(DisplayFormat.AsWholeDimension(from), DisplayFormat.AsWholeDimension(to), "mm"),
            EditCause.UserEdit);
    }

    public static EditDescriptor AssistantEnableStirrups()
    {
        // Maps onto AddStirrups, giving "AI.Stirrup.Enable". EnableShearReinforcement has the same
        // label under another name and is not the one wrapped.
        return AsAssistant(AddStirrups());
    }

    public static EditDescriptor AssistantDisableStirrups()
    {
        // Maps onto RemoveStirrups, giving "AI.Stirrup.Disable" with the label "Remove stirrups".
        return AsAssistant(RemoveStirrups());
    }

    // ---------------------------------------------------------------------
    // Concrete row editing
    // ---------------------------------------------------------------------

    public static EditDescriptor SetActiveConcreteRate(string rowName)
    {
        // The row's display name ends the sentence, as in "Price the project with <row>", with no
        // separator.
        return new EditDescriptor("ConcreteRate.SetActive", "Price the project with " + rowName, EditCause.UserEdit);
    }

    public static EditDescriptor EditConcreteRatePrice(string rowName, double? toPerM3)
    {
        // A null toPerM3 gives "Clear the price of <row>". A value gives "Set the price of <row>
        // to" the number, with the unit joined by SetTyped.
        return new EditDescriptor("ConcreteRate.SetPrice",
            SetTyped("the price of " + rowName, toPerM3, "SEK/m³"),
            EditCause.UserEdit);
    }

    public static EditDescriptor EditConcreteRateCo2(string rowName, double? toPerM3)
    {
        // Same shape as the price edit but with the CO₂ unit. A null value reads "Clear the CO₂
        // figure of <row>".
        return new EditDescriptor("ConcreteRate.SetCo2",
            SetTyped("the CO₂ figure of " + rowName, toPerM3, "kg CO₂e/m³"),
            EditCause.UserEdit);
    }

    public static EditDescriptor AddConcreteRate(string rowName)
    {
        // Shares "ConcreteRate.Add" with AddConcreteRatePricingTheProject, so the two differ only
        // in their labels.
        return new EditDescriptor("ConcreteRate.Add", "Add " + rowName, EditCause.UserEdit);
    }

    /// <summary>
    /// Adding a row that then prices the project - the same name as
    /// <see cref="AddConcreteRate"/>, with a label that says so.
    /// </summary>
    public static EditDescriptor AddConcreteRatePricingTheProject(string rowName)
    {
        // The wording of this label is set in ConcreteRateRowCopy, not here.
        return new EditDescriptor("ConcreteRate.Add", ConcreteRateRowCopy.AddedAndPricingTheProject(rowName), EditCause.UserEdit);
    }

    public static EditDescriptor DeleteConcreteRate(string rowName)
    {
        // Reads "Remove <row>", with the row name used as given.
        return new EditDescriptor("ConcreteRate.Delete", "Remove " + rowName, EditCause.UserEdit);
    }

    public static EditDescriptor RenameConcreteRate(string toName)
    {
        // Only the new name appears in the label; the name being replaced is not passed in.
        return new EditDescriptor("ConcreteRate.Rename", "Rename concrete to " + toName, EditCause.UserEdit);
    }

    public static EditDescriptor EditConcreteRateStrengthClass(string rowName)
    {
        // The row name sits mid-sentence, as in "Set the grade <row> is quoted for".
        return new EditDescriptor("ConcreteRate.SetStrengthClass", "Set the grade " + rowName + " is quoted for", EditCause.UserEdit);
    }

    public static EditDescriptor MoveReinforcementToIncreasedCover()
    {
        // Names the move to the increased cover; MoveBarsToReducedCover, below, names the move in
        // the other direction.
        return new EditDescriptor("Reinforcement.AutoCoverFix", "Move reinforcement to the increased cover", EditCause.UserEdit);
    }

    public static EditDescriptor MoveBarsToReducedCover()
    {
        // Opposite of MoveReinforcementToIncreasedCover, under the name
        // "Reinforcement.AutoCoverRelax".
        return new EditDescriptor("Reinforcement.AutoCoverRelax", "Move bars to the reduced cover", EditCause.UserEdit);
    }

    public static EditDescriptor FixBarCoverViolation()
    {
        // Fixed label with no count; compare MoveBarsToRequiredCover, which carries one.
        return new EditDescriptor("Reinforcement.FixBarCoverViolation", "Fix bar cover", EditCause.UserEdit);
    }

    public static EditDescriptor MoveBarsToRequiredCover(int piecesMoved)
    {
        // Passes piecesMoved as the descriptor's fourth argument; the label itself does not show
        // the number.
        return new EditDescriptor("Reinforcement.FixCover", "Move reinforcement to the required cover", EditCause.UserEdit, piecesMoved);
    }

    public static EditDescriptor SetBarsToSpecifiedCover(int barsMoved)
    {
        // Same shape as MoveBarsToRequiredCover, carrying barsMoved as the fourth argument.
        return new EditDescriptor("Reinforcement.SetCoverExactly", "Set every bar to the specified cover", EditCause.UserEdit, barsMoved);
    }

    public static EditDescriptor FixStrandCoverViolation()
    {
        // The strand counterpart of FixBarCoverViolation, under the "Prestressing." prefix.
        return new EditDescriptor("Prestressing.FixStrandCoverViolation", "Fix strand cover", EditCause.UserEdit);
    }

    public static EditDescriptor EditStrandCover()
    {
        // A fixed label with no value in it; the typed cover is not shown in the undo entry.
        return new EditDescriptor("Prestressing.SetStrandCover", "Set strand cover", EditCause.UserEdit);
    }

    /// <summary>
    /// Removes the reinforcement a section change left outside the concrete.
    /// </summary>
    public static EditDescriptor RemoveReinforcementLeftOutsideSection()
    {
        // Paired with MoveReinforcementLeftOutsideSectionToCover: both act on reinforcement left
        // outside the section, one removing it and one moving it.
        return new EditDescriptor("Reinforcement.DeleteOutsideSection", "Remove reinforcement now outside the section", EditCause.UserEdit);
    }

    /// <summary>
    /// Moves the reinforcement a section change left outside the concrete in to its minimum
    /// cover - the in-place alternative to removing it.
    /// </summary>
    public static EditDescriptor MoveReinforcementLeftOutsideSectionToCover()
    {
        // A separate name from the removal edit, so the two choices stay apart in the undo
        // history.
        return new EditDescriptor("Reinforcement.MoveOutsideSectionToCover", "Move reinforcement now outside the section to its minimum cover", EditCause.UserEdit);
    }

    private static string Change(string from, string to, string? unit = null)
    {
        // Both forms begin with a space so the result appends straight onto a label, and the unit
        // follows only the new value. Change("12", "16", "mm") gives " (12 → 16 mm)";
        // Change("Custom", "B") gives " (Custom → B)".
        return unit is null ? $" ({from} → {to})" : $" ({from} → {to} {unit})";
    }

    /// <summary>
    /// A typed double-field edit's label: a cleared field reads "Clear …", otherwise
    /// "Set … to" the value, with its unit when there is one.
    /// </summary>
    private static string SetTyped(string thing, double? to, string? unit = null)
    {
        // The property pattern `{ } value` matches only a non-null to and unwraps it. Callers that
        // pass a plain double convert it implicitly to double?, so their labels never take the
        // "Clear" form.
        if (to is not { } value)
            return "Clear " + thing;

        // Every typed value is rendered by DisplayFormat.AsDecimals with the arguments 0 and 3, so
        // all SetTyped labels share one number rendering.
        var number = DisplayFormat.AsDecimals(value, 0, 3);
        // With no unit the number follows "to" bare; with a unit, DisplayFormat.WithUnit joins the
        // number and unit before they are appended.
        return unit is null ? "Set " + thing + " to " + number : "Set " + thing + " to " + DisplayFormat.WithUnit(number, unit);
    }

    /// <summary>
    /// The constant pattern matches only exactly 1, so 1.5, 0 and null all give "days". When the
    /// value is null, SetTyped returns the "Clear" form and this word goes unused.
    /// </summary>
    private static string Days(double? days) => days is 1 ? "day" : "days";

    // ---------------------------------------------------------------------
    // Capacity verification - the design check settings and the capacity readout
    // ---------------------------------------------------------------------

    public static EditDescriptor SetUlsFailureLoadPath(UlsLoadPath loadPath)
    {
        // UlsLoadPathCopy.Name supplies the display text for the chosen path.
        return new EditDescriptor("DesignCheckSettings.SetUlsFailureLoadPath",
            "Set ULS failure load path to " + UlsLoadPathCopy.Name(loadPath), EditCause.UserEdit);
    }

    /// <summary>
    /// Takes the mode's display name, which the caller supplies.
    /// </summary>
    public static EditDescriptor SetMinimumEccentricityMode(string modeName)
    {
        // The display name is appended as passed, with no case change.
        return new EditDescriptor("DesignCheckSettings.SetMinimumEccentricityMode",
            "Set minimum eccentricity to " + modeName, EditCause.UserEdit);
    }

    public static EditDescriptor SetProfiledBarBondSource(ProfiledBarBondSource source)
    {
        // ProfiledBondSourceCopy.Name renders the chosen source for the label.
        return new EditDescriptor("DesignCheckSettings.SetProfiledBarBondSource",
            "Set profiled bar bond coefficient to " + ProfiledBondSourceCopy.Name(source), EditCause.UserEdit);
    }

    public static EditDescriptor SetColdWorkedCompressionSource(ColdWorkedCompressionSource source)
    {
        // ColdWorkedCompressionCopy.Name renders the chosen source after "to".
        return new EditDescriptor("DesignCheckSettings.SetColdWorkedCompressionSource",
            "Set cold-worked bar in compression to " + ColdWorkedCompressionCopy.Name(source), EditCause.UserEdit);
    }

    public static EditDescriptor SetBeyondMidDepthCracking(BeyondMidDepthCracking reading)
    {
        // BeyondMidDepthCrackingCopy.Name renders the reading chosen for steel beyond mid-depth.
        return new EditDescriptor("DesignCheckSettings.SetBeyondMidDepthCracking",
            "Set steel beyond mid-depth to " + BeyondMidDepthCrackingCopy.Name(reading), EditCause.UserEdit);
    }

    public static EditDescriptor SetCrackWidthStrainLevel(CrackWidthStrainLevel level)
    {
        // CrackWidthStrainLevelCopy.Name renders the level; the equation reference is part of the
        // fixed text.
        return new EditDescriptor("DesignCheckSettings.SetCrackWidthStrainLevel",
            "Set strain read for Eq. 7.14 to " + CrackWidthStrainLevelCopy.Name(level), EditCause.UserEdit);
    }

    public static EditDescriptor SetHollowCoreWebShearMethod(HollowCoreWebShearMethod method)
    {
        // HollowCoreWebShearMethodCopy.Name renders the method.
        return new EditDescriptor("DesignCheckSettings.SetHollowCoreWebShearMethod",
            "Set web shear tension expression to " + HollowCoreWebShearMethodCopy.Name(method), EditCause.UserEdit);
    }

    public static EditDescriptor SwitchMaxMomentRegion(bool region)
    {
        // true gives "Switch on max-moment or concentrated-load region" and false "Switch off …";
        // both share one name.
        return new EditDescriptor("DesignCheckSettings.SetMaxMomentRegion",
            "Switch " + (region ? "on" : "off") + " max-moment or concentrated-load region", EditCause.UserEdit);
    }

    public static EditDescriptor SwitchCheckInOverallVerdict(string checkName, bool excluded)
    {
        // With excluded true and a check called Shear, the label is "Exclude check from overall
        // verdict - Shear"; with false it starts "Restore check to overall verdict". Both keep the
        // name "ToggleCheckActivation".
        return new EditDescriptor("DesignCheckSettings.ToggleCheckActivation",
            (excluded ? "Exclude check from overall verdict" : "Restore check to overall verdict") + TargetSeparator + checkName,
            EditCause.UserEdit);
    }

    public static EditDescriptor SwitchCurtailedOrOffPeakSection(bool curtailed)
    {
        // The name ends "SetChordAdequacy" while the label describes curtailed bars or an off-peak
        // section. The on and off forms share the name.
        return new EditDescriptor("DesignCheckSettings.SetChordAdequacy",
            "Switch " + (curtailed ? "on" : "off") + " curtailed bars or off-peak section", EditCause.UserEdit);
    }

    public static EditDescriptor SwitchOnRestraintCracking()
    {
        // Only the "on" wording exists in this class, and it takes no argument.
        return new EditDescriptor("DesignCheckSettings.SetRestraintCrackWidthOptIn",
            "Switch on restraint cracking check", EditCause.UserEdit);
    }

    public static EditDescriptor EditRestraintCondition()
    {
        // A fixed label; the chosen restraint condition is not named in it.
        return new EditDescriptor("DesignCheckSettings.SetRestraintCondition",
            "Edit restraint condition", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Load combinations - the evaluation menu, the per-slot keep, and the grid DEF cell's edits
    // ---------------------------------------------------------------------

    public static EditDescriptor SetEvaluatedCombination(string checkName, string combination)
    {
        // For check Bending and combination ULS 2 the label reads "Set evaluated combination -
        // Bending to ULS 2": the check name comes before "to" and the combination after it.
        return new EditDescriptor("DesignCheckSettings.SetEvaluatedCombination",
            $"Set evaluated combination{TargetSeparator}{checkName} to {combination}", EditCause.UserEdit);
    }

    public static EditDescriptor DismissUnconservativeCombinationWarning(string checkName)
    {
        // Writes " - " inline; the name ends "SetUnconservativeAck".
        return new EditDescriptor("DesignCheckSettings.SetUnconservativeAck",
            "Dismiss unconservative combination warning - " + checkName, EditCause.UserEdit);
    }

    public static EditDescriptor DismissCombinationChangeNote(string checkName)
    {
        // Same shape as the unconservative-warning dismissal, under the name
        // "SetFallbackTransitionAck".
        return new EditDescriptor("DesignCheckSettings.SetFallbackTransitionAck",
            "Dismiss combination change note - " + checkName, EditCause.UserEdit);
    }

    public static EditDescriptor EditCapacityAxialForce(double to_kN)
    {
        // to_kN is a plain double, so this label always takes the "Set capacity axial force to"
        // form with kN, never "Clear".
        return new EditDescriptor("CapacityReadout.EditAxialForce",
            SetTyped("capacity axial force", to_kN, "kN"), EditCause.UserEdit);
    }

    public static EditDescriptor CheckDesignForce()
    {
        // The label "Create load case" describes what the user sees, while the name keeps
        // "CheckDesignForce".
        return new EditDescriptor("CapacityReadout.CheckDesignForce", "Create load case", EditCause.UserEdit);
    }

    public static EditDescriptor ApplyDesignProposal(SectionResize? resize)
    {
        // A null resize means only reinforcement changed. Any resize adds the section to the
        // label, giving "Apply design proposal - section and reinforcement".
        var subject = resize is null ? "reinforcement" : "section and reinforcement";
        return new EditDescriptor("Design.AcceptProposal",
            "Apply design proposal - " + subject, EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Mitigation levers - the check's fix affordance
    // ---------------------------------------------------------------------

    /// <summary>
    /// One label covers every lever, naming the change through
    /// <see cref="FixLeverCopy.Words"/>.
    /// </summary>
    public static EditDescriptor ApplyFixLever(LeverChange change)
    {
        // Every lever shares the name "Results.ApplyFixLever", so levers differ only in their
        // labels.
        return new EditDescriptor("Results.ApplyFixLever",
            "Apply change - " + FixLeverCopy.Words(change), EditCause.UserEdit);
    }

    public static EditDescriptor SetExposureClassAutomatic(bool automatic)
    {
        // true reads "automatic" and false "manual"; the chosen class itself is not named.
        return new EditDescriptor("Exposure.EditIsAutomatic",
            "Set exposure class to " + (automatic ? "automatic" : "manual"), EditCause.UserEdit);
    }

    /// <summary>
    /// Switching the class in manual.
    /// </summary>
    public static EditDescriptor EditExposureClass(ExposureClass exposureClass)
    {
        // The interpolation uses the value's ToString text, so the label reads whatever that
        // produces.
        return new EditDescriptor("Exposure.EditExposureClass", $"Set exposure class to {exposureClass}",
            EditCause.UserEdit);
    }

    public static EditDescriptor EditFreezeThawClass(FreezeThawClass? freezeThawClass)
    {
        // A null class renders as "None"; otherwise the value's ToString text follows "to".
        return new EditDescriptor("Exposure.EditFreezeThawClass",
            "Set freeze-thaw class to " + (freezeThawClass?.ToString() ?? "None"), EditCause.UserEdit);
    }

    public static EditDescriptor EditLifeClass(LifeClass lifeClass)
    {
        // The life class appears through its ToString text, like the exposure class.
        return new EditDescriptor("Exposure.EditLifeClass", $"Set life class to {lifeClass}",
            EditCause.UserEdit);
    }

    public static EditDescriptor EditCorrosionSensitivity(CorrosionSensitivity sensitivity)
    {
        // The switch has two arms and no discard, so any value outside them throws
        // SwitchExpressionException at run time rather than producing a label.
        var label = sensitivity switch
        {
            CorrosionSensitivity.NonSensitive => "Non-sensitive",
            CorrosionSensitivity.Sensitive => "Sensitive",
        };
        // The mapped word is capitalised, so the label reads "Set corrosion sensitivity to
        // Non-sensitive" or "… to Sensitive".
        return new EditDescriptor("Exposure.EditCorrosionSensitivity",
            "Set corrosion sensitivity to " + label, EditCause.UserEdit);
    }

    public static EditDescriptor EditStructuralClass(StructuralClass structuralClass)
    {
        // The structural class appears through its ToString text.
        return new EditDescriptor("Exposure.EditStructuralClass", $"Set structural class to {structuralClass}",
            EditCause.UserEdit);
    }

    public static EditDescriptor EditPcKlinker(PCKlinker pcKlinker)
    {
        // PcKlinkerCopy.Of renders the value after the fixed phrase that names it twice.
        return new EditDescriptor("Exposure.EditPCKlinker",
            "Set Portland clinker, PC-klinker, to " + PcKlinkerCopy.Of(pcKlinker),
            EditCause.UserEdit);
    }

    public static EditDescriptor EditMaxVctEkv(double to)
    {
        // The parameter is a plain double and no unit is passed, so the label is "Set w/c ratio to
        // <n>" and never the "Clear" form.
        return new EditDescriptor("Exposure.EditMaxVctEkv", SetTyped("w/c ratio", to), EditCause.UserEdit);
    }

    public static EditDescriptor EditManualMaxCrackWidth(double? to_mm)
    {
        // to_mm is nullable, so clearing the field gives "Clear max crack width".
        return new EditDescriptor("Exposure.EditManualMaxCrackWidth",
            SetTyped("max crack width", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditManualNominalCover(double to_mm)
    {
        // A plain double, so the label always shows a value in mm.
        return new EditDescriptor("Exposure.EditManualNominalCover",
            SetTyped("nominal cover", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditManualZetaFactor(double to)
    {
        // No unit is passed, so the factor follows "to" bare.
        return new EditDescriptor("Exposure.EditManualZetaFactor", SetTyped("crack safety factor", to),
            EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Fire design
    // ---------------------------------------------------------------------

    public static EditDescriptor SetFireDesign(bool on)
    {
        // true gives "Switch on fire design" and false "Switch off fire design" under one name.
        return new EditDescriptor("Fire.SetIsOn", "Switch " + (on ? "on" : "off") + " fire design", EditCause.UserEdit);
    }

    public static EditDescriptor SetFireClass(FireClass fireClass)
    {
        // The fire class appears through its ToString text.
        return new EditDescriptor("Fire.SetClass", $"Set fire class to {fireClass}", EditCause.UserEdit);
    }

    /// <summary>
    /// The exposed sides' name from <see cref="FireCheckCopy.ExposureName"/>, lower-cased for
    /// the sentence.
    /// </summary>
    public static EditDescriptor SetBeamFireExposure(BeamFireExposure exposure)
    {
        // ToLowerInvariant lowers the whole exposure name, not just its first letter, so any
        // capital letters inside it are lowered too.
        return new EditDescriptor("Fire.SetExposure",
            "Set exposed sides to " + FireCheckCopy.ExposureName(exposure).ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor EditCombinationFactor(string loadName, string combinationName, double? from, double to)
    {
        // A null from, or a to below FactorAbsent in magnitude, gives no suffix, so from 1.35 and
        // to 0 gives nothing. Otherwise both values pass through AsCoefficient into Change, with
        // no unit.
        var change = from is { } value && Math.Abs(to) >= FactorAbsent
            ? Change(DisplayFormat.AsCoefficient(value), DisplayFormat.AsCoefficient(to))
            : string.Empty;
        // For load Dead in combination ULS 1 the label starts "Edit combination factor - Dead in
        // ULS 1", followed by the change suffix when there is one.
        return new EditDescriptor("LoadCombo.EditFactor", $"Edit combination factor{TargetSeparator}{loadName} in {combinationName}" + change, EditCause.UserEdit);
    }

    public static EditDescriptor RenameCombination(string from, string to)
    {
        // Both names follow the separator, as in "Rename combination - ULS 1 → ULS 2".
        return new EditDescriptor("LoadCombo.EditName", $"Rename combination{TargetSeparator}{from} → {to}", EditCause.UserEdit);
    }

    public static EditDescriptor SetLimitState(string combinationName, string to)
    {
        // The combination's name sits between the separator and "to", ahead of the new limit
        // state.
        return new EditDescriptor("LoadCombo.EditLimitState", $"Set limit state{TargetSeparator}{combinationName} to {to}", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Design forces - the forces grid's own ULS columns
    // ---------------------------------------------------------------------

    /// <summary>
    /// One force-cell edit's label - the component, the row, and the design value both ways
    /// with its unit.
    /// </summary>
    private static EditDescriptor EditForceCell(string slug, string component, string rowName,
        double from, double to, string unit)
    {
        // EditDesignForceN("ULS 1", 100, 120) gives "Edit N - ULS 1 (<100> → <120> kN)", with both
        // numbers rendered by AsDesignValue and the unit after the new value only.
        return new EditDescriptor(slug, "Edit " + component + TargetSeparator + rowName + Change(DisplayFormat.AsDesignValue(from), DisplayFormat.AsDesignValue(to), unit), EditCause.UserEdit);
    }

    /// <summary>
    /// The moment's symbol with the subscript the coordinate convention gives the axis.
    /// </summary>
    private static string HorizontalMoment(CoordinateConvention convention)
        => "M" + DisplayAxes.For(convention).Horizontal.Subscript;

    /// <summary>
    /// The subscripts come from DisplayAxes.For(convention), so the same edit can read with
    /// different letters under another convention. The M or V letter itself is fixed.
    /// </summary>
    private static string VerticalMoment(CoordinateConvention convention)
        => "M" + DisplayAxes.For(convention).Vertical.Subscript;

    /// <summary>
    /// Shear symbols follow the same rule as moments, taking the horizontal axis's subscript.
    /// </summary>
    private static string HorizontalShear(CoordinateConvention convention)
        => "V" + DisplayAxes.For(convention).Horizontal.Subscript;

    private static string VerticalShear(CoordinateConvention convention)
        => "V" + DisplayAxes.For(convention).Vertical.Subscript;

    public static EditDescriptor EditDesignForceN(string combinationName, double from, double to)
    {
        // N and T take no convention and keep fixed symbols.
        return EditForceCell("LoadCombo.EditDirectN", "N", combinationName, from, to, "kN");
    }

    public static EditDescriptor EditDesignForceMx(CoordinateConvention convention, string combinationName, double from, double to)
    {
        // The name keeps "Mx" whatever the convention, while the label's symbol follows the
        // convention's horizontal subscript.
        return EditForceCell("LoadCombo.EditDirectMx", HorizontalMoment(convention), combinationName, from, to, "kNm");
    }

    public static EditDescriptor EditDesignForceMy(CoordinateConvention convention, string combinationName, double from, double to)
    {
        // The name keeps "My" while the symbol follows the vertical subscript.
        return EditForceCell("LoadCombo.EditDirectMy", VerticalMoment(convention), combinationName, from, to, "kNm");
    }

    public static EditDescriptor EditDesignForceVx(CoordinateConvention convention, string combinationName, double from, double to)
    {
        // The name keeps "Vx", with the label's symbol taken from the horizontal axis.
        return EditForceCell("LoadCombo.EditDirectVx", HorizontalShear(convention), combinationName, from, to, "kN");
    }

    public static EditDescriptor EditDesignForceVy(CoordinateConvention convention, string combinationName, double from, double to)
    {
        // The name keeps "Vy", with the label's symbol taken from the vertical axis.
        return EditForceCell("LoadCombo.EditDirectVy", VerticalShear(convention), combinationName, from, to, "kN");
    }

    public static EditDescriptor EditDesignForceT(string combinationName, double from, double to)
    {
        // Torsion uses the fixed symbol T and the unit kNm.
        return EditForceCell("LoadCombo.EditDirectT", "T", combinationName, from, to, "kNm");
    }

    public static EditDescriptor AddDesignForce()
    {
        // A fixed label; the new row is not named.
        return new EditDescriptor("LoadCombo.AddDesignForce", "Add design force", EditCause.UserEdit);
    }

    public static EditDescriptor DuplicateCombination(string combinationName)
    {
        // The source combination's name follows an inline " - ".
        return new EditDescriptor("LoadCombo.Duplicate", "Duplicate combination - " + combinationName, EditCause.UserEdit);
    }

    public static EditDescriptor RemoveCombination(string combinationName)
    {
        // Removes one named combination; the batch form, below, names none.
        return new EditDescriptor("LoadCombo.Remove", "Remove combination - " + combinationName, EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSelectedCombinations()
    {
        // One label whatever the number of combinations selected.
        return new EditDescriptor("LoadCombo.DeleteSelected", "Remove selected combinations", EditCause.UserEdit);
    }

    public static EditDescriptor ConsolidateDuplicateDesignForces()
    {
        // A fixed label with no count of merged rows.
        return new EditDescriptor("Forces.ConsolidateDuplicates", "Consolidate duplicate design forces",
            EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // ULS equations - the envelope's one switch
    // ---------------------------------------------------------------------

    /// <summary>
    /// One checkbox switching one of the envelope's equations, named by the equation.
    /// </summary>
    public static EditDescriptor SwitchEquation(string equationName, bool selected)
    {
        // The label has the shape "Switch on equation - <name>" or "Switch off equation - <name>";
        // both share one name.
        return new EditDescriptor("Envelope.ToggleEquation", $"Switch {(selected ? "on" : "off")} equation{TargetSeparator}{equationName}", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Basic loads - the same forces grid on a load-case row
    // ---------------------------------------------------------------------

    public static EditDescriptor EditLoadMx(CoordinateConvention convention, string loadName, double from, double to)
    {
        // Basic-load cells go through the same EditForceCell as the design-force grid, so the
        // labels match in shape and only the "BasicLoad." names differ.
        return EditForceCell("BasicLoad.EditMx", HorizontalMoment(convention), loadName, from, to, "kNm");
    }

    public static EditDescriptor EditLoadMy(CoordinateConvention convention, string loadName, double from, double to)
    {
        return EditForceCell("BasicLoad.EditMy", VerticalMoment(convention), loadName, from, to, "kNm");
    }

    public static EditDescriptor EditLoadN(string loadName, double from, double to)
    {
        // Axial force keeps the fixed symbol N and the unit kN.
        return EditForceCell("BasicLoad.EditN", "N", loadName, from, to, "kN");
    }

    public static EditDescriptor EditLoadVx(CoordinateConvention convention, string loadName, double from, double to)
    {
        // The shear symbol takes the horizontal axis's subscript, as EditDesignForceVx's does.
        return EditForceCell("BasicLoad.EditVx", HorizontalShear(convention), loadName, from, to, "kN");
    }

    public static EditDescriptor EditLoadVy(CoordinateConvention convention, string loadName, double from, double to)
    {
        return EditForceCell("BasicLoad.EditVy", VerticalShear(convention), loadName, from, to, "kN");
    }

    public static EditDescriptor EditLoadT(string loadName, double from, double to)
    {
        // Torsion on a load case keeps the fixed symbol T.
        return EditForceCell("BasicLoad.EditT", "T", loadName, from, to, "kNm");
    }

    public static EditDescriptor RenameLoadCase(string from, string to)
    {
        // The old and new names both follow the separator, joined by an arrow.
        return new EditDescriptor("BasicLoad.EditName", $"Rename load case{TargetSeparator}{from} → {to}", EditCause.UserEdit);
    }

    public static EditDescriptor EditLoadType(string loadName)
    {
        // The new load type is not named, only the load case.
        return new EditDescriptor("BasicLoad.EditKind", "Edit load type - " + loadName, EditCause.UserEdit);
    }

    public static EditDescriptor SetImposedCategory(string loadName, string to)
    {
        // Shares the label shape "Set load category - …" with SetSnowClass, so the two are told
        // apart only by name.
        return new EditDescriptor("BasicLoad.EditImposedCategory", $"Set load category{TargetSeparator}{loadName} to {to}", EditCause.UserEdit);
    }

    public static EditDescriptor SetSnowClass(string loadName, string to)
    {
        // Same label wording as SetImposedCategory under the name "BasicLoad.EditSnowClass".
        return new EditDescriptor("BasicLoad.EditSnowClass", $"Set load category{TargetSeparator}{loadName} to {to}", EditCause.UserEdit);
    }

    public static EditDescriptor SetLoadingCondition(string loadName, string to)
    {
        // The load name precedes "to" and the new condition follows it.
        return new EditDescriptor("BasicLoad.EditLoadingCondition", $"Set loading condition{TargetSeparator}{loadName} to {to}", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // ψ factors, and adding, duplicating and removing load cases
    // ---------------------------------------------------------------------

    public static EditDescriptor EditLoadPsi0(string loadName, double from, double to)
    {
        // AsCoefficient renders both values and Change gets no unit, giving "Edit ψ₀ - <load>
        // (<from> → <to>)".
        return new EditDescriptor("BasicLoad.EditPsi0", "Edit ψ₀ - " + loadName + Change(DisplayFormat.AsCoefficient(from), DisplayFormat.AsCoefficient(to)), EditCause.UserEdit);
    }

    public static EditDescriptor EditLoadPsi1(string loadName, double from, double to)
    {
        // Same shape as ψ₀ under its own name.
        return new EditDescriptor("BasicLoad.EditPsi1", "Edit ψ₁ - " + loadName + Change(DisplayFormat.AsCoefficient(from), DisplayFormat.AsCoefficient(to)), EditCause.UserEdit);
    }

    public static EditDescriptor EditLoadPsi2(string loadName, double from, double to)
    {
        // Same shape as ψ₀ and ψ₁ under "BasicLoad.EditPsi2".
        return new EditDescriptor("BasicLoad.EditPsi2", "Edit ψ₂ - " + loadName + Change(DisplayFormat.AsCoefficient(from), DisplayFormat.AsCoefficient(to)), EditCause.UserEdit);
    }

    /// <summary>
    /// <c>revertTo</c> is the name the ψ factors revert to from "Custom".
    /// </summary>
    public static EditDescriptor RevertPsiFactors(string loadName, string revertTo)
    {
        // Change("Custom", revertTo) gives " (Custom → <revertTo>)", so the label always shows the
        // move away from "Custom".
        return new EditDescriptor("BasicLoad.RevertPsiOverride", "Revert ψ factors - " + loadName + Change("Custom", revertTo), EditCause.UserEdit);
    }

    public static EditDescriptor AddLoadCase()
    {
        // Wrapped by AssistantAddLoadCase, whose name only gains the prefix.
        return new EditDescriptor("BasicLoad.Add", "Add load case", EditCause.UserEdit);
    }

    public static EditDescriptor DuplicateLoadCase(string loadName)
    {
        // The source case's name follows an inline " - ".
        return new EditDescriptor("BasicLoad.Duplicate", "Duplicate load case - " + loadName, EditCause.UserEdit);
    }

    public static EditDescriptor RemoveLoadCase(string loadName)
    {
        // Also wrapped by AssistantDeleteLoadCase, so both undo entries read alike.
        return new EditDescriptor("BasicLoad.Remove", "Remove load case - " + loadName, EditCause.UserEdit);
    }

    /// <summary>
    /// The batch form - one edit whatever the count.
    /// </summary>
    public static EditDescriptor RemoveSelectedLoadCases()
    {
        // One label whatever the number of cases selected.
        return new EditDescriptor("BasicLoad.DeleteSelected", "Remove selected load cases", EditCause.UserEdit);
    }

    public static EditDescriptor ConsolidateDuplicateLoadCases()
    {
        // A fixed label with no count of merged cases.
        return new EditDescriptor("BasicLoad.ConsolidateDuplicates", "Consolidate duplicate load cases", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Geometry - section type, dimensions, boundary points, mesh refinement
    // ---------------------------------------------------------------------

    public static EditDescriptor SetSectionType(string sectionTypeName)
    {
        // Wrapped by AssistantSetSectionType; the type name is appended as passed.
        return new EditDescriptor("Geometry.SwitchSectionType",
            "Set section type to " + sectionTypeName, EditCause.UserEdit);
    }

    /// <summary>
    /// A picked hollow-core profile, which may land the grade and the strand pattern too.
    /// </summary>
    public static EditDescriptor SetHollowCoreProfile(string designation,
        string? concreteGrade = null, string? strandPattern = null)
    {
        // OfType<string>() drops the null entries, leaving zero, one or two phrases in the order
        // grade then pattern.
        var others = new[] { concreteGrade is null ? null : "concrete grade to " + concreteGrade,
            strandPattern is null ? null : "strand pattern to " + strandPattern }.OfType<string>().ToArray();

        // With designation P1 alone the label is "Set hollow core profile to P1". With a grade
        // only it adds " and concrete grade to <grade>". With both it becomes "Set hollow core
        // profile to P1 (3 changes)", the count being the extras plus the profile.
        var label = others.Length switch
        {
            0 => "Set hollow core profile to " + designation,
            1 => "Set hollow core profile to " + designation + " and " + others[0],
            _ => $"Set hollow core profile to {designation} ({others.Length + 1} changes)",
        };

        // Every case shares "Geometry.PickPrefabProfile", whatever the label says.
        return new EditDescriptor("Geometry.PickPrefabProfile", label, EditCause.UserEdit);
    }

    /// <summary>
    /// Imports a section drawing as the section, as one undoable edit.
    /// </summary>
    public static EditDescriptor ImportDrawingAsSection(string fileName)
    {
        // The file name is appended verbatim.
        return new EditDescriptor("Geometry.ImportDrawing", "Import section from " + fileName, EditCause.UserEdit);
    }

    /// <summary>
    /// A correction to a profile, named by the caller's action label. One edit, because one
    /// undo takes it all back.
    /// </summary>
    public static EditDescriptor TakeProfileCorrection(string actionLabel, string designation)
        => new EditDescriptor("Geometry.TakeProfileCorrection", actionLabel + " for " + designation, EditCause.UserEdit);

    /// <summary>
    /// Saws the element to its built width, or back to full width - one edit either way,
    /// because one undo takes it back.
    /// </summary>
    public static EditDescriptor SawToWidth(string designation, SlabCut? cut) => new EditDescriptor(
        "Geometry.SawToWidth",
        cut is null
            ? "Restore " + designation + " to full width"
            : $"Saw {designation} to {PickedProfileSheet.Number(cut.WidthLeft_mm)} mm along its {SectionPickerCopy.SawnSide(cut.Edge)} edge",
        EditCause.UserEdit);

    /// <summary>
    /// The one dimension edit's label - <see cref="Dimension.DisplayName"/> with its first
    /// letter lower-cased, so the verb and the readout's own words always agree.
    /// </summary>
    private static EditDescriptor EditDimension(string slug, Dimension dimension, double? to_mm)
    {
        // Only the first character is lowered, culture-invariantly, and [1..] keeps the rest, so a
        // display name "Web depth" becomes "web depth". An empty DisplayName would throw
        // IndexOutOfRangeException at [0].
        var name = char.ToLowerInvariant(dimension.DisplayName[0]) + dimension.DisplayName[1..];
        // The to_mm value is nullable, so clearing a dimension reads "Clear <dimension>".
        return new EditDescriptor(slug, SetTyped(name, to_mm, "mm"), EditCause.UserEdit);
    }

    /// <summary>
    /// Each of the dimension factories below passes only its slug and Dimension member, so their
    /// wording all comes from EditDimension.
    /// </summary>
    public static EditDescriptor EditWidth(double? to_mm) => EditDimension("Geometry.EditWidth", Dimension.Width, to_mm);

    public static EditDescriptor EditHeight(double? to_mm) => EditDimension("Geometry.EditHeight", Dimension.Height, to_mm);

    /// <summary>
    /// The section's own diameter, separate from any bar diameter edit.
    /// </summary>
    public static EditDescriptor EditSectionDiameter(double? to_mm) => EditDimension("Geometry.EditSectionDiameter", Dimension.Diameter, to_mm);

    public static EditDescriptor EditFlangeWidth(double? to_mm) => EditDimension("Geometry.EditFlangeWidth", Dimension.FlangeWidth, to_mm);

    public static EditDescriptor EditFlangeDepth(double? to_mm) => EditDimension("Geometry.EditFlangeDepth", Dimension.FlangeDepth, to_mm);

    public static EditDescriptor EditWebWidth(double? to_mm) => EditDimension("Geometry.EditWebWidth", Dimension.WebWidth, to_mm);

    public static EditDescriptor EditWebDepth(double? to_mm) => EditDimension("Geometry.EditWebDepth", Dimension.WebDepth, to_mm);

    public static EditDescriptor EditTotalHeight(double? to_mm) => EditDimension("Geometry.EditTotalHeight", Dimension.TotalHeight, to_mm);

    /// <summary>
    /// Shares "Geometry.EditOutline" with adding and removing points, and shows the number exactly
    /// as passed.
    /// </summary>
    public static EditDescriptor MoveBoundaryPoint(int number)
    {
        return new EditDescriptor("Geometry.EditOutline", $"Move point {number}", EditCause.UserEdit);
    }

    public static EditDescriptor AddBoundaryPoint()
    {
        // Carries no index, so the new point's position is not named.
        return new EditDescriptor("Geometry.EditOutline", "Add point", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveBoundaryPoint(int number)
    {
        // The removed point's number appears as passed.
        return new EditDescriptor("Geometry.EditOutline", $"Remove point {number}", EditCause.UserEdit);
    }

    public static EditDescriptor AddHole(int hole)
    {
        // Hole edits share "Geometry.EditHole", and their labels call a hole a "void".
        return new EditDescriptor("Geometry.EditHole", $"Add void {hole}", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveHole(int hole)
    {
        return new EditDescriptor("Geometry.EditHole", $"Remove void {hole}", EditCause.UserEdit);
    }

    /// <summary>
    /// The arguments come as hole then number, but the label puts the point first, as in "Move
    /// point 3 of void 2".
    /// </summary>
    public static EditDescriptor MoveHolePoint(int hole, int number)
    {
        return new EditDescriptor("Geometry.EditHole", $"Move point {number} of void {hole}", EditCause.UserEdit);
    }

    /// <summary>
    /// Only the void is named; the new point carries no number.
    /// </summary>
    public static EditDescriptor AddHolePoint(int hole)
    {
        return new EditDescriptor("Geometry.EditHole", $"Add point to void {hole}", EditCause.UserEdit);
    }

    /// <summary>
    /// Same word order as MoveHolePoint, with the point first.
    /// </summary>
    public static EditDescriptor RemoveHolePoint(int hole, int number)
    {
        return new EditDescriptor("Geometry.EditHole", $"Remove point {number} of void {hole}", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Structural topping
    // ---------------------------------------------------------------------

    public static EditDescriptor AddStructuralTopping()
    {
        // Every topping edit shares "Geometry.EditTopping", so only the labels tell them apart.
        return new EditDescriptor("Geometry.EditTopping", "Add structural topping", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveStructuralTopping()
    {
        return new EditDescriptor("Geometry.EditTopping", "Remove structural topping", EditCause.UserEdit);
    }

    public static EditDescriptor EditToppingThickness(double? to_mm)
    {
        // A nullable value, so clearing reads "Clear topping thickness".
        return new EditDescriptor("Geometry.EditTopping", SetTyped("topping thickness", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditToppingCastingAge(double? to_days)
    {
        // Days(to_days) picks the unit word, so a value of 1 reads with "day" and any other with
        // "days"; null gives the "Clear" form.
        return new EditDescriptor("Geometry.EditTopping", SetTyped("topping casting age", to_days, Days(to_days)), EditCause.UserEdit);
    }

    public static EditDescriptor AddToppingMesh()
    {
        // Paired with RemoveToppingMesh under the shared topping name.
        return new EditDescriptor("Geometry.EditTopping", "Add topping mesh", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveToppingMesh()
    {
        return new EditDescriptor("Geometry.EditTopping", "Remove topping mesh", EditCause.UserEdit);
    }

    public static EditDescriptor EditToppingMeshDiameter(double? to_mm)
    {
        // The mesh's three numeric fields each go through SetTyped in mm.
        return new EditDescriptor("Geometry.EditTopping", SetTyped("topping mesh diameter", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditToppingMeshSpacing(double? to_mm)
    {
        return new EditDescriptor("Geometry.EditTopping", SetTyped("topping mesh spacing", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditToppingMeshCover(double? to_mm)
    {
        return new EditDescriptor("Geometry.EditTopping", SetTyped("topping mesh cover", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor SetToppingConcrete(string grade)
    {
        // The grade is appended as passed.
        return new EditDescriptor("Geometry.EditTopping", "Set topping concrete to " + grade, EditCause.UserEdit);
    }

    public static EditDescriptor SetInterfaceRoughness(string roughness)
    {
        // The roughness text is lower-cased in full before being appended.
        return new EditDescriptor("Geometry.EditTopping", "Set interface roughness to " + roughness.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetEurocodeVersion(string version)
    {
        // Design-code edits share "DesignCode.Edit", so version, annex, edition, security class
        // and loading age differ only by label.
        return new EditDescriptor("DesignCode.Edit", "Set Eurocode version to " + version, EditCause.UserEdit);
    }

    public static EditDescriptor SetNationalAnnex(string countryName)
    {
        // The country's name is appended as passed.
        return new EditDescriptor("DesignCode.Edit", "Set National Annex to " + countryName, EditCause.UserEdit);
    }
    public static EditDescriptor SetNationalAnnexEdition(string editionName)
    {
        // Same name as the other design-code edits, with the edition's name appended.
        return new EditDescriptor("DesignCode.Edit", "Set National Annex edition to " + editionName,
            EditCause.UserEdit);
    }

    public static EditDescriptor EditSecurityClass()
    {
        // A fixed label; the class chosen is not named.
        return new EditDescriptor("DesignCode.Edit", "Edit security class", EditCause.UserEdit);
    }

    public static EditDescriptor SetDesignLoadingAge(DesignLoadingAge age)
    {
        // DesignLoadingAgeCopy.Name renders the age for the label.
        return new EditDescriptor("DesignCode.Edit", "Set design loading to " + DesignLoadingAgeCopy.Name(age),
            EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Material selection
    // ---------------------------------------------------------------------

    public static EditDescriptor SetConcreteGrade(string to)
    {
        // Wrapped by AssistantSetConcreteGrade.
        return new EditDescriptor("Concrete.SelectGrade", "Set concrete grade to " + to, EditCause.UserEdit);
    }

    public static EditDescriptor SetReinforcementSteelGrade(string to)
    {
        // Wrapped by AssistantSetSteelGrade.
        return new EditDescriptor("Steel.SelectGrade", "Set reinforcement steel grade to " + to, EditCause.UserEdit);
    }

    public static EditDescriptor SetIncludeSteelHardening(bool include)
    {
        // The capitalised model names follow "to", matching the assistant variant's label.
        return new EditDescriptor("Steel.SetIncludeHardening", "Set steel stress-strain model to " + (include ? "With Hardening" : "Elastic-Plastic"), EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Creep and shrinkage
    // ---------------------------------------------------------------------

    /// <summary>
    /// <paramref name="toDays"/> is the concrete's own age.
    /// </summary>
    public static EditDescriptor EditConcreteAge(double toDays)
    {
        // A plain double, with Days choosing between "day" and "days" for the unit.
        return new EditDescriptor("CreepShrinkage.SetTDays", SetTyped("age of concrete", toDays, Days(toDays)), EditCause.UserEdit);
    }

    public static EditDescriptor SetUseParabolicRectangular(bool useParabolicRectangular)
    {
        // Wrapped by AssistantSetUseParabolicRectangular.
        return new EditDescriptor("Concrete.SetParabolicRectangular", "Set concrete stress-strain model to " + (useParabolicRectangular ? "Parabolic-rectangular" : "Rectangular"), EditCause.UserEdit);
    }

    public static EditDescriptor EditMaxAggregateSize(double to_mm)
    {
        // Always shows a value in mm, since the argument is not nullable.
        return new EditDescriptor("Concrete.SetMaxAggregateSize", SetTyped("maximum aggregate size", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor SwitchStrongCoarseAggregate(bool strong)
    {
        // true gives "Switch on strong coarse aggregate" and false "Switch off …".
        return new EditDescriptor("Concrete.SetStrongCoarseAggregate", "Switch " + (strong ? "on" : "off") + " strong coarse aggregate", EditCause.UserEdit);
    }

    /// <summary>
    /// Both strains' checkbox are the same question for two quantities, so the two edits
    /// word alike.
    /// </summary>
    public static EditDescriptor SetCreepAutoCalculation(bool automatic)
    {
        // true reads "automatic" and false "manual"; the shrinkage edit below uses the same
        // wording.
        return new EditDescriptor("CreepShrinkage.SetCreepAuto", "Set creep coefficient to " + (automatic ? "automatic" : "manual"), EditCause.UserEdit);
    }

    public static EditDescriptor SetShrinkageAutoCalculation(bool automatic)
    {
        // Mirrors the creep label's automatic and manual wording.
        return new EditDescriptor("CreepShrinkage.SetShrinkageAuto", "Set shrinkage strain to " + (automatic ? "automatic" : "manual"), EditCause.UserEdit);
    }

    public static EditDescriptor CalculateCreepAndShrinkageByAnnexB()
    {
        // A fixed label with no value shown.
        return new EditDescriptor("CreepShrinkage.ByAnnexB", "Calculate creep and shrinkage by Annex B", EditCause.UserEdit);
    }

    public static EditDescriptor EditManualCreepCoefficient(double? to)
    {
        // A null value reads "Clear creep coefficient"; a number has no unit.
        return new EditDescriptor("CreepShrinkage.SetManualCreep", SetTyped("creep coefficient", to), EditCause.UserEdit);
    }

    public static EditDescriptor EditManualShrinkageStrain(double? toPermille)
    {
        // The unit is per mille, so a value reads "Set shrinkage strain to" the number with ‰.
        return new EditDescriptor("CreepShrinkage.SetManualShrinkage", SetTyped("shrinkage strain", toPermille, "‰"), EditCause.UserEdit);
    }

    public static EditDescriptor SetEvaluationAgeMode(bool automatic)
    {
        // Neither wording shows an age; only the mode is named.
        return new EditDescriptor("CreepShrinkage.SetEvaluationAgeMode", automatic ? "Set age of concrete to follow design life" : "Set age of concrete to an entered value", EditCause.UserEdit);
    }

    public static EditDescriptor EditAgeAtLoading(double toDays)
    {
        // Days picks the unit word for the age at loading.
        return new EditDescriptor("CreepShrinkage.SetT0Days", SetTyped("age at loading", toDays, Days(toDays)), EditCause.UserEdit);
    }

    public static EditDescriptor EditAgeAtDrying(double toDays)
    {
        // Same as age at loading, for the age at drying.
        return new EditDescriptor("CreepShrinkage.SetTsDays", SetTyped("age at drying", toDays, Days(toDays)), EditCause.UserEdit);
    }

    public static EditDescriptor EditRelativeHumidity(double toPercent)
    {
        // The value is shown with "%" as its unit.
        return new EditDescriptor("CreepShrinkage.SetRH", SetTyped("relative humidity", toPercent, "%"), EditCause.UserEdit);
    }

    public static EditDescriptor SetCementClass(CementClass cementClass)
    {
        // Slow, Normal and Rapid map to S, N and R; with no discard, any other value throws
        // SwitchExpressionException.
        var letter = cementClass switch
        {
            CementClass.Slow => "S",
            CementClass.Normal => "N",
            CementClass.Rapid => "R",
        };
        // Only the letter follows "to", as in "Set cement class to R".
        return new EditDescriptor("CreepShrinkage.SetCementClass", "Set cement class to " + letter, EditCause.UserEdit);
    }

    public static EditDescriptor SetDryingExposure()
    {
        // The label says "Edit" and names no exposure, although the method says Set.
        return new EditDescriptor("CreepShrinkage.SetDryingExposure", "Edit drying exposure", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Member dialog
    // ---------------------------------------------------------------------

    public static EditDescriptor SetSupportCondition(SupportCondition condition)
    {
        // MemberCopy.Name renders the support condition; the overloads below render bracing and
        // wall exposure in the same way.
        return new EditDescriptor("Member.SetSupportCondition", "Set support condition to " + MemberCopy.Name(condition), EditCause.UserEdit);
    }

    public static EditDescriptor EditBucklingLengthInFire(double? to_m)
    {
        // A nullable value in metres, so clearing reads "Clear buckling length in fire".
        return new EditDescriptor("Member.SetBucklingLengthInFire", SetTyped("buckling length in fire", to_m, "m"), EditCause.UserEdit);
    }

    public static EditDescriptor SetBracing(Bracing bracing)
    {
        // The bracing's display text from MemberCopy follows "to".
        return new EditDescriptor("Member.SetBracing", "Set bracing to " + MemberCopy.Name(bracing), EditCause.UserEdit);
    }

    public static EditDescriptor SetWallFireExposure(WallFireExposure exposure)
    {
        // The exposure's display text from MemberCopy is appended without a case change.
        return new EditDescriptor("Member.SetWallFireExposure", "Set exposed sides of the wall to " + MemberCopy.Name(exposure), EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Precast check - the project's settings and the tree's members
    // ---------------------------------------------------------------------

    public static EditDescriptor AddPrecastMember(string name)
    {
        // Precast member edits use the "PrecastMember." prefix and project-wide edits use
        // "PrecastProject.".
        return new EditDescriptor("PrecastMember.Add", "Add member " + name, EditCause.UserEdit);
    }

    public static EditDescriptor DuplicatePrecastMember(string name)
    {
        // The member being duplicated is named; the copy's name is not.
        return new EditDescriptor("PrecastMember.Duplicate", "Duplicate member " + name, EditCause.UserEdit);
    }

    public static EditDescriptor RemovePrecastMember(string name)
    {
        // The member's name is appended after "Remove member".
        return new EditDescriptor("PrecastMember.Remove", "Remove member " + name, EditCause.UserEdit);
    }

    public static EditDescriptor MovePrecastMember(string name)
    {
        // Only the member is named; where it moved to is not.
        return new EditDescriptor("PrecastMember.Move", "Move member " + name, EditCause.UserEdit);
    }

    public static EditDescriptor RenamePrecastMember(string from, string to)
    {
        // Both the old and new names follow the separator.
        return new EditDescriptor("PrecastMember.Rename", $"Rename member{TargetSeparator}{from} → {to}", EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberLength(string name)
    {
        // The new length is not shown, only the member's name.
        return new EditDescriptor("PrecastMember.Length", "Set the length of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastSafetyClass(string safetyClassCode)
    {
        // The safety class code follows directly, with no "to".
        return new EditDescriptor("PrecastProject.SafetyClass", "Set safety class " + safetyClassCode, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastPermanentFactors(string permanentFactors)
    {
        // The permanent-factor text is appended after the fixed phrase.
        return new EditDescriptor("PrecastProject.PermanentFactors", "Factor the permanent loads " + permanentFactors, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastStrandCoverAndSpacing(bool checks)
    {
        // true reads as checking cover and spacing; false reads "Accept the strands as placed".
        return new EditDescriptor("PrecastProject.StrandCoverAndSpacing", checks ? "Check concrete cover and strand spacing per EC2" : "Accept the strands as placed", EditCause.UserEdit);
    }

    /// <summary>
    /// Closing the note - the toggle stays off, so the next input does not bring it back.
    /// </summary>
    public static EditDescriptor DismissPrecastStrandCoverNote()
    {
        // A fixed label with no argument.
        return new EditDescriptor("PrecastProject.StrandCoverNoteDismissed", "Dismiss the cover and spacing note", EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastCementClass(string cementClass)
    {
        // The cement class is appended as passed.
        return new EditDescriptor("PrecastProject.CementClass", "Set the project's cement class to " + cementClass, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastFreeEdges(string freeEdges)
    {
        // The free-edges text is lower-cased in full.
        return new EditDescriptor("PrecastProject.FreeEdges", "Set the project's free edges to " + freeEdges.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastSagLimit(string limit)
    {
        // The limit text is appended as passed.
        return new EditDescriptor("PrecastProject.SagLimit", "Set the sag or camber limit to " + limit, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMovementLimit(string limit)
    {
        // Same shape as the sag limit, under "PrecastProject.MovementLimit".
        return new EditDescriptor("PrecastProject.MovementLimit", "Set the movement limit to " + limit, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastHumidity(string stageName)
    {
        // Only the stage name appears, lower-cased in full; the humidity value does not.
        return new EditDescriptor("PrecastProject.Humidity", "Set the humidity in " + stageName.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberProfile(string name, string profile)
    {
        // Both the member and the profile are named.
        return new EditDescriptor("PrecastMember.Profile", "Set the profile of " + name + " to " + profile, EditCause.UserEdit);
    }

    /// <summary>
    /// Bringing a drawing of the element in as that member's profile - one undoable edit.
    /// </summary>
    public static EditDescriptor ImportPrecastMemberDrawing(string name, string fileName)
    {
        // The file name and the member's name both appear verbatim.
        return new EditDescriptor("PrecastMember.ImportDrawing",
            "Import " + fileName + " as the profile of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberConcrete(string name, string grade)
    {
        // The grade is appended as passed.
        return new EditDescriptor("PrecastMember.Concrete", "Set the concrete of " + name + " to " + grade, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberCementClass(string name, string cementClass)
    {
        // Shares "PrecastMember.CementClass" with ClearPrecastMemberCementClass; setting names a
        // class.
        return new EditDescriptor("PrecastMember.CementClass", "Set the cement class of " + name + " to " + cementClass, EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberCementClass(string name)
    {
        // Clearing reads as taking the project's value instead.
        return new EditDescriptor("PrecastMember.CementClass", "Take the project's cement class for " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberRelease(string name, string release)
    {
        // The release text is lower-cased in full.
        return new EditDescriptor("PrecastMember.Release", "Set the strand release of " + name + " to " + release.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberFreeEdges(string name, string freeEdges)
    {
        // Shares its name with ClearPrecastMemberFreeEdges; the text is lower-cased in full.
        return new EditDescriptor("PrecastMember.FreeEdges", "Set the free edges of " + name + " to " + freeEdges.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberFreeEdges(string name)
    {
        // Clearing reads as taking the project's free edges.
        return new EditDescriptor("PrecastMember.FreeEdges", "Take the project's free edges for " + name, EditCause.UserEdit);
    }

    /// <remarks>
    /// <paramref name="label"/> is the caller's own description of the edit, used as it is.
    /// </remarks>
    public static EditDescriptor EditPrecastMemberReinforcement(string label)
    {
        // The caller's label is used verbatim under one shared name.
        return new EditDescriptor("PrecastMember.Reinforcement", label, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberFireExposure(string name, string exposure)
    {
        // The exposure text is lower-cased in full.
        return new EditDescriptor("PrecastMember.FireExposure", "Set the exposed sides of " + name + " to " + exposure.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberFire(string name, string fire)
    {
        // The fire class is appended as passed.
        return new EditDescriptor("PrecastMember.Fire", "Set the fire class of " + name + " to " + fire, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberExposureClass(string name, string exposureClass)
    {
        // The exposure class is appended as passed.
        return new EditDescriptor("PrecastMember.ExposureClass", "Set the exposure class of " + name + " to " + exposureClass, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberMaxCrackWidth(string name, string width)
    {
        // Shares "PrecastMember.MaxCrackWidth" with its clear form.
        return new EditDescriptor("PrecastMember.MaxCrackWidth", "Set the max crack width of " + name + " to " + width, EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberMaxCrackWidth(string name)
    {
        // Clearing reads as taking the annex's value.
        return new EditDescriptor("PrecastMember.MaxCrackWidth", "Take the annex's max crack width for " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberTransferBasis(string name)
    {
        // The chosen basis is not shown in the label.
        return new EditDescriptor("PrecastMember.TransferBasis", "Set the strength at transfer of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberSelfWeight(string name, string selfWeight)
    {
        // Shares "PrecastMember.SelfWeight" with the clear form below.
        return new EditDescriptor("PrecastMember.SelfWeight", "Set the self-weight of " + name + " to " + selfWeight, EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberSelfWeight(string name)
    {
        // Clearing says the typed self-weight is removed.
        return new EditDescriptor("PrecastMember.SelfWeight", "Clear the typed self-weight of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberOwnStrands(string name, int strandCount)
    {
        // The strand count is interpolated into the sentence.
        return new EditDescriptor("PrecastMember.OwnStrands", $"Give {name} its own layout of {strandCount} strands", EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberInitialStress(string name, string stress)
    {
        // The stress text is appended as passed.
        return new EditDescriptor("PrecastMember.InitialStress", "Set the initial prestress of " + name + " to " + stress, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberReleaseTensileStrength(string name, string strength)
    {
        // Shares its name with ClearPrecastMemberReleaseTensileStrength.
        return new EditDescriptor("PrecastMember.ReleaseTensileStrength", "Set the tensile strength at release of " + name + " to " + strength, EditCause.UserEdit);
    }

    /// <summary>
    /// The producer's statement that this element's strands are its own pattern.
    /// </summary>
    public static EditDescriptor SetPrecastMemberProducersOwnPattern(string name, string producer)
    {
        // The producer's name takes "'s" directly, as in "… as <producer>'s own pattern".
        return new EditDescriptor("PrecastMember.ProducersOwnPattern", $"State the strands of {name} as {producer}'s own pattern", EditCause.UserEdit);
    }

    /// <summary>
    /// Taking the producer's own pattern back.
    /// </summary>
    public static EditDescriptor ClearPrecastMemberProducersOwnPattern(string name)
    {
        // Same name as the statement edit, with a clearing label that names no producer.
        return new EditDescriptor("PrecastMember.ProducersOwnPattern", "Clear the producer's own pattern of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberHeatCuring(string name, string rise)
    {
        // Shares "PrecastMember.HeatCuring" with ClearPrecastMemberHeatCuring.
        return new EditDescriptor("PrecastMember.HeatCuring", "Set the heat-curing rise of " + name + " to " + rise, EditCause.UserEdit);
    }

    /// <summary>
    /// Where the creep from transfer of this member is counted from - the word lower-cased
    /// for the sentence.
    /// </summary>
    public static EditDescriptor SetPrecastMemberCreepCountedFrom(string name, string countedFrom)
    {
        // The countedFrom word is lower-cased in full after "from the".
        return new EditDescriptor("PrecastMember.CreepCountedFrom", "Count the creep from transfer of " + name + " from the " + countedFrom.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberSelfWeightFactorAtRelease(string name, string factor)
    {
        // The factor text is appended as passed.
        return new EditDescriptor("PrecastMember.SelfWeightFactorAtRelease", "Set the self-weight factor at release of " + name + " to " + factor, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberSpallingAtRelease(string name, bool checks)
    {
        // true reads "Check spalling at release of <name>"; false leaves it "to the producer".
        // Both share one name.
        return new EditDescriptor("PrecastMember.SpallingAtRelease",
            checks ? "Check spalling at release of " + name : "Leave spalling at release of " + name + " to the producer",
            EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberHeatCuring(string name)
    {
        // The clear form of the heat-curing edit; no value is shown.
        return new EditDescriptor("PrecastMember.HeatCuring", "Clear the heat curing of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberReleaseTensileStrength(string name)
    {
        // The clear form of the release tensile strength edit.
        return new EditDescriptor("PrecastMember.ReleaseTensileStrength", "Clear the tensile strength at release of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberTransferCompressionIncrease(string name, bool allowed)
    {
        // true reads "Raise the compression limit at transfer" and false "Lower …"; both share one
        // name.
        return new EditDescriptor("PrecastMember.TransferCompressionIncrease",
            allowed ? "Raise the compression limit at transfer of " + name : "Lower the compression limit at transfer of " + name,
            EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberStageStart(string name, string stageName)
    {
        // The stage name is lower-cased in full and placed before the member's name.
        return new EditDescriptor("PrecastMember.StageStart", "Set the start of " + stageName.ToLowerInvariant() + " of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor MovePrecastMemberSupport(string name, string stageName)
    {
        // Only the stage and member are named, not which support moved.
        return new EditDescriptor("PrecastMember.Supports", "Move a support in " + stageName.ToLowerInvariant() + " of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberBearingLength(string name, string stageName)
    {
        // Like the support move, it does not say which bearing was set.
        return new EditDescriptor("PrecastMember.BearingLength", "Set a bearing length in " + stageName.ToLowerInvariant() + " of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberHumidity(string name, string stageName)
    {
        // Three edits share "PrecastMember.Humidity": set in one stage, take the project's in
        // every stage, and take the project's in one stage.
        return new EditDescriptor("PrecastMember.Humidity", "Set the humidity in " + stageName.ToLowerInvariant() + " of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor TakePrecastProjectHumidity(string name)
    {
        // The every-stage reset names no stage.
        return new EditDescriptor("PrecastMember.Humidity", "Take the project's humidity in every stage of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberHumidity(string name, string stageName)
    {
        // The single-stage reset, with the stage name lower-cased.
        return new EditDescriptor("PrecastMember.Humidity", "Take the project's humidity in " + stageName.ToLowerInvariant() + " of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberAgeing(string name, string quantity, string stageName)
    {
        // Shares "PrecastMember.Ageing" with its clear form; "Type" marks a typed value.
        return new EditDescriptor("PrecastMember.Ageing", $"Type {quantity} in {stageName.ToLowerInvariant()} of {name}", EditCause.UserEdit);
    }

    public static EditDescriptor ClearPrecastMemberAgeing(string name, string quantity, string stageName)
    {
        // The clear form reads as taking EC2's value for the quantity.
        return new EditDescriptor("PrecastMember.Ageing", $"Take EC2's {quantity} in {stageName.ToLowerInvariant()} of {name}", EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberAgeingSource(string name, string source)
    {
        // The source text is lower-cased in full and appended after a space.
        return new EditDescriptor("PrecastMember.AgeingSource", "Take the creep and shrinkage of " + name + " " + source.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberFinalBearing(string name, string end)
    {
        // The end text is lower-cased in full and placed before "final bearing".
        return new EditDescriptor("PrecastMember.FinalBearing", "Set the " + end.ToLowerInvariant() + " final bearing of " + name, EditCause.UserEdit);
    }

    /// <summary>
    /// Add, edit and remove load each share "PrecastMember.Load", with prepositions of "to", "on"
    /// and "from".
    /// </summary>
    public static EditDescriptor AddPrecastMemberLoad(string name, string load)
        => new EditDescriptor("PrecastMember.Load", "Add the load " + load + " to " + name, EditCause.UserEdit);

    public static EditDescriptor EditPrecastMemberLoad(string name, string load)
        => new EditDescriptor("PrecastMember.Load", "Edit the load " + load + " on " + name, EditCause.UserEdit);

    public static EditDescriptor DeletePrecastMemberLoad(string name, string load)
        => new EditDescriptor("PrecastMember.Load", "Remove the load " + load + " from " + name, EditCause.UserEdit);

    /// <summary>
    /// Cut-block edits share "PrecastMember.CutBlock"; adding names no block.
    /// </summary>
    public static EditDescriptor AddPrecastMemberCutBlock(string name)
        => new EditDescriptor("PrecastMember.CutBlock", "Add a cut block to " + name, EditCause.UserEdit);

    /// <summary>
    /// The block's name is lower-cased in full, and the label calls the edit a move.
    /// </summary>
    public static EditDescriptor EditPrecastMemberCutBlock(string name, string block)
        => new EditDescriptor("PrecastMember.CutBlock", "Move " + block.ToLowerInvariant() + " of " + name, EditCause.UserEdit);

    /// <summary>
    /// Removal names the block, lower-cased, and the member.
    /// </summary>
    public static EditDescriptor RemovePrecastMemberCutBlock(string name, string block)
        => new EditDescriptor("PrecastMember.CutBlock", "Remove " + block.ToLowerInvariant() + " from " + name, EditCause.UserEdit);

    /// <summary>
    /// Add, change, remove, copy, mirror and design link zones all share "PrecastMember.LinkZone".
    /// </summary>
    public static EditDescriptor AddPrecastMemberLinkZone(string name)
        => new EditDescriptor("PrecastMember.LinkZone", "Add a link zone to " + name, EditCause.UserEdit);

    /// <summary>
    /// The zone's name is lower-cased in full.
    /// </summary>
    public static EditDescriptor EditPrecastMemberLinkZone(string name, string zone)
        => new EditDescriptor("PrecastMember.LinkZone", "Change " + zone.ToLowerInvariant() + " of " + name, EditCause.UserEdit);

    /// <summary>
    /// The first link has its own name, "PrecastMember.FirstLink", separate from the zone edits.
    /// </summary>
    public static EditDescriptor MovePrecastMemberFirstLink(string name)
        => new EditDescriptor("PrecastMember.FirstLink", "Change the first link of " + name, EditCause.UserEdit);

    /// <summary>
    /// Removal lower-cases the zone's name like the change edit.
    /// </summary>
    public static EditDescriptor RemovePrecastMemberLinkZone(string name, string zone)
        => new EditDescriptor("PrecastMember.LinkZone", "Remove " + zone.ToLowerInvariant() + " from " + name, EditCause.UserEdit);

    /// <summary>
    /// Only the source zone is named, not where the copy lands.
    /// </summary>
    public static EditDescriptor CopyPrecastMemberLinkZone(string name, string zone)
        => new EditDescriptor("PrecastMember.LinkZone", "Copy " + zone.ToLowerInvariant() + " of " + name, EditCause.UserEdit);

    /// <summary>
    /// Acts on all of the member's zones, so no zone is named.
    /// </summary>
    public static EditDescriptor MirrorPrecastMemberLinkZones(string name)
        => new EditDescriptor("PrecastMember.LinkZone", "Mirror the link zones of " + name, EditCause.UserEdit);

    /// <summary>
    /// Same shared name, naming only the member.
    /// </summary>
    public static EditDescriptor DesignPrecastMemberLinkZones(string name)
        => new EditDescriptor("PrecastMember.LinkZone", "Design the link zones of " + name, EditCause.UserEdit);

    public static EditDescriptor MovePrecastMemberLoadWindow(string name, string load)
    {
        // Neither the old nor the new stages appear in the label.
        return new EditDescriptor("PrecastMember.LoadWindow", $"Change the stages the load {load} on {name} acts in", EditCause.UserEdit);
    }

    public static EditDescriptor CastPrecastMemberTopping(string name)
    {
        // Shares "PrecastMember.Topping" with the removal below.
        return new EditDescriptor("PrecastMember.Topping", "Cast a structural topping on " + name, EditCause.UserEdit);
    }

    public static EditDescriptor RemovePrecastMemberTopping(string name)
    {
        // The removal reads "Take the structural topping off <name>".
        return new EditDescriptor("PrecastMember.Topping", "Take the structural topping off " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberToppingThickness(string name, string thickness)
    {
        // The thickness text is appended as passed.
        return new EditDescriptor("PrecastMember.ToppingThickness", "Set the topping thickness of " + name + " to " + thickness, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberToppingDaysBeforeItActs(string name, string days)
    {
        // The days text is appended as passed after "after".
        return new EditDescriptor("PrecastMember.ToppingDaysBeforeItActs", "Set the topping of " + name + " to act compositely after " + days, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberToppingConcrete(string name, string grade)
    {
        // The grade is appended as passed.
        return new EditDescriptor("PrecastMember.ToppingConcrete", "Set the topping concrete of " + name + " to " + grade, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberToppingInterface(string name, string roughness)
    {
        // The roughness text is lower-cased in full.
        return new EditDescriptor("PrecastMember.ToppingInterface", "Set the topping interface of " + name + " to " + roughness.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor CheckPrecastMemberInTransport(string name)
    {
        // Shares "PrecastMember.Transport" with the stop edit.
        return new EditDescriptor("PrecastMember.Transport", "Check " + name + " in transport", EditCause.UserEdit);
    }

    public static EditDescriptor StopCheckingPrecastMemberInTransport(string name)
    {
        // The stop edit, under the same name.
        return new EditDescriptor("PrecastMember.Transport", "Stop checking " + name + " in transport", EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberDynamicFactor(string name, string factor)
    {
        // The factor text is appended as passed.
        return new EditDescriptor("PrecastMember.DynamicFactor", "Set the dynamic factor in transport of " + name + " to " + factor, EditCause.UserEdit);
    }

    public static EditDescriptor HoldPrecastMemberAgainstRotation(string name, string stageName)
    {
        // Shares "PrecastMember.HeldAgainstRotation" with FreePrecastMemberToRotate; the stage
        // name is lower-cased.
        return new EditDescriptor("PrecastMember.HeldAgainstRotation", "Hold " + name + " against rotation while the slabs are placed in " + stageName.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor FreePrecastMemberToRotate(string name, string stageName)
    {
        // The other state of the same name, reading as slabs on one ledge alone.
        return new EditDescriptor("PrecastMember.HeldAgainstRotation", "Check " + name + " with the slabs on one ledge alone in " + stageName.ToLowerInvariant(), EditCause.UserEdit);
    }

    public static EditDescriptor CountPrecastMemberLinksAcrossTheInterface(string name)
    {
        // Shares "PrecastMember.ToppingLinks" with the stop edit below.
        return new EditDescriptor("PrecastMember.ToppingLinks", "Count the links of " + name + " across the topping interface", EditCause.UserEdit);
    }

    public static EditDescriptor StopCountingPrecastMemberLinksAcrossTheInterface(string name)
    {
        // The stop form under the same name.
        return new EditDescriptor("PrecastMember.ToppingLinks", "Stop counting the links of " + name + " across the topping interface", EditCause.UserEdit);
    }

    public static EditDescriptor PutPrecastMemberToppingMesh(string name)
    {
        // Put, remove and set mesh all share "PrecastMember.ToppingMesh".
        return new EditDescriptor("PrecastMember.ToppingMesh", "Put a mesh in the topping of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor RemovePrecastMemberToppingMesh(string name)
    {
        // The removal form, with no mesh named.
        return new EditDescriptor("PrecastMember.ToppingMesh", "Take the mesh out of the topping of " + name, EditCause.UserEdit);
    }

    public static EditDescriptor SetPrecastMemberToppingMesh(string name, string mesh)
    {
        // The setting form, with the mesh text appended as passed.
        return new EditDescriptor("PrecastMember.ToppingMesh", "Set the topping mesh of " + name + " to " + mesh, EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Prestressing - one bundle covers the whole system, so one edit per field
    // ---------------------------------------------------------------------

    public static EditDescriptor SetStrandGrade(string gradeName)
    {
        // The grade's name is appended as passed.
        return new EditDescriptor("Prestressing.SetGrade", "Set strand grade to " + gradeName, EditCause.UserEdit);
    }

    public static EditDescriptor EditDefaultStrandArea(double? to_mm2)
    {
        // The label says "new strand area" and is nullable, so clearing reads "Clear new strand
        // area".
        return new EditDescriptor("Prestressing.SetArea", SetTyped("new strand area", to_mm2, "mm²"), EditCause.UserEdit);
    }

    public static EditDescriptor EditIndividualStrandDiameter(double? to_mm)
    {
        // Nullable in mm, so clearing reads "Clear strand diameter".
        return new EditDescriptor("Prestressing.SetDiameter", SetTyped("strand diameter", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditDefaultInitialStress(double to_MPa)
    {
        // A plain double in MPa, labelled as the stress of a new strand.
        return new EditDescriptor("Prestressing.SetInitialStress", SetTyped("new strand stress", to_MPa, "MPa"), EditCause.UserEdit);
    }

    public static EditDescriptor EditDistanceFromMemberEnd(double? to_mm)
    {
        // Nullable in mm.
        return new EditDescriptor("Prestressing.SetDistanceFromMemberEnd", SetTyped("distance from member end", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditReleaseTensileStrength(double? to_MPa)
    {
        // Nullable in MPa, so clearing is possible.
        return new EditDescriptor("Prestressing.SetReleaseTensileStrength", SetTyped("tensile strength at release", to_MPa, "MPa"), EditCause.UserEdit);
    }

    public static EditDescriptor EditAgeAtTransfer(double toDays)
    {
        // Days picks the unit word for the age at transfer.
        return new EditDescriptor("Prestressing.SetAge", SetTyped("age at transfer", toDays, Days(toDays)), EditCause.UserEdit);
    }

    public static EditDescriptor EditStrengthAtTransfer(double to_MPa)
    {
        // A plain double in MPa.
        return new EditDescriptor("Prestressing.SetStrengthAtTransfer", SetTyped("concrete strength at transfer", to_MPa, "MPa"), EditCause.UserEdit);
    }

    /// <summary>
    /// <paramref name="stated"/> true sets the stated basis, false the basis from age.
    /// </summary>
    public static EditDescriptor SetTransferBasis(bool stated)
    {
        return new EditDescriptor("Prestressing.SetTransferBasis", "Set strength at transfer to " + (stated ? "Stated" : "From age"), EditCause.UserEdit);
    }

    public static EditDescriptor SetRelaxationClass(RelaxationClass relaxationClass)
    {
        // Three arms and no discard, so a value outside Class1 to Class3 throws
        // SwitchExpressionException.
        var label = relaxationClass switch
        {
            RelaxationClass.Class1 => "1",
            RelaxationClass.Class2 => "2",
            RelaxationClass.Class3 => "3",
        };

        // The label ends in the digit alone, as in "Set relaxation class to 2".
        return new EditDescriptor("Prestressing.SetRelaxation", "Set relaxation class to " + label, EditCause.UserEdit);
    }

    public static EditDescriptor SetStrandRelease(StrandRelease release)
    {
        // StrandReleaseCopy.Label renders the release.
        return new EditDescriptor("Prestressing.SetStrandRelease", "Set strand release to " + StrandReleaseCopy.Label(release), EditCause.UserEdit);
    }

    public static EditDescriptor EditDuctDiameter(double to_mm)
    {
        // A plain double in mm.
        return new EditDescriptor("Prestressing.SetDuctDiameter", SetTyped("duct diameter", to_mm, "mm"), EditCause.UserEdit);
    }

    /// <summary>
    /// The match names every tendon system, so a new one needs its own label here.
    /// </summary>
    public static EditDescriptor SetTendonSystem(TendonSystemKind system)
    {
        // With no discard arm, an unlisted system throws SwitchExpressionException when the label
        // is built.
        var label = system switch
        {
            TendonSystemKind.PreTensioned => "Pre-tensioned",
            TendonSystemKind.PostTensionedBonded => "Post-tensioned (bonded)",
            TendonSystemKind.PostTensionedUnbonded => "Post-tensioned (unbonded)",
        };

        // The mapped text follows "to", brackets included for the post-tensioned kinds.
        return new EditDescriptor("Prestressing.SetSystem", "Set tendon system to " + label, EditCause.UserEdit);
    }

    public static EditDescriptor EditManualElasticLoss(double to_MPa)
    {
        // A plain double in MPa.
        return new EditDescriptor("Prestressing.SetElasticLoss", SetTyped("elastic loss", to_MPa, "MPa"), EditCause.UserEdit);
    }


    /// <summary>
    /// Same shape as the elastic loss, under "Prestressing.SetTimeDependentLoss".
    /// </summary>
    public static EditDescriptor EditManualTimeDependentLoss(double to_MPa)
    {
        return new EditDescriptor("Prestressing.SetTimeDependentLoss", SetTyped("time-dependent loss", to_MPa, "MPa"), EditCause.UserEdit);
    }

    public static EditDescriptor SetLossDetermination(bool manual)
    {
        // true reads "Manual" and false "Computed".
        return new EditDescriptor("Prestressing.SetLossMode", "Set losses to " + (manual ? "Manual" : "Computed"), EditCause.UserEdit);
    }

    public static EditDescriptor SwitchTransferCompressionIncrease(bool allowed)
    {
        // true gives "Switch on raised compression limit" and false "Switch off …".
        return new EditDescriptor("Prestressing.SetTransferCompressionIncrease", "Switch " + (allowed ? "on" : "off") + " raised compression limit", EditCause.UserEdit);
    }

    public static EditDescriptor SetTransferLoading(string combinationName)
    {
        // Shares "Prestressing.SetTransferLoading" with the prestress-only form below.
        return new EditDescriptor("Prestressing.SetTransferLoading", "Set loading at transfer to " + combinationName, EditCause.UserEdit);
    }

    public static EditDescriptor SetTransferLoadingToPrestressOnly()
    {
        // The same name, with the fixed wording "prestress only" in place of a combination.
        return new EditDescriptor("Prestressing.SetTransferLoading", "Set loading at transfer to prestress only", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Prestress row edits - each edit tagged with its own descriptor, hence the
    // labels differ even where the coordinator method does not
    // ---------------------------------------------------------------------

    public static EditDescriptor EditStrandHorizontalPosition(CoordinateConvention convention)
    {
        // The axis word comes from ReinforcementValidationStrings.HorizontalAxis for the
        // convention, so the label changes with the convention.
        return new EditDescriptor("Prestressing.EditStrandX", "Edit strand " + ReinforcementValidationStrings.HorizontalAxis(convention), EditCause.UserEdit);
    }

    public static EditDescriptor EditStrandVerticalPosition(CoordinateConvention convention)
    {
        // The vertical counterpart, using VerticalAxis.
        return new EditDescriptor("Prestressing.EditStrandY", "Edit strand " + ReinforcementValidationStrings.VerticalAxis(convention), EditCause.UserEdit);
    }

    public static EditDescriptor EditStrandCount()
    {
        // A fixed label; the count is not shown.
        return new EditDescriptor("Prestressing.EditStrandCount", "Edit strand count", EditCause.UserEdit);
    }

    public static EditDescriptor EditStrandArea()
    {
        // Shares its label text with the slab strand area edit, though the names differ.
        return new EditDescriptor("Prestressing.EditStrandArea", "Edit strand area", EditCause.UserEdit);
    }

    public static EditDescriptor EditStrandInitialStress()
    {
        // Shares its label text with the slab initial-stress edit.
        return new EditDescriptor("Prestressing.EditStrandInitialStress", "Edit strand initial stress", EditCause.UserEdit);
    }

    public static EditDescriptor AddStrand()
    {
        // A fixed label; the new strand is not located.
        return new EditDescriptor("Prestressing.AddStrand", "Add strand", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveStrand()
    {
        // The single form; the batch form below has its own name.
        return new EditDescriptor("Prestressing.RemoveStrand", "Remove strand", EditCause.UserEdit);
    }

    /// <remarks>
    /// The batch form.
    /// </remarks>
    public static EditDescriptor RemoveStrands()
    {
        // Named "Prestressing.RemoveStrands", separate from the single "RemoveStrand".
        return new EditDescriptor("Prestressing.RemoveStrands", "Remove strands", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveAllStrands()
    {
        // The name says "ClearStrands" while the label says "Remove all strands".
        return new EditDescriptor("Prestressing.ClearStrands", "Remove all strands", EditCause.UserEdit);
    }

    public static EditDescriptor PickStrandPattern(string rung)
    {
        // The rung text is appended as passed.
        return new EditDescriptor("Prestressing.PickStrandPattern", "Set strand pattern to " + rung, EditCause.UserEdit);
    }

    public static EditDescriptor SaveStrandPattern(string name)
    {
        // The pattern's name follows "Save strands as".
        return new EditDescriptor("Prestressing.SaveStrandPattern", "Save strands as " + name, EditCause.UserEdit);
    }

    public static EditDescriptor ApplySavedStrandPattern(string name)
    {
        // Reads "Apply your <name> pattern"; the two edits below add to it and anchor it.
        return new EditDescriptor("Prestressing.ApplySavedStrandPattern", "Apply your " + name + " pattern", EditCause.UserEdit);
    }

    public static EditDescriptor AppendSavedStrandPattern(string name)
    {
        // Reads "Add your <name> pattern" under its own name.
        return new EditDescriptor("Prestressing.AppendSavedStrandPattern", "Add your " + name + " pattern", EditCause.UserEdit);
    }

    public static EditDescriptor AnchorSavedStrandPattern(string name)
    {
        // Like the apply edit, with "at the saved covers" appended.
        return new EditDescriptor("Prestressing.AnchorSavedStrandPattern", "Apply your " + name + " pattern at the saved covers", EditCause.UserEdit);
    }

    // -- slab strands (six row edits + two group edits + the add pair) --------

    public static EditDescriptor EditSlabStrandArea()
    {
        // Same label as Prestressing.EditStrandArea under the name "SlabPrestress.EditArea".
        return new EditDescriptor("SlabPrestress.EditArea", "Edit strand area", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabStrandDiameter()
    {
        // Fixed label; the diameter is not shown.
        return new EditDescriptor("SlabPrestress.EditDiameter", "Edit strand diameter", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabStrandInitialStress()
    {
        // Same label text as EditStrandInitialStress, with a slab name.
        return new EditDescriptor("SlabPrestress.EditInitialStress", "Edit strand initial stress", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabStrandSpacing()
    {
        // Fixed label with no value.
        return new EditDescriptor("SlabPrestress.EditSpacing", "Edit strand spacing", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabStrandLayerDepth()
    {
        // Names the layer depth; cover has its own edit below.
        return new EditDescriptor("SlabPrestress.EditDepth", "Edit strand layer depth", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabStrandLayerCover()
    {
        // The label says "Set" while the method and the name say Edit.
        return new EditDescriptor("SlabPrestress.EditCover", "Set strand layer cover", EditCause.UserEdit);
    }

    public static EditDescriptor FixSlabStrandLayerCover()
    {
        // Fixed label under "SlabPrestress.FixCoverViolation".
        return new EditDescriptor("SlabPrestress.FixCoverViolation", "Fix strand layer cover", EditCause.UserEdit);
    }

    public static EditDescriptor MoveSlabLayersToRequiredCover(int layersMoved)
    {
        // Uses the "SlabCover." prefix and carries layersMoved as the fourth argument.
        return new EditDescriptor("SlabCover.FixCover", "Move slab layers to the required cover", EditCause.UserEdit, layersMoved);
    }

    public static EditDescriptor AddSlabStrandLayer()
    {
        // Paired with RemoveSlabStrandLayer.
        return new EditDescriptor("SlabPrestress.AddLayer", "Add strand layer", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSlabStrandLayer()
    {
        // Fixed label; which layer was removed is not shown.
        return new EditDescriptor("SlabPrestress.RemoveLayer", "Remove strand layer", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Preview seeders - one human-readable label per seeded preview scene
    // ---------------------------------------------------------------------

    /// <remarks>
    /// One descriptor per seeded scene, so the Undo menu reads each in plain English.
    /// </remarks>
    public static EditDescriptor SeedPreviewReinforcement()
    {
        // The seeding descriptors are the only ones here tagged EditCause.ProgrammaticEdit. Every
        // other descriptor carries EditCause.UserEdit.
        return new EditDescriptor("Preview.SeedReinforcement", "Seed reinforcement layout", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewSlabReinforcement()
    {
        // Like every seed descriptor, this carries EditCause.ProgrammaticEdit.
        return new EditDescriptor("Preview.SeedSlabReinforcement", "Seed slab reinforcement", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewSlabPrestress()
    {
        return new EditDescriptor("Preview.SeedSlabPrestress", "Seed slab prestress", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewCompressionLoadCase()
    {
        return new EditDescriptor("Preview.SeedCompressionLoadCase", "Seed compression load case", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewStrainForceLoadCase()
    {
        // The slash is part of the label text.
        return new EditDescriptor("Preview.SeedStrainForceLoadCase", "Seed strain/force load case", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewMeshFieldLoadCase()
    {
        // A fixed label for the mesh-field load case scene.
        return new EditDescriptor("Preview.SeedMeshFieldLoadCase", "Seed mesh field load case", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewAnalyzedSection()
    {
        return new EditDescriptor("Preview.SeedAnalyzedSection", "Seed analyzed section", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewNoPublishedCrackWidthLimit()
    {
        return new EditDescriptor("Preview.SeedNoPublishedCrackWidthLimit", "Seed no published crack-width limit", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewFullLoadProject()
    {
        return new EditDescriptor("Preview.SeedFullLoadProject", "Seed full load project", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewBareOnlyLoadProject()
    {
        // One of three load-project scenes: full, bare-only and SLS-only.
        return new EditDescriptor("Preview.SeedBareOnlyLoadProject", "Seed bare-only load project", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewSlsOnlyLoadProject()
    {
        return new EditDescriptor("Preview.SeedSlsOnlyLoadProject", "Seed SLS-only load project", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewBiaxialLoadCase()
    {
        return new EditDescriptor("Preview.SeedBiaxialLoadCase", "Seed biaxial load case", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewCapacityAxialForce()
    {
        return new EditDescriptor("Preview.SeedCapacityAxialForce", "Seed capacity axial force", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewSingleLoadCase()
    {
        return new EditDescriptor("Preview.SeedSingleLoadCase", "Seed single load case", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewBasicLoads()
    {
        return new EditDescriptor("Preview.SeedBasicLoads", "Seed load cases", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewCreepShrinkage()
    {
        return new EditDescriptor("Preview.SeedCreepShrinkage", "Seed creep and shrinkage", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewCreepShrinkageGeneralNA()
    {
        // The only seed label here that runs across two source lines; the text is still one label.
        return new EditDescriptor("Preview.SeedCreepShrinkageGeneralNA",
            "Seed creep and shrinkage under a general National Annex", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewExposureClass()
    {
        return new EditDescriptor("Preview.SeedExposureClass", "Seed exposure class", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewFire()
    {
        return new EditDescriptor("Preview.SeedFire", "Seed fire", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewMember()
    {
        return new EditDescriptor("Preview.SeedMember", "Seed member", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewPrestressing()
    {
        return new EditDescriptor("Preview.SeedPrestressing", "Seed prestressing", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewShearReinforcement()
    {
        return new EditDescriptor("Preview.SeedShearReinforcement", "Seed shear reinforcement", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewAnalyzedChartSection()
    {
        // Names the interaction charts so the label differs from the plain analyzed-section scene.
        return new EditDescriptor("Preview.SeedAnalyzedChartSection", "Seed analyzed section for the interaction charts", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewBondedPrestress()
    {
        return new EditDescriptor("Preview.SeedBondedPrestress", "Seed bonded prestress", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewAsymmetricPlank()
    {
        // The label adds "prestressed" to the word in the name.
        return new EditDescriptor("Preview.SeedAsymmetricPlank", "Seed asymmetric prestressed plank", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewDesignCode()
    {
        return new EditDescriptor("Preview.DesignCode", "Seed design code", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewLegacyConcreteGrade()
    {
        // Legacy concrete and steel grades have separate scenes and labels.
        return new EditDescriptor("Preview.SeedLegacyConcreteGrade", "Seed legacy concrete grade", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewLegacySteelGrade()
    {
        return new EditDescriptor("Preview.SeedLegacySteelGrade", "Seed legacy steel grade", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewAnalysisCharts()
    {
        return new EditDescriptor("Preview.SeedAnalysisCharts", "Seed analysis charts", EditCause.ProgrammaticEdit);
    }

    public static EditDescriptor SeedPreviewRightPanel()
    {
        // The last seed scene, labelled "Seed right panel".
        return new EditDescriptor("Preview.SeedRightPanel", "Seed right panel", EditCause.ProgrammaticEdit);
    }

    // ---------------------------------------------------------------------
    // Rebar rows and points
    //
    // Every entry names the field it edited, with the move's axis under the
    // project's convention.
    // ---------------------------------------------------------------------

    public static EditDescriptor EditBarDiameter()
    {
        // Shares the label "Edit bar diameter" with EditSelectedBarDiameter and
        // EditSlabLayerDiameter; only the names differ.
        return new EditDescriptor("Reinforcement.EditBarDiameter", "Edit bar diameter", EditCause.UserEdit);
    }

    public static EditDescriptor EditBarHorizontalPosition(CoordinateConvention convention)
    {
        // The axis word follows the convention through ReinforcementValidationStrings.
        return new EditDescriptor("Reinforcement.EditBarX", "Edit bar " + ReinforcementValidationStrings.HorizontalAxis(convention), EditCause.UserEdit);
    }

    public static EditDescriptor EditBarVerticalPosition(CoordinateConvention convention)
    {
        // The vertical counterpart, using VerticalAxis.
        return new EditDescriptor("Reinforcement.EditBarY", "Edit bar " + ReinforcementValidationStrings.VerticalAxis(convention), EditCause.UserEdit);
    }

    public static EditDescriptor EditBarCover()
    {
        // The name says "SetBarCover" while the label says "Edit bar cover".
        return new EditDescriptor("Reinforcement.SetBarCover", "Edit bar cover", EditCause.UserEdit);
    }

    /// <summary>
    /// Appends to an edit's label that the layout no longer follows the section.
    /// </summary>
    internal static EditDescriptor NoLongerFollowingTheSection(EditDescriptor edit)
        => edit with { Label = edit.Label + " (the layout no longer follows the section)" };

    /// <summary>
    /// Appends to an edit's label that the bars follow the link, with the old and new link
    /// cover in millimetres.
    /// </summary>
    internal static EditDescriptor BarsFollowedTheLink(EditDescriptor edit, double wasLinkCover_mm, double nowLinkCover_mm)
        => edit with
        {
            Label = $"{edit.Label} (the bars follow the link: link cover {wasLinkCover_mm:0.#} → {nowLinkCover_mm:0.#} mm)"
        };

    public static EditDescriptor AddBar()
    {
        // Wrapped by AssistantAddBar, and named "AddSuggestedBar".
        return new EditDescriptor("Reinforcement.AddSuggestedBar", "Add bar", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveBar()
    {
        // RemoveSelectedBarsFromDrawing returns this same shape for a single bar.
        return new EditDescriptor("Reinforcement.RemoveBar", "Remove bar", EditCause.UserEdit);
    }

    public static EditDescriptor DuplicateBar()
    {
        // Fixed label; the copy's position is not shown.
        return new EditDescriptor("Reinforcement.DuplicateBar", "Duplicate bar", EditCause.UserEdit);
    }

    public static EditDescriptor EditSelectedBarDiameter()
    {
        // Named "UpdateBarDiameter", apart from EditBarDiameter, though the labels match.
        return new EditDescriptor("Reinforcement.UpdateBarDiameter", "Edit bar diameter", EditCause.UserEdit);
    }

    public static EditDescriptor MoveSelectedBar()
    {
        // A fixed label for a bar moved by position.
        return new EditDescriptor("Reinforcement.UpdateBarPosition", "Move bar", EditCause.UserEdit);
    }

    /// <summary>
    /// Removing bars from the drawing - plural only when more than one bar is selected.
    /// </summary>
    public static EditDescriptor RemoveSelectedBarsFromDrawing(bool single)
    {
        // true returns RemoveBar()'s descriptor. false keeps the same name
        // "Reinforcement.RemoveBar" and switches the label to "Remove bars".
        return single ? RemoveBar() : new EditDescriptor("Reinforcement.RemoveBar", "Remove bars", EditCause.UserEdit);
    }

    public static EditDescriptor ApplyQuickPattern(string shapePatternName, bool append)
    {
        // With pattern Ring and append true the label is "Add Ring pattern bars"; with false it is
        // "Replace bars with Ring pattern".
        return new EditDescriptor("Reinforcement.ApplyQuickPattern", append ? "Add " + shapePatternName + " pattern bars" : "Replace bars with " + shapePatternName + " pattern", EditCause.UserEdit);
    }

    public static EditDescriptor AddRebarRow()
    {
        // Wrapped by AssistantAddBars.
        return new EditDescriptor("Reinforcement.AddRow", "Add rebar row", EditCause.UserEdit);
    }

    public static EditDescriptor EditRebarRowPosition(CoordinateConvention convention)
    {
        // Only the vertical axis word is used for a row. This edit and the next three share
        // "Reinforcement.UpdateRowBars".
        return new EditDescriptor("Reinforcement.UpdateRowBars", "Edit rebar row " + ReinforcementValidationStrings.VerticalAxis(convention), EditCause.UserEdit);
    }

    public static EditDescriptor EditRebarRowBarCount()
    {
        // Same name as the row position edit, with the count not shown.
        return new EditDescriptor("Reinforcement.UpdateRowBars", "Edit rebar row bar count", EditCause.UserEdit);
    }

    public static EditDescriptor EditRebarRowSpacing()
    {
        // Same shared name, with the spacing not shown.
        return new EditDescriptor("Reinforcement.UpdateRowBars", "Edit rebar row spacing", EditCause.UserEdit);
    }

    public static EditDescriptor EditRebarRowDiameter()
    {
        // Same shared name, with the diameter not shown.
        return new EditDescriptor("Reinforcement.UpdateRowBars", "Edit rebar row diameter", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveRebarRow()
    {
        // Shares "Reinforcement.RemoveRow" with RemoveSelectedRebarRow.
        return new EditDescriptor("Reinforcement.RemoveRow", "Remove rebar row", EditCause.UserEdit);
    }

    public static EditDescriptor DuplicateRebarRow()
    {
        // Fixed label with no row named.
        return new EditDescriptor("Reinforcement.DuplicateRow", "Duplicate rebar row", EditCause.UserEdit);
    }

    /// <summary>
    /// One batch commit over every selected row - one edit, one label, one undo.
    /// </summary>
    public static EditDescriptor BatchEditRebarRows()
    {
        // The literal must match RebarRowsBatchEditDescriptor for the two to agree.
        return new EditDescriptor("Reinforcement.BatchEditRows", "Edit rebar rows", EditCause.UserEdit);
    }

    /// <summary>
    /// Same shape as the row batch - one edit, one label, one undo.
    /// </summary>
    public static EditDescriptor BatchEditBars()
    {
        // The literal must match RebarsBatchEditDescriptor for the two to agree.
        return new EditDescriptor("Reinforcement.BatchEditBars", "Edit bars", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSelectedBar()
    {
        // The single form, with its own name beside the plural below.
        return new EditDescriptor("Reinforcement.DeleteSelectedBar", "Remove selected bar", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSelectedBars()
    {
        // Named "DeleteSelectedBars", separate from the drawing's "RemoveBar".
        return new EditDescriptor("Reinforcement.DeleteSelectedBars", "Remove selected bars", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSelectedRebarRow()
    {
        // Reuses "Reinforcement.RemoveRow" with a label that says "selected".
        return new EditDescriptor("Reinforcement.RemoveRow", "Remove selected rebar row", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSelectedRebarRows()
    {
        // The plural row removal, under "DeleteSelectedRows".
        return new EditDescriptor("Reinforcement.DeleteSelectedRows", "Remove selected rebar rows", EditCause.UserEdit);
    }

    /// <summary>
    /// The layer name follows an inline " - ".
    /// </summary>
    public static EditDescriptor AddEditorRow(string layer)
        => new EditDescriptor("ReinforcementEditor.AddRowBars", "Add rebar row - " + layer, EditCause.UserEdit);

    /// <summary>
    /// Same shape, for a single bar in a layer.
    /// </summary>
    public static EditDescriptor AddEditorBar(string layer)
        => new EditDescriptor("ReinforcementEditor.AddOneBar", "Add bar - " + layer, EditCause.UserEdit);

    /// <summary>
    /// The single-bar removal, with the layer after " - ".
    /// </summary>
    public static EditDescriptor RemoveEditorBar(string layer)
        => new EditDescriptor("ReinforcementEditor.RemoveOneBar", "Remove bar - " + layer, EditCause.UserEdit);

    /// <summary>
    /// Clears one layer; RemoveAllBars clears every layer.
    /// </summary>
    public static EditDescriptor RemoveEditorLayerBars(string layer)
        => new EditDescriptor("ReinforcementEditor.ClearLayer", "Remove all bars - " + layer, EditCause.UserEdit);

    /// <summary>
    /// Fixed label; which corners received bars is not shown.
    /// </summary>
    public static EditDescriptor AddEditorCornerBars()
        => new EditDescriptor("ReinforcementEditor.AddCorners", "Add corner bars", EditCause.UserEdit);

    /// <summary>
    /// Fixed label for placing a bar in the editor.
    /// </summary>
    public static EditDescriptor PlaceEditorBar()
        => new EditDescriptor("ReinforcementEditor.PlaceBar", "Place bar", EditCause.UserEdit);

    /// <summary>
    /// Wrapped by AssistantRemoveAllBars.
    /// </summary>
    public static EditDescriptor RemoveAllBars()
        => new EditDescriptor("ReinforcementEditor.ClearAllBars", "Remove all bars", EditCause.UserEdit);

    // ---------------------------------------------------------------------
    // Stirrups - beam rebar cage edits
    // ---------------------------------------------------------------------

    public static EditDescriptor AddStirrups()
    {
        // Same label as EnableShearReinforcement under a different name.
        return new EditDescriptor("Stirrup.Enable", "Add stirrups", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveStirrups()
    {
        // Same label as DisableShearReinforcement under a different name.
        return new EditDescriptor("Stirrup.Disable", "Remove stirrups", EditCause.UserEdit);
    }

    public static EditDescriptor EnableShearReinforcement()
    {
        // "ShearReinf.Enable" reads "Add stirrups", like "Stirrup.Enable".
        return new EditDescriptor("ShearReinf.Enable", "Add stirrups", EditCause.UserEdit);
    }

    public static EditDescriptor DisableShearReinforcement()
    {
        // "ShearReinf.Disable" reads "Remove stirrups", like "Stirrup.Disable".
        return new EditDescriptor("ShearReinf.Disable", "Remove stirrups", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Shear reinforcement
    // ---------------------------------------------------------------------

    public static EditDescriptor EditShearStirrupDiameter(double to_mm)
    {
        // A plain double, so the label always shows the diameter in mm.
        return new EditDescriptor("ShearReinf.EditDiameter", SetTyped("stirrup diameter", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditShearStirrupSpacing(double to_mm)
    {
        // A plain double in mm.
        return new EditDescriptor("ShearReinf.EditSpacing", SetTyped("stirrup spacing", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditShearStirrupTransverseSpacing(double to_mm)
    {
        // The label calls this the link spacing across the strip.
        return new EditDescriptor("ShearReinf.EditTransverseSpacing", SetTyped("link spacing across the strip", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor EditShearStirrupBendDiameter(double to_mm)
    {
        // The label calls the bend diameter the mandrel diameter.
        return new EditDescriptor("ShearReinf.EditBendDiameter", SetTyped("stirrup mandrel diameter", to_mm, "mm"), EditCause.UserEdit);
    }

    public static EditDescriptor SetLinkCover(LinkCoverKind to)
    {
        // Two arms and no discard, so any other value throws SwitchExpressionException.
        var label = to switch
        {
            LinkCoverKind.Required => "Set link cover to required",
            LinkCoverKind.Custom => "Set link cover to custom",
        };
        // The name is shared by both cover kinds.
        return new EditDescriptor("ShearReinf.SetLinkCover", label, EditCause.UserEdit);
    }

    /// <summary>The custom typed link cover.</summary>
    public static EditDescriptor EditLinkCover(double to_mm)
    {
        // EnlargeTheLink builds the same "Set link cover to" label under
        // "ShearReinf.EnlargeTheLink".
        return new EditDescriptor("ShearReinf.EditLinkCover", SetTyped("link cover", to_mm, "mm"), EditCause.UserEdit);
    }

    /// <summary>Moving bars inside the link, carrying the number of bars moved.</summary>
    public static EditDescriptor MoveBarsInsideTheLink(int barsMoved)
        => new EditDescriptor("Reinforcement.MoveBarsInsideTheLink", "Move bars inside the link", EditCause.UserEdit, barsMoved);

    /// <summary>Enlarging the link cover to fit, beside
    /// <see cref="MoveBarsInsideTheLink"/>.</summary>
    public static EditDescriptor EnlargeTheLink(double toCover_mm)
        => new EditDescriptor("ShearReinf.EnlargeTheLink", SetTyped("link cover", toCover_mm, "mm"), EditCause.UserEdit);

    public static EditDescriptor EditShearStirrupLegCount(int legCount)
    {
        // The leg count is interpolated as an integer.
        return new EditDescriptor("ShearReinf.EditLegCount", $"Set number of stirrup legs to {legCount}", EditCause.UserEdit);
    }

    public static EditDescriptor EditShearStirrupSteelGrade(string to)
    {
        // The grade is appended as passed.
        return new EditDescriptor("ShearReinf.EditSteelGrade", "Set stirrup steel grade to " + to, EditCause.UserEdit);
    }

    public static EditDescriptor SetColumnLinkZone(ColumnLinkZone to)
    {
        // ColumnZoneCopy.Name renders the zone.
        return new EditDescriptor("ShearReinf.SetColumnZone",
            "Set column zone to " + ColumnZoneCopy.Name(to), EditCause.UserEdit);
    }

    /// <summary>
    /// Both values pass through AsCoefficient into Change without a unit, giving "Edit cot θ
    /// (&lt;from&gt; → &lt;to&gt;)".
    /// </summary>
    public static EditDescriptor EditShearCotTheta(double from, double to)
        => new EditDescriptor("ShearReinf.EditCotTheta", "Edit cot θ" + Change(DisplayFormat.AsCoefficient(from), DisplayFormat.AsCoefficient(to)), EditCause.UserEdit);

    /// <summary>
    /// The flange-interface angle - the same shape as <see cref="EditShearCotTheta"/>.
    /// </summary>
    public static EditDescriptor EditShearCotThetaF(double from, double to)
        => new EditDescriptor("ShearReinf.EditCotThetaF", "Edit cot θ_f" + Change(DisplayFormat.AsCoefficient(from), DisplayFormat.AsCoefficient(to)), EditCause.UserEdit);

    /// <summary>
    /// Nullable in mm, so clearing reads "Clear flange transverse bar diameter".
    /// </summary>
    public static EditDescriptor EditFlangeTransverseDiameter(double? to_mm)
        => new EditDescriptor("ShearReinf.EditFlangeTransverseDiameter", SetTyped("flange transverse bar diameter", to_mm, "mm"), EditCause.UserEdit);

    /// <summary>
    /// Nullable in mm, like the diameter.
    /// </summary>
    public static EditDescriptor EditFlangeTransverseSpacing(double? to_mm)
        => new EditDescriptor("ShearReinf.EditFlangeTransverseSpacing", SetTyped("flange transverse bar spacing", to_mm, "mm"), EditCause.UserEdit);

    /// <summary>
    /// The grade is appended as passed.
    /// </summary>
    public static EditDescriptor EditFlangeTransverseGrade(string to)
        => new EditDescriptor("ShearReinf.EditFlangeTransverseGrade", "Set flange transverse bar grade to " + to, EditCause.UserEdit);

    public static EditDescriptor SwitchUncrackedShearResistance(bool allowed)
    {
        // true gives "Switch on uncracked shear resistance" and false "Switch off …".
        return new EditDescriptor("ShearReinf.SetAllowUncrackedShear", "Switch " + (allowed ? "on" : "off") + " uncracked shear resistance", EditCause.UserEdit);
    }

    // ---------------------------------------------------------------------
    // Slab rebar rows
    //
    // The cover and depth labels tell apart the layer's cover and its depth
    // without restating the units on every label.
    // ---------------------------------------------------------------------

    public static EditDescriptor EditSlabLayerDiameter()
    {
        // Same label as the bar-row diameter edits under "SlabReinf.EditDiameter".
        return new EditDescriptor("SlabReinf.EditDiameter", "Edit bar diameter", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabLayerSpacing()
    {
        // Fixed label with no value.
        return new EditDescriptor("SlabReinf.EditSpacing", "Edit bar spacing", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabLayerCover()
    {
        // Names the layer cover; depth has its own edit.
        return new EditDescriptor("SlabReinf.EditCover", "Edit reinforcement layer cover", EditCause.UserEdit);
    }

    public static EditDescriptor FixSlabBarLayerCover()
    {
        // Fixed label under "SlabReinf.FixCoverViolation".
        return new EditDescriptor("SlabReinf.FixCoverViolation", "Fix reinforcement layer cover", EditCause.UserEdit);
    }

    public static EditDescriptor EditSlabLayerDepth()
    {
        // The depth counterpart to the layer cover edit.
        return new EditDescriptor("SlabReinf.EditDepth", "Edit reinforcement layer depth", EditCause.UserEdit);
    }

    /// <remarks>
    /// Add and remove carry no coordinate, so the labels are fixed.
    /// </remarks>
    public static EditDescriptor AddSlabLayer()
    {
        // Paired with RemoveSlabLayer under its own name.
        return new EditDescriptor("SlabReinf.AddLayer", "Add reinforcement layer", EditCause.UserEdit);
    }

    public static EditDescriptor RemoveSlabLayer()
    {
        // Fixed label; which layer was removed is not shown.
        return new EditDescriptor("SlabReinf.RemoveLayer", "Remove reinforcement layer", EditCause.UserEdit);
    }
}
