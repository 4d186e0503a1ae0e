/*
 * Builds the state of a dialog that lists saved strand configurations, plus at most one brought-in
 * configuration, each measured against the host's current section. The host's section and the
 * library's patterns feed ReadTheLibrary, which rebuilds Rows, restores or falls back on the
 * choice and recomputes the table flags, then calls ReadTheChoice to fill the preview, notes and
 * import enablement from the chosen row's fit. Paste, ImportFile and ReadDrawing store a row
 * source through Bring, and _chooseAfterSave carries an id across a rebuild so that row becomes
 * the choice. Import publishes the chosen fitting units on Imported and closes, while the save and
 * rename forms report back through their own streams.
 */
using System.IO;
using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The library of saved strand configurations. A configuration is chosen by name, previewed
/// against the current section with the strands it would put back and those it would refuse,
/// and put back into the strand table. Rows can also be brought in from pasted text, a file
/// or a drawing, and configurations can be exported.
/// </summary>
public sealed partial class StrandConfigurationsViewModel : ReactiveObject, IDisposable
{
    private readonly IStrandPatternHost _host;
    private readonly StrandPatternLibraryService _library;
    private readonly IFileDialogService _files;
    private readonly ISectionDrawingReader _drawings;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Subject behind Imported; it joins _subscriptions in the constructor, so it is disposed with
    /// the rest.
    /// </summary>
    private readonly Subject<StrandPatternSubset> _imported = new();
    private readonly StrandConfigurationToasts _toasts;
    /// <summary>
    /// Called only for saved rows in DeleteChosen; brought-in rows are discarded locally instead.
    /// </summary>
    private readonly Action<SavedStrandPattern> _delete;
    /// <summary>
    /// Holds the current drawing source together with its Changed subscription, so assigning null
    /// disposes both at once.
    /// </summary>
    private readonly SerialDisposable _drawingWatch = new();

    /// <summary>
    /// One-shot id that ReadTheLibrary reads and clears, taking precedence over the current choice,
    /// so a just-saved or just-brought row is selected after the rebuild.
    /// </summary>
    private Guid? _chooseAfterSave;
    /// <summary>
    /// Becomes the brought-in pattern's Id; Bring replaces it each time, so a new source never
    /// matches the previous choice's id.
    /// </summary>
    private Guid _incomingId = Guid.NewGuid();
    /// <summary>
    /// The brought-in source as a function of the section, so a drawing can be placed against
    /// whichever section is current, plus its display name; null when nothing is brought in.
    /// </summary>
    private (Func<StrandPatternSection, StrandRowsText> Rows, string Name)? _incoming;
    /// <summary>
    /// The last rows IncomingRow read, kept so ReadTheChoice can order notes by their source rows.
    /// </summary>
    private StrandRowsText? _incomingRows;

    [Reactive] private bool _isOpen;

    [Reactive] private bool _isSaving;

    [Reactive] private bool _isRenaming;

    /// <summary>
    /// The brought-in row first when there is one, then the saved configurations.
    /// </summary>
    [Reactive] private IReadOnlyList<StrandConfigurationRow> _rows = [];

    [Reactive] private StrandConfigurationRow? _chosen;

    [Reactive] private GeometryState? _sectionGeometry;

    [Reactive] private IReadOnlyList<StrandDisplayData> _previewStrands = [];

    [Reactive] private IReadOnlyList<BarDisplayData> _previewRefused = [];
    [Reactive] private IReadOnlyList<StrandConfigurationNote> _notes = [];
    [Reactive] private string _importLabel = StrandConfigurationCopy.Apply(0);
    [Reactive] private string? _fitLine;
    [Reactive] private string? _wholeRefusal;
    [Reactive] private bool _canImport;
    /// <summary>
    /// True only when the table already has strands; Import ignores AddsBeside otherwise.
    /// </summary>
    [Reactive] private bool _placementIsOffered;
    [Reactive] private string _replaceOption = "";
    [Reactive] private bool _addsBeside;
    [Reactive] private string _tableLine = "";
    /// <summary>
    /// Backs WhenCanSaveTheTable, so StartSave is disabled until ReadTheLibrary finds a prestressed
    /// section with strands.
    /// </summary>
    [Reactive] private bool _canSaveTheTable;
    [Reactive] private bool _chosenIsSaved;
    [Reactive] private string _deleteLabel = "Delete";
    /// <summary>
    /// Set only while a drawing is the brought-in source; ForgetTheIncoming clears it.
    /// </summary>
    [Reactive] private StrandDrawingSource? _drawing;
    [Reactive] private bool _drawingIsShown;
    [Reactive] private string? _drawingAlignment;

