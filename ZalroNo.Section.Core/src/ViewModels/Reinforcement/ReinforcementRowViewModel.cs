using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// One row of the rebar grid. Its own <see cref="BehaviorSubject{T}"/> source holds the row's layout, and
/// a <see cref="RowContext"/> holds the section dimensions so derived values follow live resizes.
/// Every edit is forwarded to the owning rows view model, which writes the model and pushes the row back.
/// </summary>
public partial class ReinforcementRowViewModel : ReactiveObject, IDisposable
{
    private readonly BehaviorSubject<BarRowDisplayGroup> _source;
    private readonly ReinforcementRowsViewModel _owner;
    private RowContext _ctx;
    private readonly CompositeDisposable _subscriptions = new();

    public Guid RowId => _source.Value.RowId;
    public ImmutableList<Guid> BarIds { get; private set; }

    public double Y
    {
        get => _source.Value.Y;
        // Setters only forward the edit. Getters keep the old value until the owner calls
        // UpdateFrom.
        set => _owner.EditRowY(RowId, value);
    }

    public int BarCount
    {
        get => _source.Value.Bars.Count;
        set => _owner.EditRowBarCount(RowId, value);
    }

    public double Spacing
    {
        get => CalculateSpacingFromBars(_source.Value.Bars, _ctx.Width, _ctx.SideCover);
        set => _owner.EditRowSpacing(RowId, value);
    }

    // Clear distance from the bar to the nearer face of the section; setting it moves the row so that
    // the same face gets the new cover.
    public double Cover
    {
        // Example: height 500, Y 460, diameter 20 gives min(450, 30) = 30.
        get => Math.Min(Y - Diameter / 2.0,
                        SectionHeight - Y - Diameter / 2.0);
        set
        {
            if (SectionHeight <= 0 || value < 0) return; // bounds are the controls' job

            double up = Y - Diameter / 2.0;
            double down = SectionHeight - Y - Diameter / 2.0;
            // Moves relative to whichever face is nearer, and a tie goes to the top face. Example:
            // height 500, diameter 20, Y 40 gives up 30 and down 450; a cover of 25 then sets Y to
            // 35.
            double y = up <= down ? value + Diameter / 2.0
                                  : SectionHeight - value - Diameter / 2.0;
            _owner.EditRowY(RowId, y);
        }
    }

    /// <summary>
    /// Assumes the row holds at least one bar.
    /// </summary>
    public double Diameter => _source.Value.Bars[0].Diameter;

    public bool HasDiameterVariation
    {
        get
        {
            var bars = _source.Value.Bars;
            double first = bars[0].Diameter;
            // Diameters within 0.001 of the first bar count as equal.
            return bars.Any(b => Math.Abs(b.Diameter - first) > 0.001);
        }
    }

    public string DiameterText
    {
        get => HasDiameterVariation ? "<varies>" : DisplayFormat.AsBarDiameter(Diameter, null);
        set
        {
            if (BarDiameterChoices.TryParse(value, out var diameter))
            {
                _owner.EditRowDiameter(RowId, diameter);
                return;
            }
            // On an unparseable entry no edit is sent, and the raise makes the bound field show
            // the current text again.
            this.RaisePropertyChanged(nameof(DiameterText));
        }
    }

    // Section height must be tracked explicitly so Cover recomputes when it changes.
    public double SectionHeight => _ctx.Height;

    [Reactive] private string _validationError = "";
    [Reactive] private bool _hasValidationError;
    [Reactive] private string _seatNote;

    [ObservableAsProperty] private string _notation = "";
    [ObservableAsProperty] private double _area;
    [ObservableAsProperty] private double _weight;

    // Smallest change in a value that counts as a change when re-raising after an update.
    private const double ValueTolerance = 0.0001;

    private readonly ObservableAsPropertyHelper<string> _notationHelper;
    private readonly ObservableAsPropertyHelper<double> _areaHelper;
    private readonly ObservableAsPropertyHelper<double> _weightHelper;

