using System.Collections.Immutable;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>One group of rings drawn on one layer, or one run of marks placed on one layer, that the person importing a
/// drawing is asked about: what the group stands for, and for bars and strands the sizes and properties that the drawing
/// itself cannot state.</summary>
public sealed class RingGroup : ReactiveObject, IDisposable
{
  /// <summary>
  /// Holds the expand command, every size row and every subscription on a size row, so that they
  /// are released together.
  /// </summary>
  readonly CompositeDisposable _sizes = [];
  readonly Subject<Unit> _answered = new();
  /// <summary>
  /// The answer of a group without rows, which is every group of marks. It also keeps the last
  /// value written through Declaration.
  /// </summary>
  RingDeclaration _declaration = RingDeclaration.Default;

  /// <summary>Set while <see cref="Declaration"/> writes every row's choice at once, so the group raises one notification
  /// for the whole write instead of one per row.</summary>
  bool _writingEveryRow;

  bool _isExpanded;

  /// <summary>
  /// Stays null until stated. A group of marks answered as bars is not answered until this is above
  /// zero.
  /// </summary>
  double? _barDiameter_mm;

  double? _initialStress_MPa = 1395;

  string _grade = "Y1860S";

  /// <summary>
  /// Only For creates groups. It always passes either rings with no marks or marks with no rings.
  /// </summary>
  RingGroup(string layer, string? block, ImmutableArray<CadBar> rings, ImmutableArray<CadPlacedSymbol> marks, PrintedDiameter? printed, CentreMarking centreMarking)
  {
    Layer = layer;
    CentreMarking = centreMarking;
    // Marks that sit at a circle's centre, or share a form with marks that do, start from a
    // different default answer than other groups.
    if(centreMarking != CentreMarking.None)
      _declaration = RingDeclaration.ForACentreMark;
    Block = block;
    Rings = rings;
    Marks = marks;
    // Each row calls RowRedeclared when its own answer changes.
    Rows = [..rings.Select(ring => new RingRow(ring, RowRedeclared))];
    // Sizes are ordered by ascending rounded diameter. Sizes must be set before StrandSizes, which
    // reads its length.
    Sizes = [..Rows.GroupBy(row => SizeKey(row.Ring)).OrderBy(size => size.Key).Select(size => new BarSizeRow(size.Key, [..size]))];
    // The printed diameter seeds a strand row only when the rings have a single size, because with
    // several sizes it cannot be tied to one of them.
    StrandSizes = rings.IsEmpty
      // A group without rings is asked once, as one row seeded from the printed diameter beside it, if any.
      ? ImmutableArray.Create(new StrandSizeRow(
        layer,
        measured_mm: null,
        ImmutableArray<RingRow>.Empty,
        marks.Length,
        Seeded(printed, measured_mm: null),
        restated: Restated))
      // Otherwise one row per measured ring size.
      : [..Rows.GroupBy(row => SizeKey(row.Ring)).OrderBy(size => size.Key).Select(size => new StrandSizeRow(
          layer,
          measured_mm: size.Key,
          [..size],
          marks: 0,
          Seeded(Sizes.Length is 1 ? printed : null, size.Key),
          restated: Restated))];
    // Runs before any subscription, so the strand rows know from the start whether they share the
    // view.
    RestrandSizes();
    // Evaluated once. This is enough because Rows never changes after construction.
    ToggleExpandCommand = ReactiveCommand.Create(() => { IsExpanded = !IsExpanded; }, Observable.Return(CanExpand));
    ToggleExpandCommand.DisposeWith(_sizes);
    // Whenever a size row takes or drops its snapped size, the group's answer is restated.
    foreach(var size in Sizes)
    {
      size.DisposeWith(_sizes);
      // WhenAnyValue emits the current value on subscribing. Skipping it keeps construction from
      // restating the answer.
      size.WhenAnyValue(s => s.Snapped).Skip(1).Subscribe(_ => Restated()).DisposeWith(_sizes);
    }
  }

  /// <summary>The layer every one of this group's rings or marks is drawn on.</summary>
  public string Layer { get; }

  /// <summary>Every ring of this group.</summary>
  public ImmutableArray<CadBar> Rings { get; }

  /// <summary>One row per ring, each with its own <see cref="RingRow.Declaration"/>.</summary>
  public ImmutableArray<RingRow> Rows { get; }

