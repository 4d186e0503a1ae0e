/*
 * Gathers a section design report from the current application state and the latest design check
 * run, and writes it as a PDF to a path the user picks. Each Include flag decides whether Sections
 * adds one ReportSection, and the sections appear in a fixed order. Sections that need a run show
 * a shared placeholder line when there is no run. The state and the run are read once, when the
 * export command runs, and passed down to the static builders.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Export;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;
namespace ZalroNo.Section.Core.ViewModels;

public partial class ReportViewModel : RoutableViewModelBase
{
    /// <summary>
    /// Read only at export time, through CurrentState, so the report shows the state as it is when
    /// the command runs.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly IDesignCheckRunProvider _runProvider;
    private readonly IDesignCheckService _designCheckService;
    private readonly IFileDialogService _files;
    /// <summary>
    /// One writer is created with the view model and reused for every export.
    /// </summary>
    private readonly ReportPdfWriter _writer = new();

    public ReportViewModel(IScreen hostScreen, StateStore stateStore, IConcreteSectionProvider sectionProvider,
        IDesignCheckRunProvider runProvider, IDesignCheckService designCheckService, IFileDialogService files)
        : base(hostScreen, "report")
    {
        _stateStore = stateStore;
        _sectionProvider = sectionProvider;
        _runProvider = runProvider;
        _designCheckService = designCheckService;
        _files = files;
    }

    #region Properties

    /// <summary>
    /// Each ticked flag makes Sections add one section, and the attribute generates the public
    /// Include property that Sections reads.
    /// </summary>
    [Reactive]
    private bool _includeGeometry = true;

    [Reactive]
    private bool _includeMaterials = true;

    [Reactive]
    private bool _includeReinforcement = true;

    [Reactive]
    private bool _includeShear = true;

    [Reactive]
    private bool _includeLoadCases = true;

    [Reactive]
    private bool _includeCombinations = true;

    [Reactive]
    private bool _includeResults = true;

    [Reactive]
    private string _selectedFormat = "PDF";

    [Reactive]
    private bool _includeCalculationSteps = true;

    [Reactive]
    private bool _includeDiagrams = true;

    /// <summary>
    /// This is the only section flag that starts unticked, so the interaction curve is left out
    /// unless the user asks for it.
    /// </summary>
    [Reactive]
    private bool _includeInteractionDiagrams;

    [Reactive]
    private bool _includeEC2References = true;

    #endregion

    #region Commands

    /// <summary>
    /// Writes the ticked sections, read off the project in force and its latest design run, to the PDF
    /// the save dialog names; a cancelled dialog writes nothing.
    /// </summary>
    [ReactiveCommand]
    private void ExportReport()
    {
        // The filter uses the "description|pattern" form, and a null path means the dialog was
        // cancelled.
        var path = _files.ShowSaveDialog("PDF document (*.pdf)|*.pdf", "Export Report", "Report.pdf");
        if (path is null)
            return;

        // The document is built in memory, so the file is only touched once it is complete.
        using var pdf = new MemoryStream();
        // _runProvider.Current.Answer may be null before any calculation, and Sections then fills
        // the run-dependent sections with NotCalculated.
        _writer.Write(pdf, "Section design report", Sections(_stateStore.CurrentState, _runProvider.Current.Answer));
        File.WriteAllBytes(path, pdf.ToArray());
    }

    #endregion

    /// <summary>
    /// A single line that stands in for the results, calculation steps, references and diagrams
    /// when there is no run.
    /// </summary>
    private const string NotCalculated = "Not available: the design has not been calculated.";

    /// <summary>The ticked sections in the page's order.</summary>
    private List<ReportSection> Sections(ApplicationState state, DesignCheckRun? run)
    {
        // The rows as the Results page lists them, each with the details its popup opens on.
        var rows = run?.Results.Where(r => r.Status != DesignCheckStatus.NotRequired)
            .Select(r => _designCheckService.BuildCheckDetails(run, r.CheckType)).ToList();
        // The order of these Add calls is the order of the sections in the PDF.
        var sections = new List<ReportSection>();
        if (IncludeGeometry) sections.Add(new("Geometry", Geometry(state)));
        if (IncludeMaterials) sections.Add(new("Materials", Materials(state)));
        // Slabs list bars per metre by layer, while other members list individual bars.
        if (IncludeReinforcement) sections.Add(new("Reinforcement", state.IsSlab ? SlabReinforcement(state) : Reinforcement(state)));
        if (IncludeShear) sections.Add(new("Shear reinforcement", Shear(state)));
        // DefaultIfEmpty turns an empty load list into a single explanatory line instead of an
        // empty section.
        if (IncludeLoadCases) sections.Add(new("Load cases", state.BasicLoads.Items.Select(l =>
            $"{l.Name} ({l.Type}): " + Forces(l.N_kN, l.Mx_kNm, l.My_kNm, l.Vx_kN, l.Vy_kN, l.T_kNm)).DefaultIfEmpty("No characteristic loads.").ToList()));
        // The combinations the run was checked against, or the entered design forces before a run.
        if (IncludeCombinations) sections.Add(new("Combinations", (run?.Inputs.LoadCases ?? state.LoadCombinations.Items).Select(c =>
            $"{c.Name} ({c.LimitState}): " + Forces(c.N_kN, c.Mx_kNm, c.My_kNm, c.Vx_kN, c.Vy_kN, c.T_kNm)).DefaultIfEmpty("No combinations.").ToList()));
        // rows is null only when there is no run. If every check is NotRequired, rows is empty and
        // the section has no lines rather than the placeholder.
        if (IncludeResults) sections.Add(new("Results", rows?.Select(d =>
            $"{d.DisplayName}: {DesignCheckNarrativeProjection.VerdictWord(d.Status, d.CheckType)}, η = {d.UtilizationPercentage}, {d.GoverningLoadCaseName}").ToList() ?? [NotCalculated]));
        // Each check contributes its display name followed by its steps, indented four spaces.
        // Fractions is applied before FlattenLatex so that numerator and denominator stay apart.
        if (IncludeCalculationSteps) sections.Add(new("Calculation steps", rows?.SelectMany(d => d.Content.Steps
            .Select(s => $"    {s.Description}: {InlineMathPlainText.FlattenLatex(Fractions(s.LaTeX))}").Prepend(d.DisplayName)).ToList() ?? [NotCalculated]));
        if (IncludeDiagrams) sections.Add(StrainDiagram(state, run));
        if (IncludeInteractionDiagrams) sections.Add(InteractionDiagram(run));
        if (IncludeEC2References) sections.Add(new("EC2 references", rows?.Select(d =>
            $"{d.DisplayName}: {ResultText.Clause(d.Ec2Paragraph)}").ToList() ?? [NotCalculated]));
        return sections;
    }

    /// <summary>
    /// The overall size always comes from the state. Area, weight, centroids and second moments are
    /// added only when the section provider has a Ghost section.
    /// </summary>
    private List<string> Geometry(ApplicationState state)
    {
        var lines = new List<string>
        {
            $"Section: {state.Geometry.SectionType}",
            Invariant($"Overall width {state.Geometry.OverallWidth:0} mm, overall height {state.Geometry.OverallHeight:0} mm"),
        };
        if (_sectionProvider.CurrentSection.Ghost is { } section)
        {
            var p = SectionPropertiesProjection.FromSection(section);
            lines.Add(Invariant($"Area {p.Area.SquareMillimeters:0} mm², weight {p.Weight.KilogramsPerMeter:0.0} kg/m"));
            lines.Add(Invariant($"Centroid y {p.CentroidY.Millimeters:0.0} mm, elastic centroid y {p.ElasticCentroidY.Millimeters:0.0} mm"));
            // Second moments are scaled by 1e6 to keep the numbers short. For example, 2.5e9 mm⁴
            // prints as "2500.0·10⁶ mm⁴".
            lines.Add(Invariant($"Ixx {p.Ixx.MillimetersToTheFourth / 1e6:0.0}·10⁶ mm⁴, Iyy {p.Iyy.MillimetersToTheFourth / 1e6:0.0}·10⁶ mm⁴"));
        }
        return lines;
    }

    /// <summary>The grades and their design values under the design code in force, as the Concrete and Steel pages work them.</summary>
    private static List<string> Materials(ApplicationState state)
    {
        // The national annex of this code supplies the partial factors. They are used both to
        // compute f_cd and f_yd and to print γc and γs, so the printed factor matches the one
        // used.
        var code = state.DesignCode.CreateDesignCode();
        var concrete = state.Concrete.Grade;
        var steel = state.Steel.Grade;
        var fcd = MaterialExprs.Fcd(code.Version, concrete.Fck_MPa.Megapascals(), code.NationalAnnex, code.NationalAnnex.GammaConcrete).F_cd.Value;
        var fyd = MaterialExprs.Fyd(steel.Fyk_MPa.Megapascals(), code.NationalAnnex.GammaSteel).Value;
        return
        [
            Invariant($"Concrete {concrete.Name}: f_ck = {concrete.Fck_MPa:0.#} MPa, γc = {code.NationalAnnex.GammaConcrete}, f_cd = {fcd.Megapascals:0.00} MPa"),
            Invariant($"Reinforcement {steel.Name}: f_yk = {steel.Fyk_MPa:0.#} MPa, γs = {code.NationalAnnex.GammaSteel}, f_yd = {fyd.Megapascals:0.00} MPa"),
        ];
    }

    /// <summary>
    /// One summary line with the bar count and total area, then one line for each bar.
    /// </summary>
    private static List<string> Reinforcement(ApplicationState state) =>
    [
        Invariant($"{state.Reinforcement.Bars.Count} bars, As = {state.Reinforcement.TotalBarArea_mm2:0} mm²"),
        .. state.Reinforcement.Bars.Select(b => Invariant($"Ø{b.Diameter:0} at x = {b.X:0.#} mm, y = {b.Y:0.#} mm")),
    ];

    /// <summary>
    /// A step's \frac{a}{b} as "a / b", outermost first, a sum or a product below the line in brackets (the plain flattening
    /// drops the braces and would print 200 / 342.5 as "200342.5").
    /// </summary>
    private static string Fractions(string latex)
    {
        // Each group arrives with its outer braces, which [1..^1] strips. A group containing + or
        // - is bracketed. A denominator is also bracketed when it contains a space or \cdot, so
        // "\frac{a}{2 \cdot b}" becomes "a / (2 \cdot b)" while "\frac{2 \cdot a}{b}" becomes "2
        // \cdot a / b".
        static string Part(string part, bool below) => part[1..^1].Trim() is var p
            && (p.IndexOfAny(['+', '-']) >= 0 || below && (p.Contains(' ') || p.Contains("\\cdot"))) ? $"({p})" : p;
        // Each pass replaces the outermost fractions. A fraction nested in a group stays as text
        // and is replaced on a later pass, and the loop stops when a pass changes nothing. For
        // example, "\frac{\frac{a}{b}}{c}" becomes "\frac{a}{b} / c" and then "a / b / c".
        for (string last = ""; last != latex;)
            (last, latex) = (latex, Fraction().Replace(latex, m => $"{Part(m.Groups[1].Value, false)} / {Part(m.Groups[2].Value, true)}"));
        return latex;
    }

    /// <summary>
    /// Matches \frac, \dfrac or \tfrac followed by two brace groups. A balancing group named o
    /// pushes on "{" and pops on "}", and (?(o)(?!)) rejects unbalanced text, so nested braces stay
    /// inside one group. Groups 1 and 2 include their outer braces.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\\[dt]?frac\s*(\{(?>[^{}]+|\{(?<o>)|\}(?<-o>))*(?(o)(?!))\})\s*(\{(?>[^{}]+|\{(?<o>)|\}(?<-o>))*(?(o)(?!))\})")]
    private static partial System.Text.RegularExpressions.Regex Fraction();

    /// <summary>A slab's bars per metre, layer by layer, as the Reinforcement page's slab editor holds them.</summary>
    private static List<string> SlabReinforcement(ApplicationState state) =>
    [
        Invariant($"{state.SlabReinforcement.Layers.Count} layers, As = {state.SlabReinforcement.TotalAreaPerMetre_mm2:0} mm²/m"),
        .. state.SlabReinforcement.Layers.Select(l => Invariant($"Ø{l.Diameter_mm:0} at {l.Spacing_mm:0} mm, y = {l.Depth_Y_mm:0.#} mm, As = {l.AsPerMetre_mm2:0} mm²/m")),
    ];

    /// <summary>
    /// A ClosedLink adds its leg count, while other enabled stirrup states print only the diameter,
    /// spacing and grade.
    /// </summary>
    private static List<string> Shear(ApplicationState state) => state.Stirrups.IsEnabled
        ? [Invariant($"Links Ø{state.Stirrups.Diameter:0} at {state.Stirrups.Spacing:0} mm, {state.Stirrups.Grade.Name}")
            + (state.Stirrups is StirrupState.ClosedLink link ? $", {link.LegCount} legs" : "")]
        : ["No shear links."];

    /// <summary>The strain over the depth at the failure state of each ultimate combination, as the section's strain diagram draws it.</summary>
    private static ReportSection StrainDiagram(ApplicationState state, DesignCheckRun? run)
    {
        // With no run, or a run without a section, there is nothing to compute strains from.
        if (run?.Inputs.Section is not { } section) return new("Diagrams", [NotCalculated]);
        // Only ultimate combinations are computed, and any whose computation returns null are
        // dropped.
        var diagrams = run.Inputs.LoadCases
            .Where(c => c.LimitState == LimitState.ULS)
            .Select(c => (c.Name, Data: StrainForceDiagramService.Compute(section, c, state.MemberType,
                state.DesignCheckSettings.MinimumEccentricityMode, state.Reinforcement.Bars,
                state.DesignCheckSettings.UlsFailureLoadPath, ForceRegimeBasisOf.For(state))))
            .Where(d => d.Data is not null)
            .ToList();
        // Strains are multiplied by 1000 to print in ‰, so -0.0035 shows as -3.5 ‰. Each curve has
        // two points: the top at depth 0 and the bottom at minus the section depth, so depth runs
        // downward on the plot.
        return new("Diagrams",
            diagrams.Select(d => Invariant($"{d.Name}: ε top {d.Data!.Strains.ε_top * 1000:0.###} ‰, ε bottom {d.Data.Strains.ε_bottom * 1000:0.###} ‰, neutral axis at {d.Data.NeutralAxis.Depth_mm:0.#} mm"))
                .DefaultIfEmpty("Not available: no ultimate combination has a strain diagram.").ToList(),
            diagrams.Select(d => (IReadOnlyList<(double, double)>)
                [(d.Data!.Strains.ε_top * 1000, 0), (d.Data.Strains.ε_bottom * 1000, -d.Data.SectionDepth_mm)]).ToList(),
            "Strain at failure: x strain (‰), y depth below the top (mm)");
    }

    /// <summary>The Mx–N curve of the run's interaction surface: its meridians at 0° and 180°.</summary>
    private static ReportSection InteractionDiagram(DesignCheckRun? run)
    {
        if (run?.Inputs.Surface is not { } surface) return new("Interaction diagrams", [NotCalculated]);
        // Uses meridian 0 and the one halfway through ThetaCount. For example, a ThetaCount of 36
        // picks indices 0 and 18. Each becomes one (Mx, N) series.
        return new("Interaction diagrams", ["Mx–N interaction curve of the section."],
            [.. new[] { 0, surface.ThetaCount / 2 }.Select(i =>
                (IReadOnlyList<(double, double)>)surface.SurfacePoints[i].Select(p => (p.Mx_kNm, p.N_kN)).ToList())],
            "x Mx (kNm), y N (kN)");
    }

    /// <summary>
    /// The "0.##" format drops trailing zeros, so 12.50 prints as "12.5" and 3.00 as "3".
    /// </summary>
    private static string Forces(double n, double mx, double my, double vx, double vy, double t) =>
        Invariant($"N = {n:0.##} kN, Mx = {mx:0.##} kNm, My = {my:0.##} kNm, Vx = {vx:0.##} kN, Vy = {vy:0.##} kN, T = {t:0.##} kNm");

    /// <summary>
    /// Formats with the invariant culture so decimals always use "." whatever the user's locale.
    /// </summary>
    private static string Invariant(FormattableString text) => FormattableString.Invariant(text);
}
