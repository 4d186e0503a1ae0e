using System.Linq;


namespace ZalroNo.Section.Core.AI.Tools;

/// <summary>
/// One place for every fact string a chat tool tells the model and every line it tells the user.
/// </summary>
public static class SectionToolCopy
{
    /// <summary>The text used for a load case that has no forces.</summary>
    public const string NoForces = "no forces";

    /// <summary>Said to the model when a caller asks to clear the load cases that are already gone.</summary>
    public const string NoLoadCasesToRemove = "No load cases to remove.";

    /// <summary>Why a tool refuses a width or height that are not positive.</summary>
    public const string DimensionsMustBePositive = "Error: Width and height must be positive values.";

    /// <summary>Why a tool refuses T-section dimensions it cannot build a section from.</summary>
    public const string TSectionDimensionsNotValid =
        "Error: A T-section needs positive dimensions and a flange at least as wide as the web.";

    /// <summary>Which kind of grade a concrete one is, for lookups that have to be told.</summary>
    public const string ConcreteMaterial = "concrete";

    /// <summary>Which kind of grade a reinforcement one is, for lookups that have to be told.</summary>
    public const string ReinforcementMaterial = "reinforcement";

    /// <summary>Said to the model before any load case has been added.</summary>
    public const string NoBasicLoadCases = "No basic load cases defined.";

    /// <summary>Said to the model before any reinforcement bar has been added.</summary>
    public const string NoReinforcementBars = "No reinforcement bars defined.";

    /// <summary>Why a tool refuses a bar or a default diameter that cannot exist.</summary>
    public const string DiameterMustBePositive = "Error: Diameter must be a positive value.";

    /// <summary>Why a tool refuses a row of bars that would be zero bars.</summary>
    public const string CountMustBeAtLeastOne = "Error: Count must be at least 1.";

    /// <summary>Said to the model when a caller asks to clear bars that are already gone.</summary>
    public const string NoReinforcementBarsToRemove = "No reinforcement bars to remove.";

    /// <summary>The whole of the refusal for a stirrup arrangement no link can be built from.</summary>
    public const string StirrupArgumentsRefused =
        "Error: Diameter and spacing must be positive, and a link has at least two legs.";

    /// <summary>The whole of the answer when a caller asks for no links.</summary>
    public const string StirrupsDisabled = "Stirrups disabled.";

    /// <summary>
    /// Why a load type is refused.
    ///
    /// <para>Names the set of valid types, so the model can correct its call from the refusal.</para>
    /// </summary>
    public static string LoadTypeNotValid(string type, System.Collections.Generic.IEnumerable<string> validTypes) =>
        $"Error: '{type}' is not valid. Valid types: {string.Join(", ", validTypes)}";

    /// <summary>What a load case line says the case is, with each force on its own numeric line.</summary>
    public static string LoadCaseAdded(string name, string typeCode, string forces) =>
        $"Added load case '{name}' (type={typeCode}) with {forces}.";

    /// <summary>Why a case cannot be found, so the model names the cases that exist.</summary>
    public static string NoLoadCaseNamed(string name) => $"Error: No load case named '{name}' found.";

    /// <summary>What happened when one case was found and removed.</summary>
    public static string LoadCaseRemoved(string storedName) => $"Removed load case '{storedName}'.";

    /// <summary>What happened when every case was removed.</summary>
    public static string AllLoadCasesRemoved(int count) => $"Removed all {count} load case(s).";

    /// <summary>What happened when a case was edited in place.</summary>
    public static string LoadCaseUpdated(string name) => $"Updated load case '{name}'.";

    /// <summary>Why a section type is not one the program can be set to.</summary>
    public static string SectionTypeNotValid(string sectionType, System.Collections.Generic.IEnumerable<string> validTypes) =>
        $"Error: '{sectionType}' is not valid. Valid types: {string.Join(", ", validTypes)}";

    /// <summary>What happened when a section type was chosen with its dimensions.</summary>
    public static string SectionTypeSet(string sectionType, double width_mm, double height_mm) =>
        $"Section type set to {sectionType} ({width_mm:F0}×{height_mm:F0} mm).";