  /// <summary>The rows of this group grouped by their measured size.</summary>
  public ImmutableArray<BarSizeRow> Sizes { get; }

  /// <summary>The block the <see cref="Marks"/> are insertions of, or <c>null</c> for a group of rings.</summary>
  public string? Block { get; }

  /// <summary>The placed marks of this group.</summary>
  public ImmutableArray<CadPlacedSymbol> Marks { get; }

  /// <summary>Whether this group is asked about placed marks rather than drawn rings.</summary>
  public bool IsMarks => Block is not null;

  /// <summary>What kind of centre the marks of this group stand for, or <see cref="CentreMarking.None"/>.</summary>
  public CentreMarking CentreMarking { get; }

  /// <summary>The group's label: the layer, and the block for a group of marks.</summary>
  public string Title
    => IsMarks
    ? $"{Layer}, {Block}"
    : Layer;

  /// <summary>The question this group asks.</summary>
  public string Question
    => IsMarks
    ? RingDeclarationCopy.WhatTheMarksAre(Block!, Layer)
    : RingDeclarationCopy.WhatTheRingsAre(Layer);

  /// <summary>The note shown for a group of marks, depending on what kind of centre they mark.</summary>
  public string? MarksListedApartNote
    => IsMarks ? CentreMarking switch
    {
        CentreMarking.AtACircleCentre => RingDeclarationCopy.CentreMarksStartIgnored(Marks.Length),
        CentreMarking.AtNoCircleCentre => RingDeclarationCopy.StrayCentreMarksStartIgnored(Marks.Length),
        _ => RingDeclarationCopy.MarksDrawNoRing(Block!),
    } : null;

  /// <summary>Fires whenever the group's answer may have changed.</summary>
  public IObservable<Unit> Answered => _answered;

  /// <summary>A one-line summary of what this group holds.</summary>
  public string Summary
    => IsMarks
    ? CentreMarking switch
    {
        CentreMarking.AtACircleCentre => RingDeclarationCopy.CentreMarksSummary(Marks.Length),
        CentreMarking.AtNoCircleCentre => RingDeclarationCopy.StrayCentreMarksSummary(Marks.Length),
        _ => RingDeclarationCopy.MarksSummary(Marks.Length),
      }
    : string.Format(CultureInfo.InvariantCulture, "{0} ring{1}, {2}", Rings.Length, Rings.Length is 1 ? "" : "s", string.Join(", ", Sizes.Select(s => RingDeclarationCopy.Diameter(s.Measured_mm))));

  /// <summary>The answers this group offers.</summary>
  public IReadOnlyList<RingDeclaration> Choices
    => IsMarks ? RingDeclaration.ForMarks : RingDeclaration.All;

  /// <summary>The one answer shared by every row of this group, or <c>null</c> while the rows differ.
  /// <para>Writing it answers every row at once.</para></summary>
  public RingDeclaration Declaration
  {
    // Returns null while the rows differ, although the type is not nullable. A group without rows
    // answers with its stored value.
    get => IsMixed ? null! : Rows.Length is 0 ? _declaration : Rows[0].Declaration;
    set
    {
      // A null write is dropped, so the rows keep their answers.
      if(value is null) return;
      _declaration = value;
      // Each row's write calls RowRedeclared. The flag silences those calls, and the single call
      // below raises every notification once.
      _writingEveryRow = true;
      foreach(var row in Rows) row.Declaration = value;
      _writingEveryRow = false;
      RowRedeclared();
    }
  }

  /// <summary>Whether any two rows of this group answer differently.</summary>
  public bool IsMixed => Rows.Length > 1 && Rows.Any(row => row.Declaration != Rows[0].Declaration);

  /// <summary>What a group of differing rows says, naming every answer some row holds.</summary>
  public string MixedSummary
  {
    get
    {
      // Empty rather than null while every row agrees.
      if(!IsMixed) return "";
      // Rows are counted by display name, so declarations that share a label are counted together.
      // Labels follow the order of Choices, and labels no row holds are left out.
      return RingDeclarationCopy.Mixed(Choices.Select(arm => (Label: arm.DisplayName, Rings: Rows.Count(r => r.Declaration.DisplayName == arm.DisplayName)))
        .Where(part => part.Rings > 0));
    }
  }

