/*
 * Exposes section editing and querying to an AI assistant as methods that each return a reply
 * string, with the wording supplied by SectionToolCopy or by inline literals. Editing tools follow
 * one path: check the EditGate, validate the arguments, and build the new value outside the store.
 * They then pass StateStore.DispatchImmediate an edit descriptor and a transform of the form s =>
 * s with {...}, and reply. Query tools read StateStore.CurrentState directly and skip the gate.
 * Grade names are resolved through the two catalogues; an unknown or ambiguous name becomes a
 * refusal string, and a matched grade without a definition throws.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.AI.Tools;

/// <summary>
/// Holds the instance-dependent tool functions that the AI assistant can call.
/// Each method is decorated with <see cref="DescriptionAttribute"/> so that
/// the tool definitions can be generated from the method signatures.
/// </summary>
public class SectionToolFunctions
{
    /// <summary>
    /// Source of CurrentState for queries and validation, and the store every edit in this class
    /// goes through, via DispatchImmediate or, for section type, SwitchSectionType.
    /// </summary>
    private readonly StateStore           _stateStore;
    /// <summary>
    /// When RefusalReason is non-null, every editing tool returns NothingWasChanged with that
    /// reason before validating anything; query tools never consult it.
    /// </summary>
    private readonly EditGate             _gate;
    /// <summary>
    /// Read only by ResolveConcrete and, through the IGradeCatalog parameter, by Refusal.
    /// </summary>
    private readonly ConcreteGradeCatalog _concreteCatalog;
    private readonly ReinforcementGradeCatalog _reinforcementCatalog;

    // ── Load-case editing ────────────────────────────────────────────────

    [Description("Add a new basic load case. Type must be: G (permanent/dead), Q (variable/live), W (wind), S (snow), T (temperature), or A (accidental). Forces use sign convention: positive N = tension.")]
    public string AddBasicLoad(
        [Description("Name for the load case, e.g. 'Dead Load', 'Live Load'")] string name,
        [Description("Load type code: G, Q, W, S, T, or A")] string type = "G",
        [Description("Axial force in kN (positive = tension, negative = compression)")] double n_kN = 0,
        [Description("Bending moment about X-axis in kNm")] double mx_kNm = 0,
        [Description("Bending moment about Y-axis in kNm")] double my_kNm = 0,
        [Description("Shear force in X-direction in kN")] double vx_kN = 0,
        [Description("Shear force in Y-direction in kN")] double vy_kN = 0,
        [Description("Torsional moment in kNm")] double t_kNm = 0)
    {
        // The gate is checked before any validation, so a refused edit neither inspects its
        // arguments nor dispatches, and the assistant is told why.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Codes are compared after upper-casing with the invariant culture, so "q" is accepted as
        // "Q" whatever the machine's culture; "X" is refused with this list of valid codes.
        string[] validTypes = { "G", "Q", "W", "S", "T", "A" };
        string upperType = type.ToUpper(CultureInfo.InvariantCulture);
        if (!Array.Exists(validTypes, t => t == upperType))
            return SectionToolCopy.LoadTypeNotValid(type, validTypes);

        // Tools speak in type codes; the model speaks in a defaulted enum.
        string national = _stateStore.CurrentState.DesignCode.NationalAnnexCode;
        // The national annex code is read at call time, so the LoadAction produced for the same
        // code can differ between design codes.
        LoadAction action = LoadActionDefaults.FromTypeCode(upperType, national);

        // The load is created once, before dispatch, and captured by the lambda, so the transform
        // adds this exact instance to whatever state the store passes in.
        var load = BasicLoadState.Create(name, action, n_kN, mx_kNm, my_kNm, vx_kN, vy_kN, t_kNm);
        _stateStore.DispatchImmediate(EditDescriptors.AssistantAddLoadCase(), s => s with
        {
            BasicLoads = s.BasicLoads.AddBasicLoad(load),
        });

        // Only non-zero components are listed, for example n_kN=-200 and mx_kNm=50 give "N=-200
        // kN, Mx=50 kNm". All zeros give "no forces". These interpolations use the current
        // culture, unlike ListBasicLoads.
        List<string> forceParts = new();
        if (n_kN != 0) forceParts.Add($"N={n_kN} kN");
        if (mx_kNm != 0) forceParts.Add($"Mx={mx_kNm} kNm");
        if (my_kNm != 0) forceParts.Add($"My={my_kNm} kNm");
        if (vx_kN != 0) forceParts.Add($"Vx={vx_kN} kN");
        if (vy_kN != 0) forceParts.Add($"Vy={vy_kN} kN");
        if (t_kNm != 0) forceParts.Add($"T={t_kNm} kNm");
        string forcesDesc = forceParts.Count > 0 ? string.Join(", ", forceParts) : "no forces";

        // The reply echoes the name as given and the upper-cased type code.
        return SectionToolCopy.LoadCaseAdded(name, upperType, forcesDesc);
    }

    [Description("Remove a basic load case by name. If multiple loads have the same name, removes the first match.")]
    public string RemoveBasicLoad(
        [Description("Name of the load case to remove")] string name)
    {
        // Same gate rule as every editing tool; no state is read when refused.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        ApplicationState state = _stateStore.CurrentState;
        // Matching is ordinal and case-insensitive, and FirstOrDefault takes the first in Items
        // order, so with duplicate names only the earliest is found.
        BasicLoadState? load = state.BasicLoads.Items.FirstOrDefault(l =>
            string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        if (load is null)
            return SectionToolCopy.NoLoadCaseNamed(name);

        // Removal is by Id rather than by name, so only the matched case goes even when others
        // share its name; the descriptor and reply use the stored spelling of the name.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantDeleteLoadCase(load.Name), s =>
            s.RemoveBasicLoads([load.Id]));

        return SectionToolCopy.LoadCaseRemoved(load.Name);
    }

    [Description("Remove all basic load cases.")]
    public string RemoveAllBasicLoads()
    {
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // The count is read before clearing so the reply can report how many went. An empty list
        // returns early, so no edit is dispatched for nothing.
        int count = _stateStore.CurrentState.BasicLoads.Items.Count;
        if (count == 0)
            return "No load cases to remove.";

        // The transform is static and captures nothing; it clears whatever loads the store's state
        // holds at dispatch.
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantRemoveAllLoadCases(),
            static s => s with { BasicLoads = s.BasicLoads.ClearBasicLoads() });

        return SectionToolCopy.AllLoadCasesRemoved(count);
    }

    [Description("Modify an existing basic load case by name. Only the specified values are changed; unspecified values remain unchanged.")]
    public string ModifyBasicLoad(
        [Description("Name of the load case to modify")] string name,
        [Description("New axial force in kN, or null to keep current")] double? n_kN = null,
        [Description("New moment about X-axis in kNm, or null to keep current")] double? mx_kNm = null,
        [Description("New moment about Y-axis in kNm, or null to keep current")] double? my_kNm = null,
        [Description("New shear force in X in kN, or null to keep current")] double? vx_kN = null,
        [Description("New shear force in Y in kN, or null to keep current")] double? vy_kN = null,
        [Description("New torsion in kNm, or null to keep current")] double? t_kNm = null)
    {
        // Gate check before the lookup, as in the other editing tools.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Same case-insensitive, first-match lookup as RemoveBasicLoad, so duplicates beyond the
        // first cannot be reached by name.
        BasicLoadState? current = _stateStore.CurrentState.BasicLoads.Items.FirstOrDefault(l =>
            string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        if (current is null)
            return SectionToolCopy.NoLoadCaseNamed(name);

        // Each null argument keeps the stored value, for example only my_kNm=30 changes My and
        // leaves the other five. An explicit 0 is not null and sets zero. The with-expression
        // copies every other member of current unchanged, including its name and type.
        BasicLoadState updated = current with
        {
            N_kN = n_kN ?? current.N_kN,
            Mx_kNm = mx_kNm ?? current.Mx_kNm,
            My_kNm = my_kNm ?? current.My_kNm,
            Vx_kN = vx_kN ?? current.Vx_kN,
            Vy_kN = vy_kN ?? current.Vy_kN,
            T_kNm = t_kNm ?? current.T_kNm,
        };

        // The updated record is built from the state read above and handed to UpdateBasicLoad
        // inside the transform.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantEditLoadCase(current.Name), s => s with
        {
            BasicLoads = s.BasicLoads.UpdateBasicLoad(updated),
        });

        // Unlike RemoveBasicLoad, the reply uses the name as the caller typed it, not the stored
        // spelling.
        return SectionToolCopy.LoadCaseUpdated(name);
    }

    /// <summary>
    /// Stores the four dependencies as given; no argument is checked here.
    /// </summary>
    public SectionToolFunctions(StateStore stateStore, EditGate gate, ConcreteGradeCatalog concreteCatalog, ReinforcementGradeCatalog reinforcementCatalog)
    {
        _stateStore = stateStore;
        _gate = gate;
        _concreteCatalog = concreteCatalog;
        _reinforcementCatalog = reinforcementCatalog;
    }

    // ── Geometry editing ─────────────────────────────────────────────────

    [Description("Set the cross-section type. Valid types: Rectangular, T-Section, Slab Strip.")]
    public string SetSectionType(
        [Description("Section type name, e.g. 'Rectangular', 'Slab Strip'")] string sectionType)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // An unparseable name and a parsed but non-selectable shape get the same refusal, which
        // lists only SelectableDisplayNames.
        var shape = SectionShapes.TryParse(sectionType);
        if (shape is null || !SectionShapes.IsSelectable(shape.Value))
            return SectionToolCopy.SectionTypeNotValid(sectionType, SectionShapes.SelectableDisplayNames);

        // The canonical display name, not the caller's text, is passed to SwitchSectionType and to
        // the edit descriptor.
        string displayName = SectionShapes.DisplayName(shape.Value);
        _stateStore.SwitchSectionType(
            displayName,
            EditDescriptors.AssistantSetSectionType(displayName));

        // Geometry is read after the switch so the reply reports the width and height the switch
        // produced, beside the caller's own spelling of the type.
        GeometryState g = _stateStore.CurrentState.Geometry;
        return SectionToolCopy.SectionTypeSet(sectionType, g.OverallWidth, g.OverallHeight);
    }

    [Description("Set dimensions for a rectangular cross-section (width and height in mm).")]
    public string SetRectangularDimensions(
        [Description("Section width in mm")] double widthMm,
        [Description("Section height in mm")] double heightMm)
    {
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Zero or negative sizes are refused here, before Create is called.
        if (widthMm <= 0 || heightMm <= 0)
            return "Error: Width and height must be positive values.";

        // WithGeometry receives a whole new rectangular geometry, replacing the previous geometry
        // value.
        var geometry = RectangularGeometryState.Create(widthMm, heightMm);
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantSetRectangularDimensions(),
            s => s.WithGeometry(geometry));

        return SectionToolCopy.RectangularDimensionsSet(widthMm, heightMm);
    }

    [Description("Set dimensions for a T-section: flange width and thickness, web width and depth, in mm.")]
    public string SetTSectionDimensions(
        [Description("Flange width in mm")] double flangeWidthMm,
        [Description("Flange thickness in mm")] double flangeThicknessMm,
        [Description("Web width in mm")] double webWidthMm,
        [Description("Web depth below the flange in mm")] double webDepthMm)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        TSectionGeometryState geometry;
        // Only ArgumentException from Create is caught and turned into a reply; any other
        // exception propagates.
        try
        {
            geometry = TSectionGeometryState.Create(
                flangeWidthMm, flangeThicknessMm, webWidthMm, webDepthMm);
        }
        catch (ArgumentException)
        {
            // A flange narrower than the web is no flange at all — say so, rather
            // than letting the exception tear the chat turn down.
            return "Error: A T-section needs positive dimensions and a flange at least as wide as the web.";
        }

        // Reached only when Create succeeded, so a rejected shape leaves state untouched.
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantSetTSectionDimensions(),
            s => s.WithGeometry(geometry));

        return SectionToolCopy.TSectionDimensionsSet(
            flangeWidthMm, flangeThicknessMm, webWidthMm, webDepthMm);
    }

    [Description("Set dimensions for a slab strip (width and height/thickness in mm).")]
    public string SetSlabStripDimensions(
        [Description("Strip width in mm")] double widthMm,
        [Description("Strip thickness/height in mm")] double heightMm)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Same positivity check as the rectangular tool, applied before Create.
        if (widthMm <= 0 || heightMm <= 0)
            return "Error: Width and height must be positive values.";

        // Replaces the geometry through WithGeometry, as the other dimension tools do.
        var geometry = SlabStripGeometryState.Create(widthMm, heightMm);
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantSetSlabStripDimensions(),
            s => s.WithGeometry(geometry));

        return SectionToolCopy.SlabStripDimensionsSet(widthMm, heightMm);
    }

    // ── Material editing ─────────────────────────────────────────────────

    [Description("Set the concrete grade. Common grades: C20/25, C25/30, C30/37, C35/45, C40/50, C45/55, C50/60.")]
    public string SetConcreteGrade(
        [Description("Concrete grade, e.g. 'C30/37'")] string grade)
    {
        // Gate check precedes the catalogue lookup.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // ResolveConcrete returns either a grade or a refusal string from Refusal, so when the
        // grade is null the refusal is set.
        var (resolved, refusal) = ResolveConcrete(grade);
        if (resolved is null)
            return refusal!;

        // The catalogue's grade object replaces Concrete.Grade, and its Name is used in the
        // descriptor and reply, so a differently cased input is reported in catalogue form.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantSetConcreteGrade(resolved.Name), s => s with
        {
            Concrete = s.Concrete with { Grade = resolved }
        });

        return SectionToolCopy.ConcreteGradeSet(resolved.Name);
    }

    [Description("Set the reinforcement steel grade. Common grades: B500B, B500C, K500C-T.")]
    public string SetSteelGrade(
        [Description("Steel grade, e.g. 'B500B'")] string grade)
    {
        // Gate check precedes the catalogue lookup.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Same resolve-or-refuse pattern as SetConcreteGrade, against the reinforcement catalogue.
        var (resolved, refusal) = ResolveReinforcement(grade);
        if (resolved is null)
            return refusal!;

        // Sets the single shared steel grade on Steel; bars carry no grade of their own in these
        // tools.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantSetSteelGrade(resolved.Name), s => s with
        {
            Steel = s.Steel with { Grade = resolved }
        });

        return SectionToolCopy.SteelGradeSet(resolved.Name);
    }

    [Description("Enable or disable steel hardening in the stress-strain model.")]
    public string SetIncludeSteelHardening(
        [Description("True to include strain hardening")] bool include)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Dispatches even when the flag already has the requested value.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantSetIncludeSteelHardening(include), s => s with
        {
            Steel = s.Steel with { IncludeHardening = include }
        });

        return SectionToolCopy.SteelHardening(include);
    }

    [Description("Switch between parabolic-rectangular and rectangular stress block for concrete.")]
    public string SetUseParabolicRectangular(
        [Description("True for parabolic-rectangular, false for rectangular stress block")] bool use)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Like the hardening tool, this dispatches unconditionally and replaces only this flag on
        // Concrete.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantSetUseParabolicRectangular(use), s => s with
        {
            Concrete = s.Concrete with { UseParabolicRectangular = use }
        });

        return SectionToolCopy.ConcreteStressStrainModel(use);
    }

    /// <summary>
    /// Resolves a concrete grade by its published name. Several catalogue
    /// entries can claim one name; when they are one material this returns
    /// the grade, and when they are not it refuses — the tool never guesses
    /// which of several materials answered to the user's words.
    /// </summary>
    private (ConcreteGrade? Grade, string? Refusal) ResolveConcrete(string name)
    {
        // PublishedAs can return several entries for one name; AreOneMaterial decides whether they
        // count as a single material.
        var matches = _concreteCatalog.PublishedAs(name);
        if (!GradeLookup.AreOneMaterial(matches))
            return (null, Refusal(_concreteCatalog, "concrete", name, matches.Count));

        // A catalogue entry without a definition is a broken catalogue, which
        // is an error rather than a refusal.
        return (_concreteCatalog.Definition(matches[0].Id)?.Grade
                ?? throw Undefined(matches[0]), null);
    }

    /// <summary>
    /// Mirrors ResolveConcrete against the reinforcement catalogue; used by SetSteelGrade and
    /// EnableStirrups.
    /// </summary>
    private (ReinforcementGrade? Grade, string? Refusal) ResolveReinforcement(string name)
    {
        // All matching entries are gathered before deciding, so an ambiguous name is detected
        // rather than resolved to the first hit.
        var matches = _reinforcementCatalog.PublishedAs(name);
        if (!GradeLookup.AreOneMaterial(matches))
            return (null, Refusal(_reinforcementCatalog, "reinforcement", name, matches.Count));

        // See ResolveConcrete — a grade without a definition is not refused,
        // it is an error.
        return (_reinforcementCatalog.Definition(matches[0].Id)?.Grade
                ?? throw Undefined(matches[0]), null);
    }

    /// <summary>
    /// The message is chosen by match count: one or more matches that AreOneMaterial rejected is
    /// ambiguity, and zero means an unknown name.
    /// </summary>
    private static string Refusal(IGradeCatalog catalog, string material, string name, int matchCount)
    {
        if (matchCount > 0)
            return SectionToolCopy.GradeNameIsAmbiguous(material, name);

        // For an unknown name the reply lists every grade name from AllGrades so the assistant can
        // offer valid choices.
        return SectionToolCopy.NoGradeNamed(
            material, name, catalog.AllGrades().Select(g => g.Name));
    }

    /// <summary>
    /// Only builds the exception; the resolve methods throw it through a null-coalescing throw
    /// expression when Definition yields no grade.
    /// </summary>
    private static InvalidOperationException Undefined(GradeChoice choice) =>
        new($"The grade catalogue offers {choice.Name}, whose definition it does not carry.");

    // ── State queries ────────────────────────────────────────────────────

    [Description("Get a summary of the current section configuration including geometry, materials, loads, and reinforcement.")]
    public string GetCurrentState()
    {
        // One snapshot of CurrentState feeds every line, and there is no gate check, so this works
        // while edits are refused.
        ApplicationState state = _stateStore.CurrentState;
        var sb = new StringBuilder();

        sb.AppendLine(SectionToolCopy.SectionTypeLine(state.Geometry.SectionType, state.Geometry.OverallWidth, state.Geometry.OverallHeight));
        sb.AppendLine(SectionToolCopy.ConcreteLine(state.Concrete.Grade.Name));
        sb.AppendLine(SectionToolCopy.SteelLine(state.Steel.Grade.Name));
        // Reports the bar count and the default diameter; individual bars are listed by
        // ListReinforcement.
        sb.AppendLine(SectionToolCopy.ReinforcementLine(state.Reinforcement.Bars.Count, state.Reinforcement.DefaultDiameter));
        // LinksPhrase adds leg count or transverse spacing depending on which stirrup variant is
        // stored.
        sb.AppendLine(SectionToolCopy.StirrupsLine(state.Stirrups.IsEnabled, state.Stirrups.Diameter, state.Stirrups.Spacing, LinksPhrase(state.Stirrups)));
        sb.AppendLine(SectionToolCopy.BasicLoadsLine(state.BasicLoads.Items.Count));
        // Counts both the stored combinations and the envelopes returned by GetGeneratedEnvelopes.
        sb.AppendLine(SectionToolCopy.LoadCombinationsLine(state.LoadCombinations.Items.Count, state.GetGeneratedEnvelopes().Count));

        return sb.ToString();
    }

    [Description("List all basic load cases with their names, types, and force values.")]
    public string ListBasicLoads()
    {
        // Read-only; an empty list yields a fixed sentence instead of a heading with zero entries.
        var loads = _stateStore.CurrentState.BasicLoads.Items;
        if (loads.Count == 0)
            return "No basic load cases defined.";

        var sb = new StringBuilder();
        sb.AppendLine(SectionToolCopy.LoadCaseCountHeading(loads.Count));

        foreach (BasicLoadState load in loads)
        {
            List<string> forceParts = new();
            // Components are formatted through DisplayFormat.AsDesignValue with the invariant
            // culture; as in AddBasicLoad, zero components are omitted and an all-zero case reads
            // "no forces".
            if (load.N_kN != 0) forceParts.Add($"N={DisplayFormat.AsDesignValue(load.N_kN, CultureInfo.InvariantCulture)} kN");
            if (load.Mx_kNm != 0) forceParts.Add($"Mx={DisplayFormat.AsDesignValue(load.Mx_kNm, CultureInfo.InvariantCulture)} kNm");
            if (load.My_kNm != 0) forceParts.Add($"My={DisplayFormat.AsDesignValue(load.My_kNm, CultureInfo.InvariantCulture)} kNm");
            if (load.Vx_kN != 0) forceParts.Add($"Vx={DisplayFormat.AsDesignValue(load.Vx_kN, CultureInfo.InvariantCulture)} kN");
            if (load.Vy_kN != 0) forceParts.Add($"Vy={DisplayFormat.AsDesignValue(load.Vy_kN, CultureInfo.InvariantCulture)} kN");
            if (load.T_kNm != 0) forceParts.Add($"T={DisplayFormat.AsDesignValue(load.T_kNm, CultureInfo.InvariantCulture)} kNm");

            string forces = forceParts.Count > 0 ? string.Join(", ", forceParts) : "no forces";
            // The line shows load.Type as stored, not the code string passed when the case was
            // added.
            sb.AppendLine(SectionToolCopy.LoadCaseLine(load.Name, load.Type, forces));
        }

        return sb.ToString();
    }

    [Description("List all reinforcement bars with their positions and diameters.")]
    public string ListReinforcement()
    {
        // Read-only; with no bars a fixed sentence is returned.
        var bars = _stateStore.CurrentState.Reinforcement.Bars;
        if (bars.Count == 0)
            return "No reinforcement bars defined.";

        var sb = new StringBuilder();
        sb.AppendLine(SectionToolCopy.BarCountHeading(bars.Count));

        // Group bars by Y-level for a compact summary
        var byLevel = bars.GroupBy(b => Math.Round(b.Y, 1)).OrderBy(g => g.Key);
        // Levels are bars grouped by Y rounded to one decimal and visited in ascending Y. For
        // example 44.96 and 45.04 both round to 45.0 and share a row, while 45.06 becomes a
        // separate 45.1 row.
        foreach (var level in byLevel)
        {
            var levelBars = level.ToList();
            // Distinct diameters keep first-seen order, so bars of 16, 20, 16 print as two
            // diameters joined by "/".
            var diameters = levelBars.Select(b => b.Diameter).Distinct().ToList();
            string diamStr = string.Join("/", diameters.Select(SectionToolCopy.Diameter));
            sb.AppendLine(SectionToolCopy.BarRowLine(level.Key, levelBars.Count, diamStr));
        }

        return sb.ToString();
    }

    [Description("Get the current geometry details including section type, dimensions, area, and perimeter.")]
    public string GetGeometrySummary()
    {
        // Read-only and ungated; area, perimeter and centroid come from the geometry object
        // itself.
        GeometryState g = _stateStore.CurrentState.Geometry;
        var sb = new StringBuilder();
        sb.AppendLine(SectionToolCopy.SectionTypeLine(g.SectionType));
        sb.AppendLine(SectionToolCopy.OverallDimensionsLine(g.OverallWidth, g.OverallHeight));
        sb.AppendLine(SectionToolCopy.AreaLine(g.Area_mm2));
        sb.AppendLine(SectionToolCopy.PerimeterLine(g.Perimeter_mm));
        sb.AppendLine(SectionToolCopy.CentroidLine(g.CentroidY_mm));
        return sb.ToString();
    }

    // ── Reinforcement editing ────────────────────────────────────────────

    [Description("Add a reinforcement bar at a specific position. Coordinates are in mm from the bottom-left corner of the section. Common diameters: 8, 10, 12, 16, 20, 25, 32 mm. The reinforcement steel grade is shared with all other bars and is set separately via the materials tools.")]
    public string AddReinforcementBar(
        [Description("X position in mm from left edge")] double x_mm,
        [Description("Y position in mm from bottom edge")] double y_mm,
        [Description("Bar diameter in mm (e.g. 16, 20, 25)")] double diameterMm = 16)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Only the diameter is validated; the position is not checked against the section outline.
        if (diameterMm <= 0)
            return "Error: Diameter must be a positive value.";

        // A tool names only a diameter and a position, so the new bar takes
        // the shared grade.
        var bar = ReinforcementBarState.Create(x_mm, y_mm, diameterMm);
        // The bar is added on its own with a single-bar descriptor.
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantAddBar(),
            s => s with { Reinforcement = s.Reinforcement.AddBar(bar) });

        return SectionToolCopy.BarAdded(diameterMm, x_mm, y_mm);
    }

    [Description("Add a row of evenly spaced reinforcement bars at a given Y position. Bars are centered within the section width, respecting the specified cover. The reinforcement steel grade is shared with all other bars and is set separately via the materials tools.")]
    public string AddReinforcementRow(
        [Description("Number of bars in the row")] int count,
        [Description("Y position in mm from bottom edge")] double y_mm,
        [Description("Bar diameter in mm")] double diameterMm = 16,
        [Description("Clear cover from section edge to bar center in mm")] double coverMm = 40)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Count and diameter are checked before geometry is read; coverMm itself is not checked
        // for sign.
        if (count <= 0)
            return "Error: Count must be at least 1.";
        if (diameterMm <= 0)
            return "Error: Diameter must be a positive value.";

        ApplicationState state = _stateStore.CurrentState;
        double sectionWidth = state.Geometry.OverallWidth;
        // Bars span the width less cover on both sides, for example width 300 and cover 40 give
        // 220. With cover at least half the width this is zero or negative and the row is refused.
        double availableWidth = sectionWidth - 2 * coverMm;
        if (availableWidth <= 0)
            return SectionToolCopy.CoverTooLargeForWidth(coverMm, sectionWidth);

        var bars = new List<ReinforcementBarState>();

        // A single bar is placed at mid-width, so cover only matters through the check above.
        if (count == 1)
        {
            bars.Add(ReinforcementBarState.Create(sectionWidth / 2, y_mm, diameterMm));
        }
        else
        {
            // Spacing divides the span into count-1 gaps, so the end bars sit at the cover
            // distance from each edge. For example 4 bars over 220 give 73.33 and x = 40, 113.33,
            // 186.67, 260.
            double spacing = availableWidth / (count - 1);
            for (int i = 0; i < count; i++)
            {
                double xPos = coverMm + i * spacing;
                bars.Add(ReinforcementBarState.Create(xPos, y_mm, diameterMm));
            }
        }

        // All bars are added in one dispatch, so the row is a single edit.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantAddBars(), s => s with
        {
            Reinforcement = s.Reinforcement.AddBars(bars)
        });

        return SectionToolCopy.BarRowAdded(count, diameterMm, y_mm, coverMm);
    }

    [Description("Remove all reinforcement bars.")]
    public string RemoveAllReinforcement()
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // The count is read first so the reply can report it, and an empty list returns without
        // dispatching.
        int count = _stateStore.CurrentState.Reinforcement.Bars.Count;
        if (count == 0)
            return "No reinforcement bars to remove.";

        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantRemoveAllBars(),
            static s => s with { Reinforcement = s.Reinforcement.ClearBars() });

        return SectionToolCopy.AllBarsRemoved(count);
    }

    [Description("Set the default bar diameter for new reinforcement in mm.")]
    public string SetDefaultDiameter(
        [Description("Default diameter in mm")] double diameterMm)
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        if (diameterMm <= 0)
            return "Error: Diameter must be a positive value.";

        // The descriptor receives the old default, read before dispatch, and the new one. Only
        // DefaultDiameter changes; existing bars keep their diameters.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantSetDefaultDiameter(_stateStore.CurrentState.Reinforcement.DefaultDiameter, diameterMm), s => s with
        {
            Reinforcement = s.Reinforcement with { DefaultDiameter = diameterMm }
        });

        return SectionToolCopy.DefaultDiameterSet(diameterMm);
    }

    // ── Stirrup / shear reinforcement editing ─────────────────────────────

    [Description("Enable stirrups (shear reinforcement) with specified parameters.")]
    public string EnableStirrups(
        [Description("Stirrup bar diameter in mm (common: 8, 10, 12)")] double diameterMm = 8,
        [Description("Stirrup spacing in mm")] double spacingMm = 200,
        [Description("Number of legs (typically 2 or 4)")] int legCount = 2,
        [Description("Steel grade (default: B500B)")] string steelGrade = "B500B")
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // At least two legs are required even though the smeared-links branch below never uses
        // legCount.
        if (diameterMm <= 0 || spacingMm <= 0 || legCount < 2)
            return "Error: Diameter and spacing must be positive, and a link has at least two legs.";

        // Refuse while the member type hosts no stirrup cage.
        ApplicationState state = _stateStore.CurrentState;
        // Member type is checked before the grade lookup, so an unsupported member refuses even
        // with a valid grade.
        if (!ZalroNo.Section.DesignCodes.Loads.MemberTypeCapabilities
                .HostsStirrupCage(state.MemberType))
        {
            // The refusal text is built from the state's CoreCount.
            return StirrupCageStrings.AssistantRefusesCage(state.CoreCount());
        }

        // steelGrade, default "B500B", is resolved against the reinforcement catalogue with the
        // same refusals as SetSteelGrade.
        var (resolved, refusal) = ResolveReinforcement(steelGrade);
        if (resolved is null)
            return refusal!;

        // Match keeps the stored variant: a closed link is enabled and given legCount, while
        // smeared links are only enabled. WithDiameterTrackingTheMinimumMandrel then takes
        // diameterMm, and spacing and grade are set on the result.
        _stateStore.DispatchImmediate(EditDescriptors.AssistantEnableStirrups(), s => s.WithStirrups(
            s.Stirrups.Match<StirrupState>(
                    closedLink: link => link.Enable() with { LegCount = legCount },
                    smearedLinks: links => links.Enable())
                .WithDiameterTrackingTheMinimumMandrel(diameterMm) with
            {
                Spacing = spacingMm,
                Grade = resolved,
            }));

        // The links phrase is read from state after dispatch, but the grade is reported as the
        // caller's string, not resolved.Name.
        return SectionToolCopy.StirrupsEnabled(diameterMm, spacingMm, LinksPhrase(_stateStore.CurrentState.Stirrups), steelGrade);
    }

    /// <summary>
    /// Shared by GetCurrentState and EnableStirrups: closed links report their leg count, and
    /// smeared links report their transverse spacing.
    /// </summary>
    private static string LinksPhrase(StirrupState stirrups) =>
        stirrups.Match(
            closedLink: link => SectionToolCopy.ClosedLinkLegs(link.LegCount),
            smearedLinks: links => SectionToolCopy.SmearedLinksAcrossTheStrip(links.TransverseSpacing));

    [Description("Disable stirrups (shear reinforcement).")]
    public string DisableStirrups()
    {
        // Gate check first, as in every editing tool.
        if (_gate.RefusalReason is { } read)
            return SectionToolCopy.NothingWasChanged(read);

        // Dispatches whether or not stirrups are already disabled, and unlike EnableStirrups does
        // not consult the member type.
        _stateStore.DispatchImmediate(
            EditDescriptors.AssistantDisableStirrups(),
            s => s.WithStirrups(s.Stirrups.Disable()));

        return "Stirrups disabled.";
    }
}