    /// <param name="mainScheduler">
    /// What the library's stream and the choice's changes are delivered on, the window's own
    /// context in production, so the lists and the preview the view binds are touched only there.
    /// </param>
    public StrandConfigurationsViewModel(
        IStrandPatternHost host,
        StrandPatternLibraryService library,
        SaveStrandPatternViewModel save,
        RenameStrandPatternViewModel rename,
        IFileDialogService files,
        ISectionDrawingReader drawings,
        StrandConfigurationToasts toasts,
        Action<SavedStrandPattern> delete,
        IScheduler mainScheduler)
    {
        // Every dependency is required; a missing one fails construction before any subscription
        // is made.
        _host = host ?? throw new ArgumentNullException(nameof(host));
        _library = library ?? throw new ArgumentNullException(nameof(library));
        SavePattern = save ?? throw new ArgumentNullException(nameof(save));
        RenamePattern = rename ?? throw new ArgumentNullException(nameof(rename));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _drawings = drawings ?? throw new ArgumentNullException(nameof(drawings));
        _toasts = toasts ?? throw new ArgumentNullException(nameof(toasts));
        _delete = delete ?? throw new ArgumentNullException(nameof(delete));
        ArgumentNullException.ThrowIfNull(mainScheduler);

        // Disposing the view model thereby also releases the subject and any drawing still held.
        _subscriptions.Add(_imported);
        _subscriptions.Add(_drawingWatch);
        // CombineLatest waits until both streams have produced a value, then any change to either
        // rebuilds the list with the latest of both.
        host.Section
            .CombineLatest(library.Patterns, (section, patterns) => (section, patterns))
            .ObserveOn(mainScheduler)
            .Subscribe(next => ReadTheLibrary(next.section, next.patterns))
            .DisposeWith(_subscriptions);

        // WhenAnyValue also emits the current values at subscription, so ReadTheChoice runs once
        // at construction and again whenever the choice, the saving mode or the placement toggle
        // changes.
        this.WhenAnyValue(x => x.Chosen, x => x.IsSaving, x => x.AddsBeside)
            .Subscribe(_ => ReadTheChoice())
            .DisposeWith(_subscriptions);

        save.Saved
            .ObserveOn(mainScheduler)
            .Subscribe(saved =>
            {
                IsSaving = false;
                // Set as well as chosen directly: if the saved row is not yet in Rows, ChooseById
                // does nothing and the next library rebuild picks the id up instead.
                _chooseAfterSave = saved.Id;
                ChooseById(saved.Id);
            })
            .DisposeWith(_subscriptions);

        // Leaves the rename form and reselects the renamed row, which stays unchanged if its id is
        // not in Rows.
        rename.Renamed
            .ObserveOn(mainScheduler)
            .Subscribe(id => { IsRenaming = false; ChooseById(id); })
            .DisposeWith(_subscriptions);
    }

    /// <summary>The configurations put back into the current section, as the picker's subset.</summary>
    public IObservable<StrandPatternSubset> Imported => _imported;

    /// <summary>Naming and saving the solved table, its own form rather than a child of this one.</summary>
    public SaveStrandPatternViewModel SavePattern { get; }

    /// <summary>Renaming the chosen configuration, its own form rather than a child of this one.</summary>
    public RenameStrandPatternViewModel RenamePattern { get; }

    /// <summary>The toasts shown over this dialog.</summary>
    public IToastService DialogToasts => _toasts.Dialog;

    /// <summary>
    /// Computed from Rows, so ReadTheLibrary raises its change by hand after each rebuild.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0;