  /// <summary>Whether the group is showing every ring of it to be answered ring by ring.</summary>
  public bool IsExpanded { get => _isExpanded; set { this.RaiseAndSetIfChanged(ref _isExpanded, value); this.RaisePropertyChanged(nameof(ExpandLabel)); } }

  /// <summary>Whether this group has more than one row to answer on its own.</summary>
  public bool CanExpand => Rows.Length > 1;

  /// <summary>What pressing <see cref="ToggleExpandCommand"/> does now.</summary>
  public string ExpandLabel => IsExpanded ? "Hide the rings" : "Answer ring by ring";

  /// <summary>Toggles <see cref="IsExpanded"/>.</summary>
  public ReactiveCommand<Unit, Unit> ToggleExpandCommand { get; }

  /// <summary>Whether this group of rings has any row answered as bars, so the per-size table is shown.</summary>
  public bool ShowsSizes => !IsMarks && AnyDeclared<RingDeclaration.Bars>();

  /// <summary>Whether this group of marks is answered as bars, so the bar size has to be stated.</summary>
  public bool ShowsBarSize => IsMarks && AnyDeclared<RingDeclaration.Bars>();

  /// <summary>The note shown above the per-size table while <see cref="ShowsSizes"/> holds.</summary>
  public string MeasuredNote
    => !ShowsSizes ? ""
      : "A traced circle is a run of straight edges, so it measures a little under the bar it draws. Snapping is offered within 5 %; the measured value is always kept until you take it.";

  /// <summary>The note shown above the bar size input while <see cref="ShowsBarSize"/> holds.</summary>
  public string BarSizeNote => ShowsBarSize
    ? "A mark draws no circle to measure, so the bar's size is yours to state; nothing is snapped to."
    : "";

  /// <summary>The stated bar diameter for a group of marks answered as bars.</summary>
  public double? BarDiameter_mm { get => _barDiameter_mm; set { this.RaiseAndSetIfChanged(ref _barDiameter_mm, value); Restated(); } }

  /// <summary>Whether this group is answered as strands.</summary>
  public bool IsStrands => AnyDeclared<RingDeclaration.Strands>();

  /// <summary>
  /// A group of marks has no rows, so it is judged by the group's stored answer.
  /// </summary>
  bool AnyDeclared<T>() where T : RingDeclaration
    => Rows.IsEmpty ? _declaration is T : Rows.Any(row => row.Declaration is T);

  /// <summary>One strand row per measured size, or a single row for a group without rings.</summary>
  public ImmutableArray<StrandSizeRow> StrandSizes { get; }

  /// <summary>A warning for every strand row that takes a size the catalogue cannot confirm.</summary>
  public IEnumerable<string> UnstatedStrandSizes
    => !IsStrands ? [] : StrandSizes.Where(size => size.TakesAnUnstatedSize)
      .Select(size => RingDeclarationCopy.StrandSizeTaken(Title, size.Strands, size.Measured_mm, size.NominalDiameter_mm!.Value, size.A_p_mm2!.Value));

  /// <summary>A strand row's starting values: the printed diameter when there is one, otherwise the nearest catalogue
  /// strand to the measured size, otherwise a default that is flagged for the user to state.</summary>
  static StrandSeed Seeded(PrintedDiameter? printed, double? measured_mm)
  {
    // A printed diameter wins over the measured size. If the catalogue has no area for it, the
    // area starts at 150 and the seed is flagged for the user to state.
    if(printed is not null)
      return StrandSizeCatalog.AreaOf(printed.Diameter_mm) is { } printedArea
        ? new StrandSeed(printed.Diameter_mm, printedArea, RingDeclarationCopy.NominalDiameterReadFrom(printed.Caption), false)
        : new StrandSeed(printed.Diameter_mm, 150, RingDeclarationCopy.AreaNotPublished(printed.Caption, printed.Diameter_mm, 150), true);
    // When Nearest finds no match, this falls through to the flagged 15.7 mm / 150 mm² default.
    if(measured_mm is { } measured && StrandSizeCatalog.Nearest(measured) is (var diameter, var area))
      return new StrandSeed(diameter, area, RingDeclarationCopy.NominalDiameterNearestTo(measured), false);
    return new StrandSeed(15.7, 150, RingDeclarationCopy.NoPublishedStrand(measured_mm, 15.7, 150), true);
  }