    /// <summary>
    /// Creates a rebar row around <paramref name="group"/>: its derived properties — notation, area,
    /// weight — are one <c>Select</c> each over the row's values, measured against the section
    /// <paramref name="ctx"/>.
    /// </summary>
    public ReinforcementRowViewModel(
        BarRowDisplayGroup group,
        RowContext ctx,
        ReinforcementRowsViewModel owner)
    {
        _source = new BehaviorSubject<BarRowDisplayGroup>(group);
        _ctx = ctx;
        _owner = owner;
        BarIds = group.Bars.Select(b => b.Id).ToImmutableList();

        _notationHelper = this
            .WhenAnyValue(x => x.BarCount, x => x.Diameter, x => x.HasDiameterVariation)
            .Select(t => t.Item3 ? "<varies>" : $"{t.Item1}ø{t.Item2:F0}")
            .ToProperty(this, x => x.Notation)
            .DisposeWith(_subscriptions);

        // DiameterText is computed, so it is raised whenever its inputs change.

        this.WhenAnyValue(x => x.Diameter, x => x.HasDiameterVariation)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(DiameterText)))
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.Y, x => x.Diameter, x => x.SectionHeight)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Cover)))
            .DisposeWith(_subscriptions);

        // Raise only — these are derived.

        _areaHelper = this.WhenAnyValue(x => x.BarCount, x => x.Diameter)
            .Select(t => t.Item1 * ReinforcementBarCatalog.BarAreaMm2(t.Item2))
            .ToProperty(this, x => x.Area)
            .DisposeWith(_subscriptions);

        _weightHelper = this.WhenAnyValue(x => x.Area)
            .Select(a => a * 7850.0 / 1_000_000.0)
            .ToProperty(this, x => x.Weight)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Builds a row for an already-built <paramref name="group"/> and its <paramref name="ctx"/>.
    /// </summary>
    /// <param name="group">The bar row this view is bound over.</param>
    /// <param name="ctx">The section <c>Width × Height</c> and side cover the row's derived values measure against.</param>
    /// <param name="owner">The editing view this row reports every edit to.</param>
    /// <returns>A new row view bound to <paramref name="group"/> and <paramref name="ctx"/>.</returns>
    public static ReinforcementRowViewModel FromGroup(BarRowDisplayGroup group, RowContext ctx, ReinforcementRowsViewModel owner) =>
        new(group, ctx, owner);

    /// <summary>
    /// Refreshes this row's view from a model-driven change by re-pushing its source and raising
    /// <c>PropertyChanged</c> for the fields that actually moved.
    /// </summary>
    /// <param name="group">The recomputed bar row to mirror.</param>
    /// <param name="ctx">The recomputed section context to mirror.</param>
    public void UpdateFrom(BarRowDisplayGroup group, RowContext ctx)
    {
        var old = _source.Value;
        // Spacing reads the source and _ctx, so it must be captured before either is replaced.
        var oldSpacing = Spacing;
        var oldH = _ctx.Height;

        // WhenAnyValue does not observe the subject. The new values reach bindings only through
        // the raises below, which therefore run after both fields are swapped.
        _source.OnNext(group);
        _ctx = ctx;
        BarIds = group.Bars.Select(b => b.Id).ToImmutableList();

        // Each field raises only on its own actual change.
        if (Math.Abs(old.Y - group.Y) > ValueTolerance) this.RaisePropertyChanged(nameof(Y));
        if (old.Bars.Count != group.Bars.Count) this.RaisePropertyChanged(nameof(BarCount));
        if (Math.Abs(old.Bars[0].Diameter - group.Bars[0].Diameter) > ValueTolerance) this.RaisePropertyChanged(nameof(Diameter));
        if (Math.Abs(oldSpacing - Spacing) > ValueTolerance) this.RaisePropertyChanged(nameof(Spacing));
        if (Math.Abs(oldH - ctx.Height) > ValueTolerance) this.RaisePropertyChanged(nameof(SectionHeight));
        // No old value is kept for the variation flag, so it is raised on every update.
        this.RaisePropertyChanged(nameof(HasDiameterVariation));
    }

    /// <summary>Sets the row's validation message and flags the row invalid when it is non-empty.</summary>
    public void SetValidation(string error)
    {
        ValidationError = error;
        HasValidationError = error.Length > 0;
    }

    /// <summary>Refreshes one editable property's bound display after an edit was rejected.</summary>
    internal void NotifyEditRejected(string propertyName) => this.RaisePropertyChanged(propertyName);

    /// <summary>Builds the row's bars for the given layout, reusing the row's bar ids in order and minting
    /// new ones for any extra bars.</summary>
    public IReadOnlyList<ReinforcementBarState> ToBars(double y, int barCount, double diameter, double sectionWidth, double sideCover)
    {
        if (barCount <= 0)
        {
            return [];
        }

        // Kept ids are sorted ascending and handed out left to right, so the leftmost bar gets the
        // smallest id. When the count shrinks, the largest ids are dropped.
        var ids = BarIds.OrderBy(id => id).Take(barCount).ToImmutableList();
        var bars = new List<ReinforcementBarState>(barCount);
        var xPositions = CalculateBarXPositions(barCount, sectionWidth, sideCover, diameter);
        for (var i = 0; i < barCount; i++)
        {
            // Each extra bar gets a fresh random id ordered after the smallest kept id.
            var id = i < ids.Count ? ids[i] : NewIdAbove(ids[0]);
            bars.Add(new ReinforcementBarState
            {
                Id = id,
                X = xPositions[i],
                Y = y,
                Diameter = diameter
            });
        }
        return bars;
    }

    // A random id that orders after min.
    private static Guid NewIdAbove(Guid min)
    {
        // Reads both ids as 128-bit big-endian numbers so that a larger number is a later id in
        // Guid sort order.
        var floor = BinaryPrimitives.ReadUInt128BigEndian(min.ToByteArray(true));
        var random = BinaryPrimitives.ReadUInt128BigEndian(Guid.NewGuid().ToByteArray(true));
        Span<byte> bytes = stackalloc byte[16];
        // The result is floor + 1 plus a remainder below UInt128.MaxValue − floor, so it lands in
        // (floor, MaxValue]. Example: floor 10 gives a value from 11 up to MaxValue. This holds
        // only above the given id, not above the other ids in the row.
        BinaryPrimitives.WriteUInt128BigEndian(bytes, floor + UInt128.One + random % (UInt128.MaxValue - floor));
        return new Guid(bytes, true);
    }

    public static double CalculateSpacing(int barCount, double sectionWidth, double sideCover)
    {
        if (barCount <= 1) return 0;
        var availableWidth = sectionWidth - 2 * sideCover;
        // Example: width 300, cover 40, 4 bars gives 220 / 3 ≈ 73.3.
        return availableWidth / (barCount - 1);
    }

    public static int CalculateBarCountFromSpacing(double spacing, double sectionWidth, double sideCover)
    {
        // A non-positive spacing yields a single bar.
        if (spacing <= 0) return 1;
        var availableWidth = sectionWidth - 2 * sideCover;
        // Example: width 300, cover 40, spacing 70 gives 220 / 70 ≈ 3.14, rounded to 3, so 4 bars.
        // A negative width is clamped to 1 bar.
        var count = (int)Math.Round(availableWidth / spacing) + 1;
        return Math.Max(1, count);
    }

    // A row's horizontal pitch: the mean gap between neighbouring bars, ordered by X.
    private static double CalculateSpacingFromBars(IReadOnlyList<ReinforcementBarState> bars, double sectionWidth, double sideCover)
    {
        if (bars.Count <= 1) return 0;
        var sorted = bars.OrderBy(b => b.X).ToList();
        double total = 0;
        for (var i = 1; i < sorted.Count; i++)
            total += sorted[i].X - sorted[i - 1].X;
        return total / (sorted.Count - 1);
    }

    private static IReadOnlyList<double> CalculateBarXPositions(int barCount, double sectionWidth, double sideCover, double diameter)
    {
        if (barCount <= 0) return [];
        var positions = new List<double>(barCount);

        // Edge bars sit a bar-radius inside the side cover.
        var left = sideCover + diameter / 2.0;
        var right = sectionWidth - sideCover - diameter / 2.0;

        if (barCount == 1)
        {
            // A lone bar is centred, and cover and diameter are ignored.
            positions.Add(sectionWidth / 2.0);
        }
        else
        {
            var totalSpacing = right - left;
            // Example: width 300, cover 40, diameter 20 gives left 50 and right 250; 3 bars then
            // sit at 50, 150 and 250.
            var spacing = totalSpacing / (barCount - 1);
            for (var i = 0; i < barCount; i++)
            {
                positions.Add(left + i * spacing);
            }
        }
        return positions;
    }

    /// <summary>
    /// A fixed culture keeps the Z value's decimal separator independent of the user's locale.
    /// </summary>
    public override string ToString() => $"{Notation}, Z {Y.ToString("F1", DisplayDecimals.TextCulture)}";

    public void Dispose() => _subscriptions.Dispose();

    /// <summary>The section width, height and side cover a row's derived values measure against.</summary>
    public readonly record struct RowContext(double Width, double Height, double SideCover);
}