    /// <summary>The label of the placement that adds the configuration beside the table's strands.</summary>
    public string AddBesideOption => "Add beside the strands in the table";

    /// <summary>
    /// Resets the modes and drops any brought-in rows so the dialog opens on the saved list alone.
    /// </summary>
    [ReactiveCommand]
    private void Open()
    {
        IsSaving = false;
        IsRenaming = false;
        AddsBeside = false;
        ForgetTheIncoming();
        _toasts.OverTheDialog = true;
        ReadTheLibrary(_host.CurrentSection, _library.Current);
        // Needed because IsOpen is still false during the read above, so ReadTheLibrary did not
        // fall back to the first row itself.
        if (Chosen is null && Rows.Count > 0)
        {
            Chosen = Rows[0];
        }

        IsOpen = true;
    }

    /// <summary>
    /// Cancels whichever subform is open so it resets, then drops brought-in rows, rebuilding the
    /// list only if there were any.
    /// </summary>
    [ReactiveCommand]
    private void Close()
    {
        if (IsSaving)
        {
            SavePattern.CancelCommand.Execute().Subscribe();
        }

        if (IsRenaming)
        {
            RenamePattern.CancelCommand.Execute().Subscribe();
        }

        IsSaving = false;
        IsRenaming = false;
        _toasts.OverTheDialog = false;
        IsOpen = false;
        Forget();
    }

    /// <summary>The choice's whole fit rule, read once for both the button's enablement and the command's <c>CanExecute</c>.</summary>
    private IObservable<bool> WhenCanImport => this.WhenAnyValue(x => x.CanImport);

    /// <summary>
    /// Guards again on the chosen row, returning without publishing when nothing is chosen or no
    /// strand fits.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenCanImport))]
    private void Import()
    {
        StrandConfigurationRow? chosen = Chosen;
        if (chosen is null || chosen.Fit.FittingUnits.IsEmpty)
        {
            return;
        }

        // Add needs both an offered placement and the toggle; with an empty table the result is
        // Replace even when AddsBeside is true.
        var placement = PlacementIsOffered && AddsBeside
            ? StrandPatternPlacement.Add
            : StrandPatternPlacement.Replace;
        // Toasts go back off the dialog before the subset is published, since the dialog closes
        // right after.
        _toasts.OverTheDialog = false;
        _imported.OnNext(new StrandPatternSubset(
            chosen.Pattern,
            chosen.Fit.FittingUnits,
            placement,
            new StrandPatternAnchor.SavedHeights()));
        IsOpen = false;
        Forget();
    }

    /// <summary>
    /// Without a brought-in source the list is unchanged, so the rebuild is skipped.
    /// </summary>
    private void Forget()
    {
        if (_incoming is null)
        {
            return;
        }

        ForgetTheIncoming();
        ReadTheLibrary(_host.CurrentSection, _library.Current);
    }

    /// <summary>
    /// Clears the source without rebuilding Rows; callers that need the list updated call
    /// ReadTheLibrary afterwards.
    /// </summary>
    private void ForgetTheIncoming()
    {
        _incoming = null;
        _incomingRows = null;
        _drawingWatch.Disposable = null;
        Drawing = null;
    }

    /// <summary>Saving needs a prestressed section with strands in its table.</summary>
    private IObservable<bool> WhenCanSaveTheTable => this.WhenAnyValue(x => x.CanSaveTheTable);

    [ReactiveCommand(CanExecute = nameof(WhenCanSaveTheTable))]
    private void StartSave()
    {
        // The null check keeps the command harmless if the section has gone since CanSaveTheTable
        // was computed.
        StrandPatternSection? section = _host.CurrentSection;
        if (section is null)
        {
            return;
        }

        IsRenaming = false;
        SavePattern.Open(section.Prestressing.Layout, section.Geometry, section.PublishedCitation);
        // Setting IsSaving makes ReadTheChoice preview the table's own strands in place of the
        // chosen configuration.
        IsSaving = true;
    }