  /// <summary>The group's initial stress per strand.</summary>
  public double? InitialStress_MPa { get => _initialStress_MPa; set { this.RaiseAndSetIfChanged(ref _initialStress_MPa, value); Restated(); } }

  /// <summary>The names of the prestressing steel grades offered.</summary>
  public IReadOnlyList<string> Grades { get; } = [..EC2PrestressingSteel.Grades.Select(g => g.Name)];

  /// <summary>The caveat that the drawn circles state positions only.</summary>
  public string PositionsOnlyNote => "The drawn circles state positions only. A strand mark is drawn at whatever size the producer chose, and a seven-wire strand's area is not πd²/4, so the size, area, stress and grade below are yours to state.";

  /// <summary>The note that a force printed on the drawing is never read.</summary>
  public string ForceIsNeverReadNote => "A force printed on the drawing is not read: \"(95 kN)\" does not say whether that is one strand or all of them.";

  /// <summary>The group's prestressing steel grade.</summary>
  public string Grade { get => _grade; set { this.RaiseAndSetIfChanged(ref _grade, value); Restated(); } }

  /// <summary>Whether this group holds every answer its declarations need: every strand input once it is answered as
  /// strands, and the bar size once a group of marks is answered as bars.</summary>
  public bool IsAnswered
    => (!IsStrands || (StrandSizes.All(size => size.IsAnswered) && InitialStress_MPa is > 0 && !string.IsNullOrWhiteSpace(Grade)))
      && (!ShowsBarSize || BarDiameter_mm is > 0);

  /// <summary>What is missing while <see cref="IsAnswered"/> does not hold, otherwise <c>null</c>.</summary>
  public string? UnansweredMessage => IsAnswered
    ? null
    : ShowsBarSize ? RingDeclarationCopy.MarkBarsNeedTheirSize(Title) : RingDeclarationCopy.StrandsNeedTheirNumbers(Title);

  /// <summary>One declaration per ring, in drawing order, once the group is answered; none before.</summary>
  public IEnumerable<DeclaredRing> Declared => !IsAnswered ? [] : Rows.Select(row => new DeclaredRing(row.Ring, Answer(row)));

  /// <summary>One declaration per mark, each with the group's answer, once the group is answered; none before.</summary>
  public IEnumerable<DeclaredMark> DeclaredMarks => !IsAnswered ? [] : Marks.Select(m => new DeclaredMark(m, MarkAnswer()));

  /// <summary>
  /// The size and strand rows are refreshed before Restated. That way, listeners to Answered read
  /// the new state.
  /// </summary>
  void RowRedeclared()
  {
    // Set only during a write of every row through Declaration, which calls this once itself
    // afterwards.
    if(_writingEveryRow) return;
    this.RaisePropertyChanged(nameof(Declaration));
    this.RaisePropertyChanged(nameof(IsMixed));
    this.RaisePropertyChanged(nameof(MixedSummary));
    this.RaisePropertyChanged(nameof(ShowsSizes));
    this.RaisePropertyChanged(nameof(ShowsBarSize));
    this.RaisePropertyChanged(nameof(MeasuredNote));
    this.RaisePropertyChanged(nameof(BarSizeNote));
    this.RaisePropertyChanged(nameof(IsStrands));
    foreach(var size in Sizes) size.RingsRedeclared();
    RestrandSizes();
    Restated();
  }

  /// <summary>Tells every strand row whether more than one of them is shown.</summary>
  void RestrandSizes()
  {
    // For example, two strand sizes that are both shown are contested, while one shown size is
    // not.
    var contested = StrandSizes.Count(size => size.IsShown) > 1;
    foreach(var size in StrandSizes) size.RingsRedeclared(contested);
  }

  /// <summary>
  /// This is called from property setters, from size rows and from RowRedeclared. Every change that
  /// can affect IsAnswered or the declarations ends here.
  /// </summary>
  void Restated()
  {
    this.RaisePropertyChanged(nameof(IsAnswered));
    _answered.OnNext(Unit.Default);
  }

