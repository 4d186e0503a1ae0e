using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Persistence;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// Import a section profile from a DWG or DXF file.
/// </summary>
public partial class SectionImportViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();
    private readonly IFileDialogService _fileDialogs;
    private readonly ISectionDrawingReader _reader;
    private readonly Subject<ImportedSection> _imported = new();
    private readonly Func<DateOnly> _today;

    /// <summary>
    /// Every layer the drawing has, each with a box to untick.
    /// </summary>
    /// <remarks>
    /// A layer is ticked when it first appears; unticking it is how it is kept out.
    /// </remarks>
    public ObservableCollection<ImportLayer> Layers { get; } = [];

    /// <summary>
    /// Every region the picker would take.
    /// </summary>
    public ObservableCollection<ImportCandidate> Candidates { get; } = [];

    /// <summary>
    /// The figures the drawing could not use, with what each wants.
    /// </summary>
    public ObservableCollection<CadRejection> Rejections { get; } = [];

    [Reactive] private ImportDiagnostics _diagnostics = ImportDiagnostics.Nothing;

    /// <summary>
    /// Which section this dialogue imports: it decides which candidates are offered and how the chosen one is resolved.
    /// </summary>
    [Reactive] private SectionDeclaration _declaration = new SectionDeclaration.CustomOutline();

    /// <summary>
    /// Every region the last read kept, before the declaration narrows it.
    /// </summary>
    private IReadOnlyList<ImportCandidate> _everyRegion = [];

    public IReadOnlyList<SectionDeclaration> Declarations { get; } =
    [
        new SectionDeclaration.CustomOutline(),

        new SectionDeclaration.HollowCoreSlab(),
    ];

    public Func<SectionDeclaration, string?> RefusalOf { get; init; } = _ => null;

    /// <summary>
    /// Why this campaign cannot import the section it names, or null - said <em>before</em> the engineer picks a drawing.
    /// </summary>
    [ObservableAsProperty] private string? _declarationRefusal;

    [ObservableAsProperty] private bool _canImport;

    [ObservableAsProperty] private bool _canChooseFit;

    [Reactive] private string _fileName = "";

    /// <summary>
    /// What the drawing is read at, as the person answered - <see cref="ImportUnitChoice.TheDrawingsOwn"/> until a new file is loaded. Re-reads keep it.
    /// </summary>
    [Reactive] private ImportUnitChoice _chosenUnit = ImportUnitChoice.TheDrawingsOwn;

    /// <summary>
    /// Which values the file offers - what the person is <em>asked</em> between. <see cref="ImportUnitChoice.All"/> until a read narrows it.
    /// </summary>
    [Reactive] private IReadOnlyList<ImportUnitChoice> _unitChoices = ImportUnitChoice.All;

    [Reactive] private bool _needsAUnit;
    [Reactive] private string? _unitNote = "";
    [Reactive] private string? _problem;
    [Reactive] private int _regionsNotListed;
    [Reactive] private int _smallRegions;
    [Reactive] private bool _showsEveryRegion;
    [Reactive] private CadRejection? _selectedRejection;
    [Reactive] private ImportCandidate? _selectedCandidate;

    [Reactive] private RingOffer? _offer;
    [Reactive] private string? _unansweredGroup;
    [Reactive] private string? _unstatedStrandSizes;

    /// <summary>
    /// The ring questions the selected candidate raises, one group each.
    /// </summary>
    public ObservableCollection<RingGroup> RingGroups { get; } = [];

    private readonly SerialDisposable _ringRows = new();

    /// <summary>
    /// <paramref name="today"/> defaults to the run's date and is what a test overrides.
    /// </summary>
    public SectionImportViewModel(IFileDialogService fileDialogs, ISectionDrawingReader reader, Func<DateOnly>? today = null)
    {
        _fileDialogs = fileDialogs;
        _reader = reader;
        // Without an override, the date is the local date at each call, not at construction.
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.Now));

        // A different unit reads the file again.
        this.WhenAnyValue(x => x.ChosenUnit)
            .Skip(1)
            .Subscribe(_ => Reread())
            .DisposeWith(_subscriptions);

        // Changing the section re-derives which candidates fit it.
        this.WhenAnyValue(x => x.Declaration)
            .Skip(1)
            .Subscribe(_ => PublishCandidates())
            .DisposeWith(_subscriptions);

        // Toggling re-publishes, which switches between the fitting and the full list and
        // recomputes RegionsNotListed.
        this.WhenAnyValue(x => x.ShowsEveryRegion)
            .Skip(1)
            .Subscribe(_ => PublishCandidates())
            .DisposeWith(_subscriptions);

        BrowseCommand = ReactiveCommand.Create(Browse);

        // ImportCommand can execute only while CanImport is true.
        ImportCommand = ReactiveCommand.Create(Commit, this.WhenAnyValue(x => x.CanImport));
        CancelCommand = ReactiveCommand.Create(Close);

        BrowseCommand.DisposeWith(_subscriptions);
        ImportCommand.DisposeWith(_subscriptions);
        CancelCommand.DisposeWith(_subscriptions);

        _ringRows.DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.SelectedCandidate)
            .Subscribe(OfferRings)
            .DisposeWith(_subscriptions);

        // The picture is what would be saved: the same call the save makes, on the declaration in force now, so the two cannot disagree.
        _previewSectionHelper = this.WhenAnyValue(x => x.Offer, x => x.Declaration)
            .Select(t => t.Item1 is null ? null : Resolved(t.Item1, t.Item2))
            .ToProperty(this, x => x.PreviewSection, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        // Derived from PreviewSection rather than Offer, so it is null both when nothing is
        // offered and when the resolver throws.
        _previewHelper = this.WhenAnyValue(x => x.PreviewSection)
            .Select(s => s?.Geometry)
            .ToProperty(this, x => x.Preview, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        _previewStrandsHelper = this.WhenAnyValue(x => x.PreviewSection)
            .Select(StrandsOf)
            .ToProperty(this, x => x.PreviewStrands, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        _previewBarsHelper = this.WhenAnyValue(x => x.PreviewSection)
            .Select(BarsOf)
            .ToProperty(this, x => x.PreviewBars, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        // The second moment is shown in units of 10^6 mm⁴ to one decimal, so 2 345 678 901 mm⁴
        // reads 2345.7. Geometry that is not a voided outline gives an empty string.
        _previewPropertiesHelper = this.WhenAnyValue(x => x.Preview)
            .Select(PropertiesOf)
            .ToProperty(this, x => x.PreviewProperties, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        _closureNoteHelper = this.WhenAnyValue(x => x.SelectedCandidate)
            .Select(ClosureNoteFor)
            .ToProperty(this, x => x.ClosureNote, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        _declarationRefusalHelper = this.WhenAnyValue(x => x.Declaration)
            .Select(declaration => RefusalOf(declaration))
            .ToProperty(this, x => x.DeclarationRefusal, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        // Import needs a preview, no outstanding unit question, no problem, every ring group
        // answered and no refusal. The preview is null when the resolver refuses, so a refused
        // resolution blocks import too.
        _canImportHelper = this
            .WhenAnyValue(
                    x => x.Preview,
                    x => x.NeedsAUnit,
                    x => x.Problem,
                    x => x.UnansweredGroup,
        x => x.DeclarationRefusal)
            .Select(t => t.Item1 is not null && !t.Item2 && t.Item3 is null && t.Item4 is null && t.Item5 is null)
            .ToProperty(this, x => x.CanImport, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        // Rejections, Apply and Clear also call RefreshRefusedGhosts directly. Replacing the
        // contents of the Rejections collection changes neither watched property.
        this.WhenAnyValue(x => x.Preview, x => x.SelectedRejection)
            .Subscribe(_ => RefreshRefusedGhosts())
            .DisposeWith(_subscriptions);

        // CanChooseFit holds only when there is a preview and the refused boundaries reach outside
        // it.
        _canChooseFitHelper = this.WhenAnyValue(x => x.Preview, x => x.RefusedGhosts)
            .Select(t => t.Item1 is not null && FallsOutside(t.Item2, t.Item1))
            .ToProperty(this, x => x.CanChooseFit, scheduler: RxSchedulers.MainThreadScheduler)
            .DisposeWith(_subscriptions);
    }

    public IObservable<ImportedSection> Imported => _imported;

    public ReactiveCommand<Unit, Unit> BrowseCommand { get; }
    public ReactiveCommand<Unit, Unit> ImportCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// Shows this dialogue for the given section declaration, starting from a clean state.
    /// </summary>
    /// <remarks>
    /// The declaration is the host's to supply.
    /// </remarks>
    public void Open(SectionDeclaration declaration)
    {
        ArgumentNullException.ThrowIfNull(declaration);

        // Reset runs before the declaration is set, so the declaration's subscription republishes
        // from an emptied region list. IsOpen is set last, once the state is clean.
        Reset();

        Declaration = declaration;

        IsOpen = true;
    }

    public void Browse()
    {
        var path = _fileDialogs.ShowOpenDialog(
                   "CAD drawings (*.dwg;*.dxf)|*.dwg;*.dxf|"
                 + "AutoCAD drawing (*.dwg)|*.dwg|"
                 + "Drawing exchange (*.dxf)|*.dxf|All files (*.*)|*.*",
                   "Import a drawing");

        if (path is null) return;

        Load(path);
    }

    public void Load(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path, nameof(path));

        FilePath = path;
        FileName = System.IO.Path.GetFileName(path);
        ChosenUnit = ImportUnitChoice.TheDrawingsOwn;

        Layers.Clear();

        Read(firstRead: true);
    }

    /// <summary>
    /// Reads the file again, keeping the layers the engineer has already decided.
    /// </summary>
    public void Reread()
    {
        if (FilePath is null) return;

        Read(firstRead: false);
    }

    // Reads the file at the chosen unit and settles the dialogue from the outcome: a read drawing, a drawing that does not state its unit, or a failure.
    private void Read(bool firstRead)
    {
        // With no file loaded, nothing is read and the dialogue keeps its state.
        if (FilePath is not { } path) return;

        DrawingRead.Of(_reader, path, LayerSelection(firstRead), ChosenUnit).Switch(
            read =>
            {
                // The first case of the drawing's unit offers every choice; the second offers only
                // the named units.
                UnitChoices = read.Drawing.Unit.Match<IReadOnlyList<ImportUnitChoice>>(
                    _ => ImportUnitChoice.All,
                    _ => ImportUnitChoice.NamedUnits);

                Apply(read, firstRead);
            },
            unstated =>
            {
                // A drawing with no stated unit keeps its layer rows. NeedsAUnit blocks import
                // until a unit is chosen, and choosing one rereads the file.
                Clear();

                UnitChoices = ImportUnitChoice.NamedUnits;
                NeedsAUnit = true;
                Problem = null;
                UnitNote = unstated.UnitNote;
            },
            failed =>
            {
                // A set Problem blocks import. Every unit is offered again and the unit note is
                // emptied.
                Clear();

                UnitChoices = ImportUnitChoice.All;
                NeedsAUnit = false;
                UnitNote = "";
                Problem = failed.Problem;
            });
    }

    // The first read, or one before any layer is known, takes every layer; thereafter it takes exactly the ticked ones, by name.
    private CadLayerSelection LayerSelection(bool firstRead) => firstRead || Layers.Count == 0
        ? new CadLayerSelection.EveryLayer()
        : new CadLayerSelection.Named([.. Layers.Where(l => l.IsIncluded).Select(l => l.Name)]);

    /// <summary>
    /// Settles everything one read produces: the layers, the rejections, the diagnostics and the regions.
    /// </summary>
    private void Apply(DrawingRead.Read read, bool firstRead)
    {
        var drawing = read.Drawing;

        NeedsAUnit = false;
        UnitNote = read.UnitNote;

        // Layers are rebuilt on the first read, or when no layer is known yet. A reread keeps the existing rows and their
        // ticks, including layers the reread itself left out.
        if (firstRead || Layers.Count == 0)
        {
            Layers.Clear();

            foreach (var name in drawing.Layers)
            {
                Layers.Add(WatchedLayer(name));
            }
        }

        // The rejections are replaced wholesale, so the selection among them is cleared first.
        SelectedRejection = null;
        Rejections.Clear();

        foreach (var rejection in drawing.Rejections)
        {
            Rejections.Add(rejection);
        }

        Diagnostics = ImportDiagnostics.Of(drawing);

        var asked = ImportCandidate.From(drawing);

        // Candidates inside an outline that does not close, and strands outside every outline, are
        // never offered. They still decide which problem message is shown.
        _everyRegion =
        [
            .. asked.Where(candidate => !candidate.LiesInAnOutlineThatDoesNotClose
                                     && !candidate.IsAStrandOutsideEveryOutline),
        ];

        PublishCandidates();

        // When any region remains, Problem is null even if some outlines did not close. When none
        // remains, the open-outline message takes precedence over the count of rejections.
        Problem = _everyRegion.Count > 0
            ? null
            : asked.Any(candidate => candidate.LiesInAnOutlineThatDoesNotClose)
                ? "The outline in this drawing does not close, so there is no section to import. Close it in the drawing, "
                    + "then choose the file again. The drawing report names the open outline."
                : SectionImportCopy.NothingClosed(drawing.Rejections.Length);

        // Needed here because the rejections were replaced without Preview or SelectedRejection
        // necessarily changing.
        RefreshRefusedGhosts();
    }

    /// <summary>
    /// Derives what the engineer is shown from the regions kept and the section being asked for: the candidates that fit it, the counts of those left
    /// out, and the selection - kept when the new list still contains it.
    /// </summary>
    private void PublishCandidates()
    {
        IReadOnlyList<ImportCandidate> forTheSection = [.. _everyRegion.Where(candidate => candidate.CouldBe(Declaration))];

        // SmallRegions counts the copies that do not fit the declaration, but is held at 0 when
        // none fit. With five copies kept and three fitting it is 2; with none fitting it is 0,
        // not 5.
        SmallRegions = forTheSection.Count is 0 ? 0 : Regions(_everyRegion) - Regions(forTheSection);

        // A SmallRegions of 0 means either everything fits or nothing does, and in both cases the
        // full list is offered. The list therefore never goes empty just because no region fits
        // the section.
        var offered = ShowsEveryRegion || SmallRegions is 0 ? _everyRegion : forTheSection;

        // With five copies kept, three fitting and the toggle off, this is 2. With the toggle on,
        // or SmallRegions at 0, it is 0.
        RegionsNotListed = Regions(_everyRegion) - Regions(offered);

        Candidates.Clear();

        foreach (var candidate in offered)
            Candidates.Add(candidate);

        // The selection is kept only if the new list contains it. Otherwise the first row is
        // taken, or null on an empty list, and the SelectedCandidate subscription then clears the
        // ring groups and the offer.
        SelectedCandidate = SelectedCandidate is not null && offered.Contains(SelectedCandidate)
            ? SelectedCandidate
            : offered.FirstOrDefault();
    }

    // Counts regions, not rows: a candidate may stand for several copies.
    private static int Regions(IEnumerable<ImportCandidate> rows) => rows.Sum(c => c.Copies);

    /// <summary>
    /// A read layer, whose untick is re-read like any untick.
    /// </summary>
    private ImportLayer WatchedLayer(string name)
    {
        var layer = new ImportLayer(name, true);

        // Skip(1) drops the initial value, so creating a ticked layer does not trigger a reread.
        layer.WhenAnyValue(l => l.IsIncluded)
            .Skip(1)
            .Subscribe(_ => Reread())
            .DisposeWith(_subscriptions);

        return layer;
    }

    private void Clear()
    {
        // Clear drops the regions, rejections and selections, but keeps the file, the unit and the
        // layer rows. Reset clears those as well.
        _everyRegion = [];

        RegionsNotListed = 0;
        SmallRegions = 0;

        Candidates.Clear();
        Rejections.Clear();

        Diagnostics = ImportDiagnostics.Nothing;

        SelectedCandidate = null;
        SelectedRejection = null;

        RefreshRefusedGhosts();
    }

    /// <summary>
    /// Sets everything the last chosen file put in place back to the state a new <see cref="Open" /> starts from.
    /// </summary>
    /// <remarks>
    /// Without it, the second import would begin already carrying the first one's drawing.
    /// </remarks>
    private void Reset()
    {
        FilePath = null;
        FileName = "";

        // FilePath is cleared first so that the ChosenUnit change, which triggers Reread, finds no
        // file and reads nothing.
        ChosenUnit = ImportUnitChoice.TheDrawingsOwn;
        UnitChoices = ImportUnitChoice.All;
        NeedsAUnit = false;
        UnitNote = "";
        Problem = null;
        ShowsEveryRegion = false;

        Layers.Clear();
        Clear();
    }

    private void Commit()
    {
        var offer = Offer;

        // Commit returns without closing when there is no offer or no file name.
        if (offer is null) return;

        if (FileName.Length == 0) return;

        // The arguments match the preview's call in Resolved, so the saved section is the one that
        // was shown.
        var resolved = TracedSectionResolver.Resolve(
            offer.Candidate.Region,
            Declaration,
            offer.Rings,
            offer.Marks,
            FileName,
            _today());

        // Emitted before Close, so subscribers receive the section while IsOpen is still true.
        _imported.OnNext(new(resolved, FileName));

        Close();
    }

    private void Close() => IsOpen = false;

    public void Dispose()
    {
        _subscriptions.Dispose();
        _imported.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Derives the refused boundaries the picture shows around the drawing, from the rejections, the previewed region and the selected rejection.
    /// </summary>
    private void RefreshRefusedGhosts() =>
        RefusedGhosts = RefusedBoundaryGhosts.For(
            Rejections,
            Preview is null ? null : SelectedCandidate?.Region,
            SelectedRejection);

    /// <summary>
    /// Whether the refused boundaries reach past the extent of <paramref name="section" />.
    /// </summary>
    private static bool FallsOutside(IReadOnlyList<RefusedBoundary> ghosts, GeometryState section)
    {
        // With no refused boundaries this returns false before any extent is asked for.
        if (ghosts.Count is 0) return false;

        var drawing = RefusedBoundary.ExtentOf(ghosts);

        // The box tested is 0 to OverallWidth by 0 to OverallHeight. For a section 1200 wide, an
        // extent starting at X -50 is outside, and so is one at X 100 with width 1200, since 1300
        // > 1200.
        return drawing.X < 0 || drawing.Y < 0
                             || drawing.X + drawing.Width > section.OverallWidth
                             || drawing.Y + drawing.Height > section.OverallHeight;
    }

    // The preview resolves through the same resolver as the import; a section the resolver refuses is simply not previewed.
    private TracedSection? Resolved(RingOffer offer, SectionDeclaration declaration)
    {
        try
        {
            return TracedSectionResolver.Resolve(
                offer.Candidate.Region,
                declaration,
                offer.Rings,
                offer.Marks,
                FileName,
                _today());
        }
        catch (ArgumentException)
        {
            // Only ArgumentException is treated as "no preview".
            return null;
        }
    }

    [Reactive] private bool _isOpen;
    [Reactive] private string? _filePath;
    [Reactive] private bool _fitsTheWholeDrawing;

    /// <summary>
    /// The regions the drawing refused to use, for the dashed ghosts the preview draws around the kept section.
    /// </summary>
    [Reactive] private IReadOnlyList<RefusedBoundary> _refusedGhosts = [];

    /// <summary>
    /// The one section being imported, resolved exactly as the import would resolve it.
    /// </summary>
    /// <remarks>
    /// Null when nothing is offered or the resolver refuses the offer.
    /// </remarks>
    [ObservableAsProperty] private TracedSection? _previewSection;

    /// <summary>
    /// The geometry of the previewed section.
    /// </summary>
    [ObservableAsProperty] private GeometryState? _preview;

    [ObservableAsProperty] private IReadOnlyList<StrandDisplayData> _previewStrands = [];
    [ObservableAsProperty] private IReadOnlyList<BarDisplayData> _previewBars = [];

    /// <summary>
    /// The previewed profile's width, height, area and second moment of area, or empty when it is not a voided outline.
    /// </summary>
    [ObservableAsProperty] private string _previewProperties = "";

    /// <summary>
    /// Names the measured gap the reader closed, or empty when nothing was closed.
    /// </summary>
    [ObservableAsProperty] private string _closureNote = "";

    /// <summary>
    /// Strand placements are resolved against the section's overall width.
    /// </summary>
    private static IReadOnlyList<StrandDisplayData> StrandsOf(TracedSection? section) =>
        section is null
            ? []
            : [.. section.Strands.ResolvePlacements(section.Geometry.OverallWidth)
                    .Select(p => new StrandDisplayData(p.Item1, p.Item2, p.Item3))];

    private static IReadOnlyList<BarDisplayData> BarsOf(TracedSection? section) =>
        section is null
            ? []
            : [.. section.Bars.Select(b => new BarDisplayData(b.X, b.Y, b.Diameter, null))];

    /// <summary>
    /// The profile's properties that the drawing settles, as the host's sheet words them.
    /// </summary>
    private static string PropertiesOf(GeometryState? geometry) =>
        geometry is not VoidedOutlineGeometryState voided
            ? ""
            : SectionImportCopy.GeometrySummary(
                PickedProfileSheet.Number(Math.Round(geometry.OverallWidth)),
                PickedProfileSheet.Number(Math.Round(geometry.OverallHeight)),
                PickedProfileSheet.Number(Math.Round(geometry.Area_mm2)),
                PickedProfileSheet.Number(Math.Round(voided.Resolve().SecondMomentOfAreaX.MillimetersToTheFourth / 1.0e6, 1)));

    private static string ClosureNoteFor(ImportCandidate? candidate)
    {
        var closure = candidate?.Region.Closure;

        // The note uses invariant culture and at most two decimals, so a 2.346 mm gap reads "2.35
        // mm". A single closed ring takes the singular wording, which omits the count.
        return closure is null || !closure.AnythingWasClosed
            ? ""
            : string.Format(
                CultureInfo.InvariantCulture,
                closure.RingsClosed == 1
                    ? "One boundary was closed by {1:0.##} mm."
                    : "{0} boundaries were closed, the widest by {1:0.##} mm.",
                closure.RingsClosed,
                closure.LargestGap_mm);
    }

    /// <summary>
    /// Offers every ring group the selected candidate raises, and re-declares the offer whenever one is answered.
    /// </summary>
    private void OfferRings(ImportCandidate? candidate)
    {
        // Handing the new container to the serial disposable disposes the previous candidate's
        // groups and their Answered subscriptions. An answer left on a dropped group can then no
        // longer redeclare the old candidate.
        var closed = new CompositeDisposable();
        _ringRows.Disposable = closed;

        RingGroups.Clear();

        if (candidate is not null)
            foreach (var group in RingGroup.For(candidate))
            {
                RingGroups.Add(group);

                group.DisposeWith(closed);
                group.Answered
                     .Subscribe(_ => Redeclare(candidate))
                     .DisposeWith(closed);
            }

        // This runs even when there are no groups, so Offer, UnansweredGroup and
        // UnstatedStrandSizes always follow the newly selected candidate. A null candidate gives a
        // null offer and so no preview.
        Redeclare(candidate);
    }

    private void Redeclare(ImportCandidate? candidate)
    {
        Offer = candidate is null
            ? null
            : new(candidate,
                RingGroups.SelectMany(g => g.Declared).ToImmutableArray(),
                RingGroups.SelectMany(g => g.DeclaredMarks).ToImmutableArray());

        // Only the first unanswered group's message is kept. Any non-null message blocks
        // CanImport.
        UnansweredGroup = RingGroups.FirstOrDefault(g => !g.IsAnswered)?.UnansweredMessage;

        var unstated = RingGroups.SelectMany(g => g.UnstatedStrandSizes).ToList();

        // Unstated strand sizes are listed one per line. They are reported but take no part in
        // CanImport.
        UnstatedStrandSizes = unstated.Count is 0 ? null : string.Join("\n", unstated);
    }
}