    [ReactiveCommand]
    private void BackToChoose()
    {
        // Cancels the save form and returns the view to the list.
        SavePattern.CancelCommand.Execute().Subscribe();
        IsSaving = false;
    }

    [ReactiveCommand]
    private void StartRename()
    {
        StrandConfigurationRow? chosen = Chosen;
        // Only saved configurations can be renamed; a brought-in row leaves the command doing
        // nothing.
        if (chosen is not { IsSaved: true })
        {
            return;
        }

        RenamePattern.Open(chosen.Pattern);
        IsRenaming = true;
    }

    [ReactiveCommand]
    private void CancelRename()
    {
        // Cancels the rename form and returns the view to the list.
        RenamePattern.CancelCommand.Execute().Subscribe();
        IsRenaming = false;
    }

    /// <summary>
    /// A saved configuration goes through the host's confirmation like any other delete. A
    /// brought-in one is merely held, so it goes straight and the library is read again.
    /// </summary>
    [ReactiveCommand]
    private void DeleteChosen()
    {
        StrandConfigurationRow? chosen = Chosen;
        if (chosen is null)
        {
            return;
        }

        IsRenaming = false;
        // A brought-in row is dropped and the list rebuilt; with Chosen cleared, the rebuild falls
        // back to the first row while the dialog is open.
        if (!chosen.IsSaved)
        {
            ForgetTheIncoming();
            Chosen = null;
            ReadTheLibrary(_host.CurrentSection, _library.Current);
            return;
        }

        // For a saved row the list is not rebuilt here.
        _delete(chosen.Pattern);
    }

    [ReactiveCommand]
    private void Paste(string? text)
    {
        // Null text parses as an empty string; blank input leaves any current brought-in source in
        // place.
        StrandRowsText rows = StrandRowsText.Parse(text ?? "");
        if (rows.IsBlank)
        {
            _toasts.Show(
                "The clipboard holds no strand rows. Copy the two position columns in Excel, then paste again.",
                ToastType.Warning);
            return;
        }

        ForgetTheIncoming();
        // Pasted rows are fixed text, so the function ignores the section it is given.
        Bring(_ => rows, "Pasted rows");
    }

    [ReactiveCommand]
    private void ImportFile()
    {
        // The chosen extension decides the path: .aslib is imported into the library, any other
        // file is parsed as strand rows.
        string? path = _files.ShowOpenDialog(
            "Strand configurations (*.aslib, *.csv, *.txt)|*.aslib;*.csv;*.txt|ZalroNo library (*.aslib)|*.aslib|CSV (*.csv)|*.csv",
            "Import strand configurations");
        if (path is null)
        {
            return;
        }

        string fileName = Path.GetFileName(path);
        // The extension test ignores case, so "A.ASLIB" also takes the library path.
        if (string.Equals(Path.GetExtension(path), ".aslib", StringComparison.OrdinalIgnoreCase))
        {
            (string message, ToastType type) = StrandPatternImportReport.Describe(_library.Import(path));
            _toasts.Show(message, type);
            return;
        }

        string text;
        try
        {
            // FileShare.ReadWrite lets the read proceed while another process has the file open
            // for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            text = reader.ReadToEnd();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(ex, "The strand rows at {Path} could not be read", path);
            _toasts.Show(StrandConfigurationCopy.FileNotRead(fileName), ToastType.Warning);
            return;
        }

        // A readable file with no strand rows is reported and leaves any current brought-in source
        // in place.
        StrandRowsText rows = StrandRowsText.Parse(text);
        if (rows.IsBlank)
        {
            _toasts.Show(StrandConfigurationCopy.NoRowsRead(fileName), ToastType.Warning);
            return;
        }

        ForgetTheIncoming();
        // The row's name is the file name without its extension, so "piles.csv" becomes "piles".
        Bring(_ => rows, Path.GetFileNameWithoutExtension(path));
    }

