using System.IO;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static ZalroNo.Section.Core.ViewModels.Geometry.Import.DrawingRead;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// One drawing of strand circles, and the layers it offers. Each circle's
/// hole size is named by the label on or beside it; one that names none is
/// sized as <see cref="UnsizedAs"/> while <see cref="ReadsUnsized"/>.
/// </summary>
public sealed partial class StrandDrawingSource : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();
    private readonly SerialDisposable _layerWatch = new();
    private readonly ISectionDrawingReader _reader;
    private readonly string _path;
    private readonly Subject<Unit> _changed = new();

    private StrandDrawing? _drawing;
    private bool _offeringOutlines;

    [Reactive]
    private ImportUnitChoice _chosenUnit = ImportUnitChoice.TheDrawingsOwn;

    /// <summary>True when the drawing states no unit and one must be chosen.</summary>
    [Reactive]
    private bool _needsAUnit;

    [Reactive]
    private string _unitNote = "";

    /// <summary>Why the drawing could not be read at all; null otherwise.</summary>
    [Reactive]
    private string? _problem;

    /// <summary>Where the circles lie, as the placement reports it.</summary>
    [Reactive]
    private string? _alignment;

    /// <summary>What becomes of circles given no size of their own.</summary>
    [Reactive]
    private string? _unsizedNote;

    /// <summary>True while unlabelled circles are read as <see cref="UnsizedAs"/>.</summary>
    [Reactive]
    private bool _readsUnsized;

    /// <summary>The size an unlabelled circle is drawn as while <see cref="ReadsUnsized"/>.</summary>
    [Reactive]
    private StrandDrawingSize _unsizedAs;

    public ObservableCollection<ImportLayer> Layers { get; } = [];

    /// <summary>
    /// The outlines the circles may be taken from; empty while the drawing
    /// holds one outline or none.
    /// </summary>
    [Reactive]
    private IReadOnlyList<StrandDrawingOutline> _outlines = [];

    [Reactive]
    private StrandDrawingOutline? _pickedOutline;

    /// <summary>Asks for an outline to be picked; null when none need be.</summary>
    [Reactive]
    private string? _outlinesNote;

    /// <summary>True while more than one outline is offered.</summary>
    [Reactive]
    private bool _offersOutlines;

    /// <summary>Circles kept out because they lie in another outline, in none, or in one that does not close.</summary>
    [Reactive]
    private string? _otherOutlineNote;

    [Reactive]
    private string? _layersNote;

    /// <summary>
    /// False while no drawing is read. True only when a drawing was read and has no layers of
    /// circles.
    /// </summary>
    public bool HoldsNoCircles => _drawing?.Layers.IsEmpty == true;

    public StrandDrawingSource(ISectionDrawingReader reader, string path, double tableDiameter_mm)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        _path = path;
        // A table diameter with no catalog size within 0.05 mm is read as the nearest catalog
        // size.
        _unsizedAs = StrandDrawingSize.Of(tableDiameter_mm);
        FileName = Path.GetFileName(path);
        _subscriptions.Add(_layerWatch);
        _subscriptions.Add(_changed);
        Read();
        // Skip(1) because the constructor has already read once. A new unit re-reads the drawing
        // before Changed fires, so listeners see the new layers.
        this.WhenAnyValue(x => x.ChosenUnit).Skip(1).Subscribe(_ =>
        {
            Read();
            _changed.OnNext(Unit.Default);
        }).DisposeWith(_subscriptions);
        this.WhenAnyValue(x => x.UnsizedAs, x => x.ReadsUnsized).Skip(1).Subscribe(_ =>
            _changed.OnNext(Unit.Default)).DisposeWith(_subscriptions);

        // A pick of the outline is a change. Offering the outlines is not.
        this.WhenAnyValue(x => x.PickedOutline).Skip(1)
            .Where(_ => !_offeringOutlines)
            .Subscribe(_ => _changed.OnNext(Unit.Default))
            .DisposeWith(_subscriptions);
    }

    public string FileName { get; }

    public string Name => Path.GetFileNameWithoutExtension(_path);

    /// <summary>The unit choices, in order — see <see cref="ImportUnitChoice.All"/>.</summary>
    public IReadOnlyList<ImportUnitChoice> UnitChoices => ImportUnitChoice.All;

    /// <summary>The catalog's sizes, in order — what an unlabelled circle may be taken to be.</summary>
    public IReadOnlyList<StrandDrawingSize> Sizes => StrandDrawingSize.All;

    /// <summary>Fires when the circles this source offers change.</summary>
    public IObservable<Unit> Changed => _changed;

    /// <summary>Holes ready to be placed — the circles on the ticked layers, placed on <paramref name="section"/>.</summary>
    public StrandRowsText Place(StrandPatternSection section)
    {
        ArgumentNullException.ThrowIfNull(section);
        // With no drawing read, every note and offered outline is cleared, and no circles are
        // placed.
        if (_drawing is null)
        {
            Alignment = null;
            UnsizedNote = null;
            LayersNote = null;
            OfferOutlines([]);
            OtherOutlineNote = null;
            return StrandRowsText.FromCircles([]);
        }
        var layers = Layers.Where(l => l.IsIncluded).Select(l => l.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // With ReadsUnsized off, no diameter is passed and unlabelled circles get no size.
        var placement = _drawing.Place(layers, PickedOutline?.Region, section.Geometry, ReadsUnsized ? UnsizedAs.Diameter_mm : null);
        OfferOutlines(placement.Outlines);
        Alignment = placement.Alignment;
        UnsizedNote = placement.Unsized.IsEmpty
            ? null
            : StrandConfigurationCopy.UnsizedCircles(
                [.. placement.Unsized.Select(u => (u.Measured_mm, u.Circles,
                    u.Match is StrandSizeMatch.Between b ? (Smaller: b.Smaller_mm, Larger: b.Larger_mm) : ((double, double)?)null))],
                ReadsUnsized ? UnsizedAs.Diameter_mm : null);
        LayersNote = layers.Count == 0 ? "Tick the layer that holds the strands." : null;
        // Empty strings stand for counts of zero and are dropped, so only nonzero counts reach the
        // note.
        var kept = new[]
        {
            placement.InAnotherOutline > 0 ? StrandConfigurationCopy.InAnotherOutline(placement.InAnotherOutline) : "",
            placement.InNoOutline > 0 ? StrandConfigurationCopy.InNoOutline(placement.InNoOutline) : "",
            placement.InAnOutlineThatDoesNotClose > 0 ? StrandConfigurationCopy.InAnOutlineThatDoesNotClose(placement.InAnOutlineThatDoesNotClose) : ""
        }.Where(s => s.Length > 0).ToArray();
        OtherOutlineNote = kept.Length > 0 ? string.Join(" ", kept) : null;
        return placement.Rows;
    }

    /// <summary>
    /// Offers the outlines that may be chosen between — none at all for
    /// one, which is the same as offering none.
    /// </summary>
    private void OfferOutlines(IReadOnlyList<StrandDrawingOutline> outlines)
    {
        // Placing the outlines sets PickedOutline. This flag keeps that from firing Changed, and
        // the finally block clears it even if offering throws.
        _offeringOutlines = true;
        try
        {
            // A single outline leaves nothing to choose, so it is offered as none.
            var offered = outlines.Count <= 1 ? [] : outlines;
            // Outlines keeps the same list when the offered outlines are equal, so a placement
            // that finds the same outlines raises no change notice.
            if (!offered.SequenceEqual(Outlines))
            {
                Outlines = offered;
            }
            OffersOutlines = offered.Count > 0;
            // A pick survives a new placement only while an offered outline has the same region.
            // Otherwise it becomes null and the note below asks for a pick.
            PickedOutline = offered.FirstOrDefault(o => o.Region == PickedOutline?.Region);
            OutlinesNote = offered.Count > 0 && PickedOutline is null
                ? StrandConfigurationCopy.ChooseAnOutline(offered.Count)
                : null;
        }
        finally
        {
            _offeringOutlines = false;
        }
    }

    private void Read()
    {
        // Every layer is read so that all of them can be offered for ticking.
        Of(_reader, _path, new CadLayerSelection.EveryLayer(), ChosenUnit).Switch(
            read =>
            {
                NeedsAUnit = false;
                UnitNote = read.UnitNote;
                Problem = null;

                _drawing = new StrandDrawing(read.Drawing, FileName);
                Offer(_drawing);
            },
            unstated =>
            {
                NeedsAUnit = true;
                UnitNote = unstated.UnitNote;
                Problem = null;

                // A drawing with no stated unit offers no layers until a unit is chosen.
                _drawing = null;
                Offer(null);
            },
            failed =>
            {
                NeedsAUnit = false;
                UnitNote = "";
                Problem = failed.Problem;

                _drawing = null;
                Offer(null);
            });
        // HoldsNoCircles is computed from _drawing, so its change is raised by hand after every
        // read.
        this.RaisePropertyChanged(nameof(HoldsNoCircles));
    }

    private void Offer(StrandDrawing? drawing)
    {
        // The ticked layer names are taken before Layers is cleared, so a re-read keeps the user's
        // ticks. If nothing was ticked, only the drawing's proposed layer is ticked.
        var included = Layers.Where(l => l.IsIncluded).Select(l => l.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Setting the serial disposable disposes the previous watch. This drops the subscriptions
        // on the layer items that are about to be cleared.
        var watch = new CompositeDisposable();
        _layerWatch.Disposable = watch;

        Layers.Clear();
        if (drawing is null)
        {
            return;
        }
        foreach (var layer in drawing.Layers)
        {
            var keep = included.Count > 0
                ? included.Contains(layer.Name)
                : string.Equals(layer.Name, drawing.ProposedLayer, StringComparison.OrdinalIgnoreCase);
            var item = new ImportLayer(layer.Name, keep) { Detail = StrandConfigurationCopy.Circles(layer.Circles) };
            // Skip(1) ignores the starting value. Only a tick the user changes fires Changed.
            item.WhenAnyValue(l => l.IsIncluded).Skip(1)
                .Subscribe(_ => _changed.OnNext(Unit.Default))
                .DisposeWith(watch);
            Layers.Add(item);
        }
    }

    public void Dispose() => _subscriptions.Dispose();
}