    /// <summary>What happened when a rectangular section's dimensions were set.</summary>
    public static string RectangularDimensionsSet(double width_mm, double height_mm) =>
        $"Rectangular section set to {width_mm:F0}×{height_mm:F0} mm.";

    /// <summary>What happened when a slab strip's dimensions were set.</summary>
    public static string SlabStripDimensionsSet(double width_mm, double height_mm) =>
        $"Slab strip set to {width_mm:F0}×{height_mm:F0} mm.";

    /// <summary>What happened when T-section dimensions were set.</summary>
    public static string TSectionDimensionsSet(
        double flangeWidth_mm, double flangeThickness_mm, double webWidth_mm, double webDepth_mm) =>
        $"T-section set to a {flangeWidth_mm:F0}×{flangeThickness_mm:F0} mm flange on a " +
        $"{webWidth_mm:F0}×{webDepth_mm:F0} mm web.";

    /// <summary>What happened when a concrete grade was chosen.</summary>
    public static string ConcreteGradeSet(string resolvedName) => $"Concrete grade set to {resolvedName}.";

    /// <summary>What happened when a steel grade was chosen.</summary>
    public static string SteelGradeSet(string resolvedName) => $"Steel grade set to {resolvedName}.";

    /// <summary>What happened when steel hardening was switched on or off.</summary>
    public static string SteelHardening(bool included) =>
        included ? "Steel hardening enabled." : "Steel hardening disabled.";

    /// <summary>What happened when the concrete stress-strain model was changed.</summary>
    public static string ConcreteStressStrainModel(bool parabolicRectangular) => parabolicRectangular
        ? "Using parabolic-rectangular concrete stress-strain model."
        : "Using rectangular stress block.";

    /// <summary>
    /// Why a grade cannot be chosen, with the ones that can. Said for each material, because a grade
    /// is only chosen against the materials the section is made of.
    /// </summary>
    public static string NoGradeNamed(string material, string name, System.Collections.Generic.IEnumerable<string> availableGrades) =>
        $"There is no {material} grade named '{name}'. Available grades: {string.Join(", ", availableGrades)}.";

    /// <summary>
    /// Why a name cannot be resolved when several grades carry it.
    ///
    /// <para>A name carried twice is a name that does not identify a material.</para>
    /// </summary>
    public static string GradeNameIsAmbiguous(string material, string name) =>
        $"More than one {material} grade is named '{name}', so the name does not identify a material. " +
        "Rename one of them on the Materials page, then ask again.";

    /// <summary>The section type line a case sheet carries, with or without dimensions.</summary>
    public static string SectionTypeLine(object sectionType, double width_mm, double height_mm) =>
        $"Section type: {sectionType} ({width_mm:F0}×{height_mm:F0} mm)";

    /// <summary>The section type line when no default dimensions are known.</summary>
    public static string SectionTypeLine(object sectionType) => $"Section type: {sectionType}";

    /// <summary>The concrete grade line.</summary>
    public static string ConcreteLine(string gradeName) => $"Concrete: {gradeName}";

    /// <summary>The steel grade line.</summary>
    public static string SteelLine(string gradeName) => $"Steel: {gradeName}";

    /// <summary>The reinforcement line a case sheet carries.</summary>
    public static string ReinforcementLine(int barCount, double defaultDiameterMm) =>
        $"Reinforcement: {barCount} bar(s), default φ{defaultDiameterMm:F0}";

    /// <summary>The stirrups line a case sheet carries, with its arrangement when enabled.</summary>
    public static string StirrupsLine(bool enabled, double diameterMm, double spacingMm, string links) =>
        enabled ? $"Stirrups: φ{diameterMm:F0}/{spacingMm:F0} mm, {links}" : "Stirrups: disabled";

    /// <summary>The basic load cases a case sheet carries.</summary>
    public static string BasicLoadsLine(int count) => $"Basic loads: {count} load case(s)";