    [ReactiveCommand]
    private void ReadDrawing()
    {
        string? path = _files.ShowOpenDialog(
            "CAD drawings (*.dwg;*.dxf)|*.dwg;*.dxf|AutoCAD drawing (*.dwg)|*.dwg|Drawing exchange (*.dxf)|*.dxf|All files (*.*)|*.*",
            "Read strands from a drawing");
        if (path is null)
        {
            return;
        }

        // One diameter for the whole reading, the section's own strand diameter.
        var source = new StrandDrawingSource(
            _drawings,
            path,
            _host.CurrentSection?.StrandDiameter_mm ?? 15.7);
        // A failed or empty reading is disposed right away, since nothing else will own it.
        if (source.Problem is { } problem)
        {
            source.Dispose();
            _toasts.Show(StrandConfigurationCopy.DrawingNotRead(source.FileName, problem), ToastType.Warning);
            return;
        }

        if (source.HoldsNoCircles)
        {
            source.Dispose();
            _toasts.Show(StrandConfigurationCopy.NoCircles(source.FileName), ToastType.Warning);
            return;
        }

        ForgetTheIncoming();
        // The composite owns the source, so clearing _drawingWatch disposes the drawing and its
        // subscription together.
        var subscriptions = new CompositeDisposable(source);

        // When the drawing's placement changes, the incoming row is read again and stays chosen.
        source.Changed
            .Subscribe(_ =>
            {
                _chooseAfterSave = _incomingId;
                ReadTheLibrary(_host.CurrentSection, _library.Current);
            })
            .DisposeWith(subscriptions);
        _drawingWatch.Disposable = subscriptions;

        Drawing = source;
        // Passing source.Place means the rows are placed again on every rebuild against the
        // section current at that time.
        Bring(source.Place, source.Name);
    }

    /// <summary>
    /// Any extension other than .csv writes the whole library; .csv writes only the chosen
    /// configuration.
    /// </summary>
    [ReactiveCommand]
    private void ExportFile()
    {
        string? path = _files.ShowSaveDialog(
            "ZalroNo library, every saved configuration (*.aslib)|*.aslib|CSV, the chosen configuration (*.csv)|*.csv",
            "Export strand configurations",
            "strand-configurations.aslib");
        if (path is null)
        {
            return;
        }

        string fileName = Path.GetFileName(path);
        if (!string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase))
        {
            // An empty library is refused before writing, so no empty file is produced.
            if (_library.EntryCount == 0)
            {
                _toasts.Show(
                    "There is no saved configuration to write. Save one first, or choose CSV to write the one shown.",
                    ToastType.Warning);
                return;
            }

            // The count is read before Export so the success message reports the entries written,
            // for example three saved configurations give a message for three.
            int entryCount = _library.EntryCount;
            bool saved = _library.Export(path);
            _toasts.Show(
                saved
                    ? SectionPickerCopy.StrandPatternsExported(entryCount)
                    : "Your strand configurations could not be written to the file.",
                saved ? ToastType.Success : ToastType.Warning);
            return;
        }

        StrandConfigurationRow? chosen = Chosen;
        if (chosen is null)
        {
            _toasts.Show("Choose a configuration in the list first, then export it to a CSV.", ToastType.Warning);
            return;
        }

        // Slab layers and tendons of several strands are more than one row apiece, so the CSV
        // cannot carry such a configuration and the library is the file for it.
        string? text = StrandRowsText.Csv(chosen.Pattern.Layout, SpreadsheetCulture.Current);
        if (text is null)
        {
            _toasts.Show(
                "A CSV holds one strand per row, and this configuration has slab layers or tendons of several strands. Export it as an .aslib file instead.",
                ToastType.Warning);
            return;
        }