  /// <summary>The declaration a ring carries: its row's own, with the size row's answer for bars that state no diameter
  /// and the strand row's values for strands.</summary>
  RingDeclaration Answer(RingRow row)
    => row.Declaration.Match
    (
      ignored => ignored,
      bars => bars.Diameter_mm is not null
        ? bars
        : Sizes.First(s => s.Measured_mm == SizeKey(row.Ring)).Declaration,
      strands => Stated(strands, StrandSizes.First(size => size.Holds(row))),
      @void => @void
    );

  /// <summary>The declaration every mark of this group carries: bars take the stated <see cref="BarDiameter_mm"/>.</summary>
  RingDeclaration MarkAnswer()
    => _declaration.Match
    (
      ignored => ignored,
      _ => BarDiameter_mm is { } diameter ? new RingDeclaration.Bars(diameter) : throw Unanswered(),
      strands => Stated(strands, StrandSizes[0]),
      @void => @void
    );

  /// <summary>A strand declaration with the size row's diameter and area and the group's stress and grade.</summary>
  RingDeclaration Stated(RingDeclaration.Strands strands, StrandSizeRow size)
    => strands with
    {
      NominalDiameter_mm = size.NominalDiameter_mm ?? throw Unanswered(),
      A_p_mm2 = size.A_p_mm2 ?? throw Unanswered(),
      InitialStress_MPa = InitialStress_MPa ?? throw Unanswered(),
      Grade = Grade,
    };

  /// <summary>Thrown when the answers are read before <see cref="IsAnswered"/> holds.</summary>
  InvalidOperationException Unanswered()
    => new($"Ring group {Title} was read for its answers before it held them all.");

  /// <summary>Reduces a candidate to the groups to ask about: one per layer of rings, and for marks one per layer, shape
  /// and whether they sit at a circle's centre, with stray centre marks last.</summary>
  public static ImmutableArray<RingGroup> For(ImportCandidate candidate)
  {
    ArgumentNullException.ThrowIfNull(candidate);
    // Lists the forms of marks that sit at a circle's centre. A mark of the same form found
    // elsewhere is classed as a stray centre mark.
    var centreMarkForms = candidate.Region.Marks.Where(candidate.Region.IsACentreMark).Select(mark => mark.Shape.Form).ToHashSet(StringComparer.Ordinal);
    // Ring layers and mark layers are grouped ignoring case. Marks are split further by exact
    // shape and by whether they sit at a centre. OrderBy is stable and false sorts before true, so
    // only the stray centre-mark groups move to the end, and every other group keeps its order.
    return [..candidate.Region.Bars
        .GroupBy(bar => bar.Layer, StringComparer.OrdinalIgnoreCase)
        .Select(layer => new RingGroup(layer.Key, block: null, [..layer], [], candidate.PrintedSizeBeside(layer), CentreMarking.None)),
      ..candidate.Region.Marks
        .GroupBy(mark => mark.Layer, StringComparer.OrdinalIgnoreCase)
        .SelectMany(layer => layer
          .GroupBy(mark => mark.Shape.Exactly, StringComparer.OrdinalIgnoreCase)
          .SelectMany(shape => shape.GroupBy(candidate.Region.IsACentreMark)
            .Select(marks => new RingGroup(
              layer.Key,
              RingDeclarationCopy.Blocks([..marks.Select(mark => mark.Block).Distinct(StringComparer.OrdinalIgnoreCase)]),
              [],
              [..marks],
              printed: null,
              CentreMarkingOf(marks.First().Shape, marks.Key)))))
        .OrderBy(group => group.CentreMarking is CentreMarking.AtNoCircleCentre)];

    // The group was split by shape, so its first mark's shape stands for all of its marks.
    CentreMarking CentreMarkingOf(CadSymbolShape shape, bool atACentre)
      => atACentre
        ? CentreMarking.AtACircleCentre
        : centreMarkForms.Contains(shape.Form) ? CentreMarking.AtNoCircleCentre : CentreMarking.None;
  }

  /// <summary>Rounds a ring's diameter to hundredths, so rings of one size share a key.</summary>
  static double SizeKey(CadBar ring) => Math.Round(ring.Diameter_mm, 2);

  /// <summary>Releases the command, the size rows and their subscriptions.</summary>
  public void Dispose()
  {
    // The subscriptions that call Restated are released before the subject. After this the subject
    // throws on any further OnNext.
    _sizes.Dispose();
    _answered.Dispose();
  }
}