    /// <summary>The load combinations a case sheet carries, manual and generated.</summary>
    public static string LoadCombinationsLine(int manualCount, int generatedCount) =>
        $"Load combinations: {manualCount} manual + {generatedCount} generated";

    /// <summary>The count a load case list is introduced with.</summary>
    public static string LoadCaseCountHeading(int count) => $"{count} load case(s):";

    /// <summary>The count every rebar list is introduced with.</summary>
    public static string BarCountHeading(int count) => $"{count} bar(s):";

    /// <summary>One load case in a list of them.</summary>
    public static string LoadCaseLine(string name, object type, string forces) =>
        $"  - {name} ({type}): {forces}";

    /// <summary>One row of bars in a rebar list.</summary>
    public static string BarRowLine(double y_mm, int barCount, string diameters) =>
        $"  Y={y_mm:F0} mm: {barCount}×{diameters}";

    /// <summary>One diameter in a rebar row, as the breakdown keys it.</summary>
    public static string Diameter(double diameterMm) => $"φ{diameterMm:F0}";

    /// <summary>The dimensions line the section properties answer begins with.</summary>
    public static string OverallDimensionsLine(double width_mm, double height_mm) =>
        $"Overall dimensions: {width_mm:F0}×{height_mm:F0} mm";

    /// <summary>The area line the section properties answer repeats as fact.</summary>
    public static string AreaLine(double area_mm2) => $"Area: {area_mm2:F0} mm²";

    /// <summary>The perimeter line the section properties answer repeats as fact.</summary>
    public static string PerimeterLine(double perimeter_mm) => $"Perimeter: {perimeter_mm:F0} mm";

    /// <summary>The centroid line the section properties answer repeats as fact.</summary>
    public static string CentroidLine(double centroidY_mm) => $"Centroid Y: {centroidY_mm:F1} mm from bottom";

    /// <summary>
    /// The head of every refusal that left the records untouched.
    /// </summary>
    public static string NothingWasChanged(string reason) => $"Nothing was changed. {reason}";

    /// <summary>
    /// Why a cover too large for the section width is refused.
    /// </summary>
    public static string CoverTooLargeForWidth(double coverMm, double sectionWidthMm) =>
        $"Error: Cover ({coverMm} mm) is too large for section width ({sectionWidthMm:F0} mm).";

    /// <summary>What happened when a single bar was added.</summary>
    public static string BarAdded(double diameterMm, double x_mm, double y_mm) =>
        $"Added φ{diameterMm:F0} bar at ({x_mm:F0}, {y_mm:F0}) mm.";

    /// <summary>What happened when a row of bars was added.</summary>
    public static string BarRowAdded(int count, double diameterMm, double y_mm, double coverMm) =>
        $"Added {count}×φ{diameterMm:F0} bars at Y={y_mm:F0} mm with {coverMm:F0} mm cover.";

    /// <summary>What happened when every bar was removed.</summary>
    public static string AllBarsRemoved(int count) => $"Removed all {count} reinforcement bar(s).";

    /// <summary>What happened when the default bar diameter was changed.</summary>
    public static string DefaultDiameterSet(double diameterMm) => $"Default diameter set to φ{diameterMm:F0} mm.";

    /// <summary>What happened when stirrups were switched on with an arrangement.</summary>
    public static string StirrupsEnabled(double diameterMm, double spacingMm, string links, string steelGrade) =>
        $"Stirrups enabled: φ{diameterMm:F0}/{spacingMm:F0} mm, {links}, {steelGrade}.";

    /// <summary>The legs a closed link has, named in the call an engineer writes.</summary>
    public static string ClosedLinkLegs(int legCount) => $"{legCount} legs";

    /// <summary>
    /// The matched transverse spacing a shear-link arrangement carries, named in the call an engineer writes.
    /// </summary>
    public static string SmearedLinksAcrossTheStrip(double transverseSpacingMm) =>
        $"{transverseSpacingMm:F0} mm apart across the strip";
}