        try
        {
            // The text is written as UTF-8 with a byte order mark.
            File.WriteAllText(path, text, new System.Text.UTF8Encoding(true));
            _toasts.Show(StrandConfigurationCopy.CsvWritten(chosen.Name, chosen.Fit.Total, fileName), ToastType.Success);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(ex, "The strand configuration could not be written to {Path}", path);
            _toasts.Show(StrandConfigurationCopy.CsvNotWritten(fileName), ToastType.Warning);
        }
    }

    /// <summary>
    /// Each call clears the modes, takes a fresh id and marks it for choosing, so the rebuild
    /// selects the new row.
    /// </summary>
    private void Bring(Func<StrandPatternSection, StrandRowsText> rows, string name)
    {
        IsSaving = false;
        IsRenaming = false;
        _incoming = (rows, name);
        _incomingId = Guid.NewGuid();
        _chooseAfterSave = _incomingId;
        ReadTheLibrary(_host.CurrentSection, _library.Current);
    }

    /// <summary>
    /// The brought-in rows, read against the host's section, wrapped back up as a row.
    /// Before a section is open there is nothing to read them into, and the row is held until
    /// one is.
    /// </summary>
    private StrandConfigurationRow? IncomingRow(StrandPatternSection section)
    {
        // Deconstructs the held source; with nothing brought in there is no incoming row.
        if (_incoming is not var (rows, name))
        {
            return null;
        }

        // Read against the given section on every rebuild, then kept for ReadTheChoice's note
        // ordering.
        StrandRowsText read = rows(section);
        _incomingRows = read;
        var pattern = new SavedStrandPattern
        {
            Id = _incomingId,
            Name = name,
            SavedFromSection = StrandPatternBand.SectionDesignation(section.Geometry),
            SavedFromSectionHeight_mm = section.Geometry.OverallHeight > 0 ? section.Geometry.OverallHeight : null,
            SavedOn = DateOnly.FromDateTime(DateTime.Today),
            Layout = read.Layout(section.StrandDiameter_mm, section.Prestressing.DefaultInitialStress_MPa),
        };
        StrandConfigurationFit fit = StrandConfigurationFit.Of(pattern, section);

        // Each strand takes the label of the row it was read from.
        if (fit.Strands.Length == read.Read.Length)
        {
            fit = fit with
            {
                Strands = fit.Strands
                    .Select((s, i) => s with { Name = read.Read[i].Label })
                    .ToImmutableArray(),
            };
        }

        // The source carries the unread rows, which ReadTheChoice merges into the notes.
        return new StrandConfigurationRow(
            pattern,
            fit,
            section.Geometry,
            new StrandConfigurationSource.Incoming(read.Unread, read.AreCircles));
    }

    /// <summary>
    /// Without a section the list is empty and the brought-in rows are not read, but they stay held
    /// until a section arrives.
    /// </summary>
    private void ReadTheLibrary(StrandPatternSection? section, IReadOnlyList<SavedStrandPattern> patterns)
    {
        // The one-shot id wins over the current choice, so after a save of id X, X is chosen even
        // if another row was selected.
        Guid? chosenId = _chooseAfterSave ?? Chosen?.Id;
        _chooseAfterSave = null;
        SectionGeometry = section?.Geometry;
        Rows = section is null
            ? []
            :
            [
                .. new[] { IncomingRow(section) }.OfType<StrandConfigurationRow>(),
                .. patterns
                    .OrderByDescending(p => p.SavedOn)
                    .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Select(p => new StrandConfigurationRow(
                        p,
                        StrandConfigurationFit.Of(p, section),
                        section.Geometry,
                        new StrandConfigurationSource.Saved())),
            ];
        this.RaisePropertyChanged(nameof(IsEmpty));
        // When the chosen id is gone, the first row is taken only while the dialog is open;
        // closed, the choice becomes null.
        Chosen = Rows.FirstOrDefault(r => chosenId is { } id && r.Id == id)
                 ?? (IsOpen ? Rows.FirstOrDefault() : null);

        // Discrete strands count at least one per entry, so entries with StrandCount 0 and 3 give
        // 1 + 3 = 4; a smeared layout counts its layers, anything else 0.
        int discreteCount = section?.Prestressing.Layout is DiscreteStrands discrete
            ? discrete.Strands.Sum(s => Math.Max(1, s.StrandCount))
            : section?.Prestressing.Layout is SmearedSlabStrands smeared
                ? smeared.Layers.Count
                : 0;
        CanSaveTheTable = (section?.Prestressing.IsPrestressed ?? false) && discreteCount > 0;
        TableLine = section is null
            ? ""
            : CanSaveTheTable
                ? StrandConfigurationCopy.TableLine(discreteCount, StrandPatternBand.SectionDesignation(section.Geometry))
                : "Add strands to the table first.";

        PlacementIsOffered = discreteCount > 0;
        ReplaceOption = StrandConfigurationCopy.ReplaceOption(discreteCount);

        // Called directly because the display must follow the rebuilt fit even when Chosen raises
        // no change, such as null replaced by null.
        ReadTheChoice();
    }

    /// <summary>
    /// Does nothing when the id is not in Rows, leaving the current choice.
    /// </summary>
    private void ChooseById(Guid id)
    {
        StrandConfigurationRow? row = Rows.FirstOrDefault(r => r.Id == id);
        if (row is not null)
        {
            Chosen = row;
        }
    }

    /// <summary>
    /// Fills the chosen configuration's whole display: the footprints, and the copy drawn from
    /// its fit. While saving, the preview shows the table's own strands instead.
    /// </summary>
    private void ReadTheChoice()
    {
        ChosenIsSaved = Chosen?.IsSaved ?? false;
        // The drawing is shown only for the brought-in row, while a drawing is its source and no
        // save is under way.
        DrawingIsShown = Drawing is not null && Chosen is { IsSaved: false } && !IsSaving;
        DrawingAlignment = DrawingIsShown ? Drawing!.Alignment : null;
        DeleteLabel = Chosen is { IsSaved: false } ? "Discard" : "Delete";
        if (IsSaving)
        {
            // Each strand's shown area is its strand area times its count, with at least one
            // strand per entry.
            PreviewStrands = _host.CurrentSection?.Prestressing.Layout is DiscreteStrands table
                ? table.Strands
                    .Select(s => new StrandDisplayData(s.X, s.Y, s.A_p_strand_mm2 * Math.Max(1, s.StrandCount)))
                    .ToArray()
                : [];
            PreviewRefused = [];
            FitLine = null;
            WholeRefusal = null;
            Notes = [];
            CanImport = false;
            return;
        }

        // With nothing chosen, the preview and notes are cleared and import is disabled.
        StrandConfigurationRow? chosen = Chosen;
        if (chosen is null)
        {
            PreviewStrands = [];
            PreviewRefused = [];
            FitLine = null;
            WholeRefusal = null;
            Notes = [];
            ImportLabel = StrandConfigurationCopy.Apply(0);
            CanImport = false;
            return;
        }

        PreviewStrands = chosen.Fit.Fitting;
        PreviewRefused = chosen.Fit.Refused;
        WholeRefusal = chosen.Fit.WholeRefusal;
        // The fit line appears only when the configuration is not refused as a whole and has
        // strands.
        FitLine = chosen.Fit.WholeRefusal is null && chosen.Fit.Total > 0
            ? StrandConfigurationCopy.FitLine(chosen.Fit.FitCount, chosen.Fit.Total)
            : null;

        // Each note is ordered by the row it was read from, so refused strands and unread rows
        // appear in the order of the source.
        var sheetRow = chosen.IsSaved || _incomingRows is null
            || _incomingRows.Read.Length != chosen.Fit.Strands.Length
            ? Enumerable.Range(0, chosen.Fit.Strands.Length).ToArray()
            : _incomingRows.Read.Select(r => r.Row).ToArray();

        // Only refused strands become notes; unread rows join with an empty position before all
        // are sorted by row.
        Notes = chosen.Fit.Strands
            .Select((strand, i) => (strand, row: sheetRow[i]))
            .Where(t => !t.strand.Fits)
            .Select(t => (t.row, note: new StrandConfigurationNote(t.strand.Name, t.strand.Where, t.strand.Refusal)))
            .Concat(chosen.Unread.Select(u => (row: u.Row, note: new StrandConfigurationNote(u.Label, "", u.Reason))))
            .OrderBy(t => t.row)
            .Select(t => t.note)
            .ToArray();

        ImportLabel = StrandConfigurationCopy.Apply(chosen.Fit.FitCount);
        // Import is enabled only when at least one strand fits.
        CanImport = chosen.Fit.FitCount > 0;
    }

    /// <summary>
    /// Releases the stream subscriptions, the subject and any drawing still held.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
