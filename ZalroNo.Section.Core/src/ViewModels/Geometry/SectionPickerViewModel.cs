/*
 * Backs a section picker dialog. The host calls Host to set the scope and ShowSelected to feed the
 * state in force, then the engineer searches, filters, highlights, edits parametric dimensions and
 * confirms. The choice leaves only through SectionChosen. Every derived property comes from a
 * WhenAnyValue pipeline that is built in the constructor and owned by _subscriptions. Strand-rung
 * standings build up in an immutable dictionary that the Member-scope appraisals fill while the
 * window is painted. Parametric drafts are kept per choice id for the length of one open, so
 * revisiting a choice restores its edited values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The dialog for choosing a section (parametric form or prefab profile) and the strand pattern
/// that goes inside it, with the pattern's standings appraised live as the choice changes.
/// </summary>
/// <remarks>
/// <para><b>This view model chooses; it never holds the model.</b> The decision comes back as an
/// event; nothing here writes to the section in force.</para>
/// </remarks>
public partial class SectionPickerViewModel : ReactiveObject, IDisposable
{
    /// <summary>The segment value of the "More..." entry in the collapsed control.</summary>
    public const string MoreSegmentValue = "__more__";

    /// <summary>How many sections lead the collapsed control.</summary>
    public const int QuickAccessCount = 4;

    /// <summary>
    /// Fires once per decision — the section, the strand pattern, and the engineer's outline where
    /// one was stated. Backing out writes nothing.
    /// </summary>
    public event Action<SectionPick>? SectionChosen;

    /// <summary>
    /// Host-supplied action for <see cref="AskForProductCommand"/>: opens whatever the host has for
    /// requesting that its catalog gain a section, pre-filled with what the engineer is looking for.
    /// </summary>
    public event Action<string>? ProductRequested;

    /// <summary>
    /// Host-supplied action for <see cref="ImportDrawingCommand"/>: the picker closes and the host
    /// opens the section importer on the declaration it is given.
    /// </summary>
    public event Action<SectionDeclaration>? DrawingImportRequested;

    /// <summary>
    /// Optional. When it is null, SupplierUsageRank returns 0, Usage returns null and Choose
    /// records nothing, so the quick-access order and the supplier ranking then get no usage data.
    /// </summary>
    private readonly SectionUsageService? _usage;
    /// <summary>
    /// Owns every subscription and property helper made in the constructor. Dispose releases it
    /// together with Boundary.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    [Reactive]
    private bool _isWindowOpen;

    [Reactive]
    private bool _isWindowPainted;

    [Reactive]
    private string _searchQuery = "";

    [Reactive]
    private SectionPickerFilter _filter = SectionPickerFilter.Everything;

    [Reactive]
    private SectionChoice? _highlighted;

    [Reactive]
    private SectionChoice? _selected;

    [Reactive]
    private PrestressingState? _sectionPrestress;

    [Reactive]
    private GeometryState? _sectionGeometry;

    [Reactive]
    private StrandRungChoice? _highlightedRung;

    [Reactive]
    private string? _highlightedAlternative;

    [Reactive]
    private SectionPickerScope _scope = SectionPickerScope.Section;

    /// <summary>
    /// The key is the profile id, the pattern and the premises, so a standing found under one set
    /// of premises is never shown for another. Host clears it, and the appraisal subscription adds
    /// entries one at a time with SetItem.
    /// </summary>
    [Reactive]
    private ImmutableDictionary<(string, StrandPatternRef, RungPremises), RungStanding> _rungStandings =
        ImmutableDictionary<(string, StrandPatternRef, RungPremises), RungStanding>.Empty;

    [ObservableAsProperty]
    private RungPremises _offeredPremises = RungPremises.None;

    [Reactive]
    private SectionDeclaration _outlineDeclaration = new SectionDeclaration.HollowCoreSlab();

    [ObservableAsProperty]
    private string _confirmLabel = "Use this section";

    [ObservableAsProperty]
    private bool _declaresTheOutline;

    [ObservableAsProperty]
    private SectionPickerListing _listing = SectionPickerListing.Build("", SectionPickerFilter.Everything, null, null, null);

    [ObservableAsProperty]
    private ImmutableList<SectionSegment> _segments = [];

    [ObservableAsProperty]
    private string _selectedSegmentValue = "";

    [ObservableAsProperty]
    private PickedProfileSheet? _highlightedSheet;

    [ObservableAsProperty]
    private string? _highlightedStandingNote;

    [ObservableAsProperty]
    private string? _highlightedWithdrawalNote;

    [ObservableAsProperty]
    private StrandLadderStrip? _highlightedLadder;

    [ObservableAsProperty]
    private GeometryState? _highlightedGeometry;

    [ObservableAsProperty]
    private PickedProfileSheet? _selectedSheet;

    [ObservableAsProperty]
    private bool _canUseHighlighted;

    [ObservableAsProperty]
    private string _footerHint = "Arrow keys move, Enter uses it.";

    [ObservableAsProperty]
    private string? _hiddenByTagsMessage;

    [ObservableAsProperty]
    private ImmutableArray<StrandDisplayData> _highlightedStrands = [];

    /// <summary>
    /// Uncommitted outline behind the Boundary editor, starting from a default rectangle. It is
    /// reseeded from the section in force by ShowSelected and OpenWindow, and from the highlighted
    /// geometry whenever an available stated-outline choice is highlighted.
    /// </summary>
    private readonly UncommittedGeometry _statedOutline =
        new(ExplicitOutlineSeed.From(GeometryState.CreateDefault(SectionShape.Rectangular)));

    [ObservableAsProperty]
    private bool _isStatingOutline;

    /// <summary>
    /// The engineer's edited draft per choice id during the current open. OpenWindow clears it.
    /// SelectParametricDraft restores from it, and UseHighlighted sends draft geometry outside
    /// Member scope only when the choice has an entry here.
    /// </summary>
    private readonly Dictionary<string, ParametricSectionDraft> _parametricEdits = new();

    [Reactive]
    private ParametricSectionDraft? _parametricDraft;

    [Reactive]
    private IReadOnlyList<SectionParameterRow> _parameters = Array.Empty<SectionParameterRow>();

    [Reactive]
    private IReadOnlyList<string> _removedPieces = Array.Empty<string>();

    [Reactive]
    private CommonSizeLadders? _commonSizes;

    [ObservableAsProperty]
    private ImmutableList<SectionRailItem> _railItems = [];

    [Reactive]
    private ImmutableHashSet<string> _collapsedGroups = ImmutableHashSet<string>.Empty;

    [Reactive]
    private ExposureClassParametersState? _sectionExposure;

    [Reactive]
    private DesignCodeState? _sectionDesignCode;

    public StrandPremisesEntry StrandPremises { get; } = new();

    public IReadOnlyList<SectionDeclaration> OutlineDeclarations { get; } =
        [new SectionDeclaration.CustomOutline(), new SectionDeclaration.HollowCoreSlab()];

    public ReactiveCommand<string, Unit> ActivateSegmentCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenWindowCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> UseHighlightedCommand { get; }
    public ReactiveCommand<SectionChoice, Unit> HighlightCommand { get; }
    public ReactiveCommand<StrandRungRow, Unit> HighlightRungCommand { get; }
    public ReactiveCommand<StrandAlternativeRow, Unit> HighlightAlternativeCommand { get; }
    public ReactiveCommand<SectionChoice, Unit> UseChoiceCommand { get; }
    public ReactiveCommand<int, Unit> MoveHighlightCommand { get; }
    public ReactiveCommand<SectionPickerTag, Unit> ToggleTagCommand { get; }
    public ReactiveCommand<SectionFamilyChip, Unit> SelectFamilyCommand { get; }
    public ReactiveCommand<SectionRailHeading, Unit> ToggleGroupCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowHiddenCommand { get; }
    public ReactiveCommand<Unit, Unit> AskForProductCommand { get; }
    public ReactiveCommand<Unit, Unit> ImportDrawingCommand { get; }

    /// <summary>
    /// The order of construction matters for the pipelines that read each other's outputs.
    /// WhenAnyValue emits the current values at once, so the listing, the highlight and the derived
    /// properties are all populated before the constructor returns.
    /// </summary>
    public SectionPickerViewModel(ICoordinateConventionSource conventions, SectionUsageService? usage = null)
    {
        _usage = usage;
        // The outline editor is built over _statedOutline before any pipeline can reseed it.
        Boundary = SeedOutlineEditor(conventions);
        OpenWindowCommand = ReactiveCommand.Create(OpenWindow);
        CancelCommand = ReactiveCommand.Create(CloseWindow);
        ActivateSegmentCommand = ReactiveCommand.Create<string>(OnActivateSegment);
        HighlightCommand = ReactiveCommand.Create<SectionChoice>(choice => Highlighted = choice);
        HighlightRungCommand = ReactiveCommand.Create<StrandRungRow>(row => HighlightedRung = StrandRungChoice.Of(row));
        HighlightAlternativeCommand = ReactiveCommand.Create<StrandAlternativeRow>(row => HighlightedAlternative = row.Symbol);
        UseChoiceCommand = ReactiveCommand.Create<SectionChoice>(choice =>
        {
            // Unavailable choices are ignored, and so is re-choosing the section already selected,
            // so SectionChosen does not fire a second time for the same id.
            if (choice is { IsAvailable: true } && choice.Id != Selected?.Id) Choose(choice);
        });
        MoveHighlightCommand = ReactiveCommand.Create<int>(MoveHighlight);
        ToggleTagCommand = ReactiveCommand.Create<SectionPickerTag>(OnToggleTag);
        SelectFamilyCommand = ReactiveCommand.Create<SectionFamilyChip>(chip => Filter = Filter with { Family = chip.Family });
        ToggleGroupCommand = ReactiveCommand.Create<SectionRailHeading>(ToggleGroup);
        ShowHiddenCommand = ReactiveCommand.Create(() => { Filter = Filter.WithAllTagsSelected(); });
        AskForProductCommand = ReactiveCommand.Create(AskForProduct);
        // Enabled only while the current scope offers import. The declaration is read from Scope
        // when the command runs, not when it is created.
        ImportDrawingCommand = ReactiveCommand.Create(() => RequestImport(Scope.ImportDeclaration), this.WhenAnyValue(x => x.Scope).Select(scope => scope.OffersImport));

        // The listing is rebuilt whenever the query, the filter, the geometry in force (which
        // supplies the cited profile) or the scope changes. Replay(1).RefCount lets the four
        // subscribers below share one build, and each of them receives the latest listing.
        var listingSource = this.WhenAnyValue(
                x => x.SearchQuery, x => x.Filter, x => x.SectionGeometry, x => x.Scope)
            .Select(inputs => SectionPickerListing.Build(inputs.Item1, inputs.Item2,
                manufacturer => SupplierUsageRank(manufacturer),
                citedProfile: GeometryOriginStandings.CitedProfile(inputs.Item3),
                scope: inputs.Item4))
            .Replay(1).RefCount();

        _listingHelper = listingSource.ToProperty(this, x => x.Listing)
            .DisposeWith(_subscriptions);

        _hiddenByTagsMessageHelper = listingSource.Select(HiddenMessage)
            .ToProperty(this, x => x.HiddenByTagsMessage)
            .DisposeWith(_subscriptions);

        _railItemsHelper = RailItemsFor(listingSource)
            .ToProperty(this, x => x.RailItems)
            .DisposeWith(_subscriptions);

        // A search or filter change must not leave the right pane describing a section the rail no
        // longer offers. While the current choice is still shown, nothing recentres — an open that
        // already defaulted to the selected section keeps it.
        listingSource
            .Subscribe(l =>
            {
                // For example, if a search drops the highlighted section from the choices, the
                // highlight moves to the first remaining choice, or to null when none are left.
                if (Highlighted is null || !l.Choices.Any(c => c.Id == Highlighted.Id))
                    Highlighted = l.Choices.FirstOrDefault();
            })
            .DisposeWith(_subscriptions);

        // The sheet for the highlighted profile, re-read when the prestress or the geometry in
        // force changes.
        _highlightedSheetHelper = this.WhenAnyValue(x => x.Highlighted, x => x.SectionPrestress, x => x.SectionGeometry,
                (choice, prestressing, geometry) => SheetFor(choice))
            .ToProperty(this, x => x.HighlightedSheet)
            .DisposeWith(_subscriptions);

        // What governs the profile being shown, at the geometry in force.
        _highlightedStandingNoteHelper = this
            .WhenAnyValue(x => x.Highlighted, x => x.SectionGeometry,
                (choice, geometry) => PickedProfileStandingNote.For(choice, geometry))
            .ToProperty(this, x => x.HighlightedStandingNote)
            .DisposeWith(_subscriptions);
        _highlightedWithdrawalNoteHelper = this
            .WhenAnyValue(x => x.Highlighted, x => x.SectionGeometry,
                (choice, geometry) => PickedProfileWithdrawalNote.For(choice, geometry))
            .ToProperty(this, x => x.HighlightedWithdrawalNote)
            .DisposeWith(_subscriptions);

        // The pattern ladder for the profile under the highlight; where a member is hosted, each
        // rung carries its standing at the offered premises.
        _highlightedLadderHelper = this
            .WhenAnyValue(x => x.Highlighted, x => x.HighlightedRung, x => x.HighlightedAlternative,
                x => x.Scope, x => x.RungStandings, x => x.SectionPrestress, x => x.OfferedPremises,
                (choice, rung, alt, scope, standings, prestress, premises) =>
                    Appraised(LadderFor(choice, rung, alt, prestress, scope is SectionPickerScope.Member),
                        choice, scope, standings, premises))
            .ToProperty(this, x => x.HighlightedLadder)
            .DisposeWith(_subscriptions);

        // Prefab removals depend on the ladder's selected pattern, so the removed pieces are
        // recomputed every time the ladder changes.
        this.WhenAnyValue(x => x.HighlightedLadder)
            .Subscribe(_ => ShowRemovedPieces())
            .DisposeWith(_subscriptions);

        // Tells the premises entry which premises the highlighted profile's patterns wait on.
        // Outside Member scope, or for a non-prefab choice, nothing is awaited.
        this.WhenAnyValue(x => x.Scope, x => x.Highlighted, x => x.HighlightedAlternative,
                (scope, choice, alternative) => AwaitedBy(scope, choice, alternative))
            .Subscribe(awaited => StrandPremises.Awaited = awaited)
            .DisposeWith(_subscriptions);

        // The entered initial stress and transfer strength pass through Masked with what is
        // awaited. The result keys RungStandings and is handed to the ladder's Answering.
        _offeredPremisesHelper = this
            .WhenAnyValue(x => x.StrandPremises.Awaited, x => x.StrandPremises.InitialStress_MPa, x => x.StrandPremises.StrengthAtTransfer_MPa,
                (awaited, initialStress, strengthAtTransfer) => StrandPremisesEntry.Of(initialStress, strengthAtTransfer).Masked(awaited))
            .ToProperty(this, x => x.OfferedPremises, RungPremises.None)
            .DisposeWith(_subscriptions);

        // Rung appraisals run only while the window is painted and a member is hosted; each
        // standing lands on the main thread.
        this.WhenAnyValue(x => x.Scope, x => x.Highlighted, x => x.HighlightedAlternative, x => x.IsWindowPainted, x => x.OfferedPremises)
            .Select(t => RungAppraisals(t.Item1, t.Item2, t.Item3, t.Item4, t.Item5))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(appraised =>
            {
                // SetItem replaces an earlier standing under the same key, so a later result for
                // the same profile, pattern and premises overwrites the one before it.
                RungStandings = RungStandings.SetItem(appraised.Item1, appraised.Item2);
            })
            .DisposeWith(_subscriptions);

        _confirmLabelHelper = this
            .WhenAnyValue(x => x.Scope)
            .Select(scope => scope.ConfirmLabel)
            .ToProperty(this, x => x.ConfirmLabel)
            .DisposeWith(_subscriptions);

        // True only when the scope declares the outline and an available stated-outline choice is
        // highlighted.
        _declaresTheOutlineHelper = this
            .WhenAnyValue(x => x.Scope, x => x.IsStatingOutline, (scope, drawing) => scope.DeclaresTheOutline && drawing)
            .ToProperty(this, x => x.DeclaresTheOutline)
            .DisposeWith(_subscriptions);

        // A draft wins only when it belongs to the highlighted choice by id. Otherwise the
        // choice's preview is drawn against the geometry in force, and a null highlight yields
        // null.
        _highlightedGeometryHelper = this
            .WhenAnyValue(x => x.Highlighted, x => x.SectionGeometry, x => x.ParametricDraft,
                (choice, geometry, draft) =>
                    draft is not null && draft.Choice.Id == choice?.Id ? draft.Geometry : choice?.PreviewGeometry(geometry))
            .ToProperty(this, x => x.HighlightedGeometry)
            .DisposeWith(_subscriptions);

        _highlightedStrandsHelper = StrandPreview();
        // Passing IsWindowOpen means highlights that change while the window is closed, such as
        // the listing pipeline's first emission, clear the draft instead of building one.
        this
            .WhenAnyValue(x => x.Highlighted)
            .Subscribe(_ =>
            {
                // A different section is being inspected — the custom tab's values follow the
                // choice they belong to, not carried across the highlight.
                SelectParametricDraft(IsWindowOpen);
            })
            .DisposeWith(_subscriptions);
        _isStatingOutlineHelper = WireOutlineEditor();
        _canUseHighlightedHelper = this.WhenAnyValue(x => x.Highlighted, choice => choice?.IsAvailable ?? false)
            .ToProperty(this, x => x.CanUseHighlighted)
            .DisposeWith(_subscriptions);
        // An unavailable highlight replaces the key hint with the note naming that shape.
        _footerHintHelper = this.WhenAnyValue(x => x.Highlighted,
                choice => choice is { IsAvailable: false } ? SectionPickerCopy.ShapeNotBuiltFooterNote(choice.FullName) : "Arrow keys move, Enter uses it.")
            .ToProperty(this, x => x.FooterHint)
            .DisposeWith(_subscriptions);

        // The disabled state tracks what is highlighted.
        UseHighlightedCommand = ReactiveCommand.Create(UseHighlighted, this.WhenAnyValue(x => x.CanUseHighlighted));

        // The sheet for the section in force.
        _selectedSheetHelper = this.WhenAnyValue(x => x.Selected, x => x.SectionPrestress, x => x.SectionGeometry,
                (choice, prestressing, geometry) => SheetFor(choice))
            .ToProperty(this, x => x.SelectedSheet)
            .DisposeWith(_subscriptions);

        // The segments are rebuilt only when the row is empty or the new selection is not already
        // in it, so choosing a section that is already shown keeps the order. For example, with
        // [A,B,C,D,More], selecting C keeps the row, while selecting E rebuilds it with E first. A
        // null selection keeps a non-empty row.
        _segmentsHelper = Observable.Scan(
                this.WhenAnyValue(x => x.Selected),
                ImmutableList<SectionSegment>.Empty,
                (row, selected) => row.Count <= 0 || (selected is not null && !row.Any(s => s.Value == selected.Id))
                    ? BuildSegments(selected)
                    : row)
            .ToProperty(this, x => x.Segments)
            .DisposeWith(_subscriptions);

        _selectedSegmentValueHelper = this.WhenAnyValue(x => x.Selected,
                choice => choice?.Id ?? string.Empty)
            .ToProperty(this, x => x.SelectedSegmentValue)
            .DisposeWith(_subscriptions);

        // Every command, including the source-generated PickCommonWidthCommand and
        // PickCommonHeightCommand, is registered here. Add any new command to this list with the
        // rest.
        ReactiveCommandErrorExtensions.SubscribeCommandErrors(_subscriptions,
            OpenWindowCommand, CancelCommand, ActivateSegmentCommand,
            HighlightCommand, UseChoiceCommand, UseHighlightedCommand, MoveHighlightCommand,
            ToggleTagCommand, SelectFamilyCommand, ToggleGroupCommand, ShowHiddenCommand,
            AskForProductCommand, ImportDrawingCommand, HighlightRungCommand, HighlightAlternativeCommand,
            PickCommonWidthCommand, PickCommonHeightCommand);
    }

    /// <summary>
    /// Called by the host with the state in force. Selected is set before Filter because the
    /// filter's country comes from CountryOf(Selected). SectionPrestress is set before the member's
    /// pattern is marked, and the outline is reseeded before SectionGeometry changes.
    /// </summary>
    public void ShowSelected(GeometryState geometry, DesignCodeState designCode, ExposureClassParametersState exposure, PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(designCode);
        ArgumentNullException.ThrowIfNull(exposure);
        ArgumentNullException.ThrowIfNull(prestressing);

        // In Member scope an inverted-T with both ledges non-zero maps to MemberInvertedT, and one
        // with a single ledge maps to LSection. For example, LeftLedge 0 and RightLedge 150 gives
        // LSection.
        Selected = Scope is SectionPickerScope.Member && geometry is InvertedTGeometryState ledged
            ? (ledged.LeftLedge != 0d && ledged.RightLedge != 0d ? SectionCatalog.MemberInvertedT : SectionCatalog.LSection)
            : ChoiceFor(geometry);
        SectionPrestress = prestressing;
        if (Scope is SectionPickerScope.Member) MarkTheMembersPattern(prestressing);
        SeedOutlineFromSectionInForce(geometry);
        SectionGeometry = geometry;
        SectionExposure = exposure;
        SectionDesignCode = designCode;
        // The filter is reset for the project's annex and country, but the family chip the
        // engineer picked is kept.
        Filter = SectionPickerFilter.ForProject(designCode.NationalAnnexCode, CountryOf(Selected)) with { Family = Filter.Family };
    }

    /// <summary>
    /// A member with no published pattern and an empty layout gets NoStrands when it has no pattern
    /// at all, and no rung highlight when it has a non-published one. Any other member gets its own
    /// rung, with the published rung when there is one and its strand count.
    /// </summary>
    private void MarkTheMembersPattern(PrestressingState prestressing)
    {
        var published = prestressing.StrandPattern as StrandPatternOrigin.Published;
        HighlightedRung = published is null && prestressing.Layout.IsEmpty
            ? (prestressing is { StrandPattern: null } ? new StrandRungChoice.NoStrands() : null)
            : new StrandRungChoice.TheMembersOwn(published?.Rung, prestressing.StrandCount);
        HighlightedAlternative = published?.AlternativeSymbol;
    }

    /// <summary>
    /// Each geometry variant maps to its parametric catalog entry. Hollow-core maps through its
    /// origin's profile id, falling back to a withdrawn choice, and gives null when it has no
    /// origin or a non-profile origin.
    /// </summary>
    private static SectionChoice? ChoiceFor(GeometryState geometry) =>
        geometry.Match<SectionChoice?>(
            _ => Parametric(SectionShape.Rectangular),
            _ => Parametric(SectionShape.Circular),
            _ => Parametric(SectionShape.TSection),
            _ => Parametric(SectionShape.InvertedT),
            _ => Parametric(SectionShape.SlabStrip),
            _ => Parametric(SectionShape.IGirder),
            h => h.Origin?.Match<SectionChoice?>(
                p => SectionCatalog.TryFind(p.ProfileId) ?? SectionCatalog.WithdrawnChoiceFor(HollowCoreProfileCatalog.TryFind(p.ProfileId)),
                _ => null),
            _ => Parametric(SectionShape.CustomOutline));

    private static SectionChoice? Parametric(SectionShape shape) =>
        SectionCatalog.TryFind(SectionShapes.DisplayName(shape));

    private static ProfileCountry? CountryOf(SectionChoice? choice) =>
        choice?.Match<ProfileCountry?>(_ => null, x => x.Profile.Country);

    /// <summary>
    /// Parametric choices have no sheet. A prefab sheet reflects the prestress in force and is sawn
    /// to the geometry in force.
    /// </summary>
    private PickedProfileSheet? SheetFor(SectionChoice? choice) =>
        choice?.Match<PickedProfileSheet?>(
            _ => null,
            x => PickedProfileSheet.For(x.Profile, SectionPrestress).SawnAs(SectionGeometry));

    private static StrandLadderStrip? LadderFor(SectionChoice? choice, StrandRungChoice? rung, string? alt, PrestressingState? landsOn, bool keepsTheEngineersTransferBasis) =>
        choice?.Match<StrandLadderStrip?>(
            _ => null,
            x => StrandLadderStrip.For(x.Profile, rung, alt, null, landsOn, keepsTheEngineersTransferBasis));

    /// <summary>
    /// Standings are attached only for prefab choices in Member scope. A pattern with no entry yet
    /// at these premises shows as Running.
    /// </summary>
    private static StrandLadderStrip? Appraised(StrandLadderStrip? strip, SectionChoice? choice, SectionPickerScope scope,
        ImmutableDictionary<(string, StrandPatternRef, RungPremises), RungStanding> standings, RungPremises premises)
    {
        if (strip is null || choice is not PrefabSectionChoice prefab || scope is not SectionPickerScope.Member)
            return strip;

        return strip
            .AppraisedBy(pattern => standings.TryGetValue((prefab.Profile.Id, pattern, premises), out var standing)
                ? standing
                : new RungStanding.Running())
            .Answering(premises);
    }

    /// <summary>
    /// Produces nothing unless the window is painted, the scope is Member and the highlight is a
    /// prefab with a ladder. Patterns already settled at these premises are skipped, so reopening
    /// or switching back does not run them again. Merge caps the parallel runs at the member's
    /// ConcurrentRuns.
    /// </summary>
    private IObservable<((string, StrandPatternRef, RungPremises), RungStanding)> RungAppraisals(
        SectionPickerScope scope, SectionChoice? choice, string? alternative, bool isWindowPainted, RungPremises premises)
    {
        if (!isWindowPainted
            || scope is not SectionPickerScope.Member member
            || choice is not PrefabSectionChoice prefab
            || LadderFor(prefab, null, alternative, null, false) is not { } ladder)
            return Observable.Empty<((string, StrandPatternRef, RungPremises), RungStanding)>();

        return ladder.OfferedPatterns
            .Where(pattern => !RungStandings.TryGetValue((prefab.Profile.Id, pattern, premises), out var standing) || !standing.IsSettled)
            .Select(pattern => member.Rungs.Appraise(new OfferedRung(prefab.Profile, pattern, premises))
                .Select(standing => ((prefab.Profile.Id, pattern, premises), standing)))
            .Merge(member.Rungs.ConcurrentRuns);
    }

    private static AwaitedPremises AwaitedBy(SectionPickerScope scope, SectionChoice? choice, string? alternative)
    {
        if (scope is not SectionPickerScope.Member member
            || choice is not PrefabSectionChoice prefab
            || LadderFor(prefab, null, alternative, null, false) is not { } ladder)
            return AwaitedPremises.Neither;

        var awaited = ladder.OfferedPatterns
            .Select(pattern => member.Rungs.Awaited(prefab.Profile, pattern))
            .ToList();
        // Each premise counts as awaited if any offered pattern awaits it.
        return new AwaitedPremises(awaited.Any(a => a.InitialStress), awaited.Any(a => a.StrengthAtTransfer));
    }

    /// <summary>
    /// Standings belong to the previous host's member, so they are cleared. The premises entry
    /// starts from the member's own premises, or None outside Member scope, and the family chip is
    /// cleared.
    /// </summary>
    public void Host(SectionPickerScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        RungStandings = RungStandings.Clear();
        StrandPremises.StartFrom(scope is SectionPickerScope.Member member ? member.Rungs.Own : RungPremises.None);
        Scope = scope;
        Filter = Filter with { Family = null };
    }

    /// <summary>
    /// Each open starts without edits and with the outline taken from the section in force.
    /// SelectParametricDraft gets true explicitly because IsWindowOpen is still false here, and the
    /// Highlighted subscription has just run with false.
    /// </summary>
    private void OpenWindow()
    {
        _parametricEdits.Clear();
        if (SectionGeometry is { } inForce) SeedOutlineFromSectionInForce(inForce);
        SearchQuery = "";
        Highlighted = Selected ?? Listing.Choices.FirstOrDefault();
        SelectParametricDraft(true);
        IsWindowOpen = true;
    }

    /// <summary>
    /// Clearing IsWindowPainted first empties the appraisal pipeline through Switch. The draft is
    /// then dropped, which also clears the parameter rows.
    /// </summary>
    private void CloseWindow()
    {
        IsWindowPainted = false;
        IsWindowOpen = false;
        SelectParametricDraft(false);
    }

    /// <summary>
    /// The "More..." segment opens the window. The current id, unknown ids and unavailable sections
    /// are ignored.
    /// </summary>
    private void OnActivateSegment(string value)
    {
        if (value == MoreSegmentValue)
        {
            OpenWindow();
            return;
        }

        if (value == Selected?.Id) return;

        if (SectionCatalog.TryFind(value) is { IsAvailable: true } choice) Choose(choice);
    }

    private void UseHighlighted()
    {
        if (Highlighted is not { IsAvailable: true } choice) return;

        // The draft is captured before CloseWindow, because closing the window clears
        // ParametricDraft.
        var draft = ParametricDraft;
        CloseWindow();
        // Draft geometry is always sent in Member scope. Elsewhere it is sent only if the engineer
        // edited this choice during the current open, and setbacks go with the draft whenever
        // there is one.
        Choose(choice,
            HighlightedLadder?.Selected,
            draft is not null && (Scope is SectionPickerScope.Member || _parametricEdits.ContainsKey(choice.Id)) ? draft.Geometry : null,
            draft?.Setbacks,
            OfferedPremises);
    }

    /// <summary>
    /// Records the use, sets Selected (which can rebuild the segments) and raises SectionChosen.
    /// Missing premises are sent as None.
    /// </summary>
    private void Choose(SectionChoice choice, StrandPatternRef? strandPattern = null, GeometryState? parametricGeometry = null,
        LedgeBearingSetbacks? setbacks = null, RungPremises? premises = null)
    {
        _usage?.Record(choice.Id);
        Selected = choice;
        SectionChosen?.Invoke(new SectionPick(choice, strandPattern, StatedOutlineIfChosen(choice), parametricGeometry, setbacks)
        {
            Premises = premises ?? RungPremises.None,
        });
    }

    private SectionUsageEntry? Usage(string sectionId) => _usage?.Usage(sectionId);

    /// <summary>
    /// Sums the use counts of that manufacturer's prefab choices, matched ordinally. For example,
    /// two profiles used 3 and 2 times rank the supplier at 5.
    /// </summary>
    private int SupplierUsageRank(string manufacturer)
    {
        if (_usage is null) return 0;

        return SectionCatalog.PrefabChoices
            .Where(c => string.Equals(c.Profile.Manufacturer, manufacturer, StringComparison.Ordinal))
            .Sum(c => _usage.Usage(c.Id)?.UseCount ?? 0);
    }

    private void AskForProduct()
    {
        // The query is read before the window closes and is sent trimmed.
        var query = SearchQuery.Trim();
        CloseWindow();
        ProductRequested?.Invoke(query);
    }

    private void RequestImport(SectionDeclaration declaration)
    {
        CloseWindow();
        DrawingImportRequested?.Invoke(declaration);
    }

    private void OnToggleTag(SectionPickerTag tag)
    {
        ArgumentNullException.ThrowIfNull(tag);
        // A country tag toggles that country, and any other tag toggles a supplier by its key.
        Filter = tag.Country is { } country ? Filter.ToggleCountry(country) : Filter.ToggleSupplier(tag.Key);
    }

    /// <summary>
    /// Walks only the rail rows, not the headings. For example, with 5 rows, the highlight at index
    /// 3 and a delta of +4, the index clamps to 4. A highlight that is absent from the rail jumps
    /// to the first row whatever the delta.
    /// </summary>
    private void MoveHighlight(int delta)
    {
        var choices = RailItems.OfType<SectionRailRow>().Select(r => r.Choice).ToList();
        if (choices.Count == 0) return;

        var current = Highlighted is null ? -1 : choices.FindIndex(c => c.Id == Highlighted.Id);
        var next = current < 0 ? 0 : Math.Clamp(current + delta, 0, choices.Count - 1);
        Highlighted = choices[next];
    }

    private ImmutableList<SectionSegment> BuildSegments(SectionChoice? selected)
    {
        // Up to QuickAccessCount sections ranked by usage at the current time. A selection missing
        // from them is put first and the list is trimmed back, so four leaders plus the selection
        // become the selection followed by the first three leaders.
        var leading = SectionQuickAccess.MostRelevant(Usage, QuickAccessCount, DateTimeOffset.UtcNow).ToList();
        if (selected is not null && leading.All(c => c.Id != selected.Id))
            leading.Insert(0, selected);
        if (leading.Count > QuickAccessCount)
            leading.RemoveRange(QuickAccessCount, leading.Count - QuickAccessCount);

        return
        [
            .. leading.Select(c => new SectionSegment(c.Id, c.Title, false)),
            new SectionSegment(MoreSegmentValue, "More...", true),
        ];
    }

    /// <summary>
    /// Null when no choices are hidden by tags.
    /// </summary>
    private static string? HiddenMessage(SectionPickerListing listing) =>
        listing.HiddenByTagsCount != 0 ? SectionPickerCopy.HiddenByTagsNotice(listing.HiddenByTagsCount) : null;

    public void Dispose()
    {
        _subscriptions.Dispose();
        Boundary.Dispose();
    }

    private ObservableAsPropertyHelper<ImmutableArray<StrandDisplayData>> StrandPreview() =>
        this.WhenAnyValue(x => x.Highlighted, x => x.HighlightedLadder,
                (choice, ladder) => StrandsFor(choice, ladder?.Selected))
            .ToProperty(this, x => x.HighlightedStrands, ImmutableArray<StrandDisplayData>.Empty)
            .DisposeWith(_subscriptions);

    /// <summary>
    /// Resolves the pattern against the prefab profile and returns one display point per strand
    /// position, each with the alternative's area per strand. Parametric choices, a null pattern
    /// and a pattern that does not resolve all give none.
    /// </summary>
    private static ImmutableArray<StrandDisplayData> StrandsFor(SectionChoice? choice, StrandPatternRef? pattern)
    {
        if (choice is null || pattern is null) return [];

        return choice.Match<ImmutableArray<StrandDisplayData>>(
            _ => [],
            x =>
            {
                var pick = StrandPatternPick.Resolve(x.Profile, pattern);
                if (pick is null) return [];
                return [.. pick.Pattern.Positions.Select(p => new StrandDisplayData(p.X_mm, p.Y_mm, pick.Alternative.AreaPerStrand_mm2))];
            });
    }

    public StatedBoundaryViewModel Boundary { get; }

    private StatedBoundaryViewModel SeedOutlineEditor(ICoordinateConventionSource conventions) =>
        new(_statedOutline, conventions, null);

    private void SeedOutlineFromSectionInForce(GeometryState geometry) =>
        _statedOutline.Reseed(ExplicitOutlineSeed.From(geometry));

    /// <summary>
    /// An available stated-outline highlight reseeds the editor with its non-null geometry. The
    /// returned helper reports whether such a choice is highlighted.
    /// </summary>
    private ObservableAsPropertyHelper<bool> WireOutlineEditor()
    {
        this.WhenAnyValue(x => x.Highlighted, x => x.HighlightedGeometry)
            .Where(t => t.Item1 is { IsStatedOutline: true, IsAvailable: true })
            .Select(t => t.Item2)
            .WhereNotNull()
            .Subscribe(geometry => _statedOutline.Reseed(geometry))
            .DisposeWith(_subscriptions);

        return this.WhenAnyValue(x => x.Highlighted, choice => choice is { IsStatedOutline: true, IsAvailable: true })
            .ToProperty(this, x => x.IsStatingOutline)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Only an available stated-outline choice carries an outline. It is marked Typed when the
    /// engineer typed into the editor and Seeded otherwise.
    /// </summary>
    private StatedOutlineCommit? StatedOutlineIfChosen(SectionChoice? choice)
    {
        if (choice is not { IsStatedOutline: true, IsAvailable: true }) return null;
        if (_statedOutline.Current is not CustomOutlineGeometryState outline) return null;

        return _statedOutline.WasTypedInto
            ? new StatedOutlineCommit.Typed(outline)
            : new StatedOutlineCommit.Seeded(outline);
    }

    /// <summary>
    /// Computed on read, so SetParametricDraft raises their change notifications by hand. They are
    /// empty without a draft or ladders.
    /// </summary>
    public ImmutableArray<CommonSizeStep> CommonWidths =>
        ParametricDraft is { } draft && CommonSizes is { } ladders ? ladders.Widths(draft.Geometry) : [];

    public ImmutableArray<CommonSizeStep> CommonHeights =>
        ParametricDraft is { } draft && CommonSizes is { } ladders ? ladders.Heights(draft.Geometry) : [];

    [ReactiveCommand]
    private void PickCommonWidth(CommonSizeStep width) =>
        PickCommonSize((ladders, geometry) => ladders.WithWidth(geometry, width.Value_cm));

    [ReactiveCommand]
    private void PickCommonHeight(CommonSizeStep height) =>
        PickCommonSize((ladders, geometry) => ladders.WithHeight(geometry, height.Value_cm));

    /// <summary>
    /// A pick that leaves the geometry unchanged is ignored. Otherwise the setbacks are refitted to
    /// the new geometry and the draft is saved.
    /// </summary>
    private void PickCommonSize(Func<CommonSizeLadders, GeometryState, GeometryState> pick)
    {
        if (ParametricDraft is not { } draft || CommonSizes is not { } ladders) return;

        var picked = pick(ladders, draft.Geometry);
        if (picked == draft.Geometry) return;

        SaveDraft(draft with { Geometry = picked, Setbacks = FitSetbacks(picked, draft.Setbacks) });
    }

    /// <summary>
    /// Hooks the host may set. When they are unset, RemovedPieces stays empty.
    /// </summary>
    internal Func<GeometryState, IReadOnlyList<string>>? PreviewRemovals { private get; set; }

    internal Func<HollowCoreProfile, StrandPatternRef?, IReadOnlyList<string>>? PreviewProfileRemovals { private get; set; }

    private void SelectParametricDraft(bool windowOpen)
    {
        // No draft is built while the window is closed, for a prefab highlight, for an unavailable
        // choice or for a stated outline.
        if (!windowOpen || Highlighted is not ParametricSectionChoice parametric || !parametric.IsAvailable || parametric.IsStatedOutline)
        {
            SetParametricDraft(null);
            Parameters = Array.Empty<SectionParameterRow>();
            CommonSizes = null;
            return;
        }

        var edited = _parametricEdits.GetValueOrDefault(parametric.Id);
        // The geometry comes from the edited draft first, then from the section in force when this
        // choice is the one selected, then from the shape's default.
        var geometry = edited?.Geometry
                       ?? (Selected?.Id == parametric.Id ? SectionGeometry : null)
                       ?? GeometryState.CreateDefault(parametric.Shape);
        // An L-section whose left ledge width is unset gets 0.
        if (parametric.IsLSection && geometry is InvertedTGeometryState { LeftLedgeWidth: null } ledged)
            geometry = ledged with { LeftLedgeWidth = 0d };

        // The setbacks follow the same order, falling back to the hosted member's ledge setbacks
        // only when this choice is the one selected.
        var setbacks = edited is not null
            ? edited.Setbacks
            : Selected?.Id == parametric.Id ? (Scope as SectionPickerScope.Member)?.LedgeSetbacks : null;

        CommonSizes = Scope is SectionPickerScope.Member ? CommonSizeLadders.For(parametric) : null;
        SetParametricDraft(new ParametricSectionDraft(parametric, geometry, FitSetbacks(geometry, setbacks)));

        var rows = Dimension.EditableFor(parametric.Shape)
            .Select(dimension => new SectionParameterRow(this, dimension))
            .ToList();
        // Bearing rows are added only for inverted-T geometry in Member scope.
        rows.AddRange(Scope is SectionPickerScope.Member && geometry is InvertedTGeometryState ledge
            ? BearingRows(ledge)
            : Array.Empty<SectionParameterRow>());
        Parameters = [.. rows];
    }

    private void SetParametricDraft(ParametricSectionDraft? draft)
    {
        ParametricDraft = draft;
        this.RaisePropertyChanged(nameof(CommonWidths));
        this.RaisePropertyChanged(nameof(CommonHeights));
        ShowRemovedPieces();
    }

    /// <summary>
    /// A parametric draft takes precedence. Otherwise a prefab highlight is previewed with the
    /// ladder's selected pattern.
    /// </summary>
    private void ShowRemovedPieces()
    {
        if (ParametricDraft?.Geometry is { } geometry && PreviewRemovals is { } removals)
            RemovedPieces = removals(geometry);
        else if (Highlighted is PrefabSectionChoice prefab && PreviewProfileRemovals is { } profileRemovals)
            RemovedPieces = profileRemovals(prefab.Profile, HighlightedLadder?.Selected);
        else
            RemovedPieces = Array.Empty<string>();
    }

    /// <summary>
    /// Null and non-finite values are ignored, and the value is clamped to 50 at least. The flange
    /// depth is capped at the overall height minus 50, but never below 50: an overall height of 400
    /// caps it at 350, and one of 80 caps it at 50.
    /// </summary>
    internal void SetParameter(Dimension dimension, double? value)
    {
        if (ParametricDraft is not { } draft || value is not { } requested || !double.IsFinite(requested)) return;

        var ceiling = dimension == Dimension.FlangeDepth ? Math.Max(50d, draft.Geometry.OverallHeight - 50d) : 100000d;
        var geometry = dimension.Set(draft.Geometry, Math.Clamp(requested, 50d, ceiling));

        if (draft.Geometry is InvertedTGeometryState before && geometry is InvertedTGeometryState after)
        {
            // The flange projection is held at 50 or more. For example, a web of 300 with the
            // flange set to 320 gives a flange of 350, and a flange of 600 with the web set to 580
            // gives a web of 550.
            var projection = Math.Max(50d, after.FlangeWidth - after.WebWidth);
            if (dimension == Dimension.FlangeWidth)
                after = after with { FlangeWidth = after.WebWidth + projection };
            if (dimension == Dimension.WebWidth)
                after = after with { WebWidth = Math.Max(1d, after.FlangeWidth - projection) };
            if ((dimension == Dimension.FlangeWidth || dimension == Dimension.WebWidth) && before.LeftLedgeWidth.HasValue)
            {
                // The left ledge keeps its share of the projection. A flange of 600, a web of 300
                // and LeftLedge 100 give a share of 1/3, so a new flange of 700 makes the left
                // ledge width 133.3.
                var share = before.FlangeWidth > before.WebWidth ? before.LeftLedge / (before.FlangeWidth - before.WebWidth) : 0d;
                after = after with { LeftLedgeWidth = (after.FlangeWidth - after.WebWidth) * share };
            }

            geometry = after;
        }

        SaveDraft(draft with { Geometry = geometry, Setbacks = FitSetbacks(geometry, draft.Setbacks) });
    }

    /// <summary>
    /// Stores the draft under its choice id so it survives moving the highlight, then refreshes
    /// every row from the new draft.
    /// </summary>
    private void SaveDraft(ParametricSectionDraft draft)
    {
        SetParametricDraft(draft);
        _parametricEdits[draft.Choice.Id] = draft;
        foreach (var row in Parameters)
            row.Refresh();
    }

    /// <summary>
    /// A row is offered only for a side whose ledge projects.
    /// </summary>
    private IEnumerable<SectionParameterRow> BearingRows(InvertedTGeometryState ledge)
    {
        if (ledge.LeftLedge > 0d)
        {
            yield return new SectionParameterRow("Left bearing setback", "LeftBearingSetbackField", 0d, 5d,
                () => BearingSetback(true),
                value => SetBearingSetback(true, value),
                "From the web face to the bearing centre. The default is half the ledge projection.");
        }

        if (ledge.RightLedge > 0d)
        {
            yield return new SectionParameterRow("Right bearing setback", "RightBearingSetbackField", 0d, 5d,
                () => BearingSetback(false),
                value => SetBearingSetback(false, value),
                "From the web face to the bearing centre. The default is half the ledge projection.");
        }
    }

    private double? BearingSetback(bool left)
    {
        if (ParametricDraft is not { Geometry: InvertedTGeometryState ledge } draft) return null;

        // An unset setback shows the default of half the projection, so LeftLedge 200 shows 100.
        return left
            ? draft.Setbacks?.Left_mm ?? ledge.LeftLedge / 2d
            : draft.Setbacks?.Right_mm ?? ledge.RightLedge / 2d;
    }

    private void SetBearingSetback(bool left, double? value)
    {
        if (ParametricDraft is not { Geometry: InvertedTGeometryState } draft) return;
        // A null value clears that side, while a non-finite value is ignored.
        if (value is { } requested && !double.IsFinite(requested)) return;

        var setbacks = draft.Setbacks ?? new LedgeBearingSetbacks(null, null);
        setbacks = left ? setbacks with { Left_mm = value } : setbacks with { Right_mm = value };
        SaveDraft(draft with { Setbacks = FitSetbacks(draft.Geometry, setbacks) });
    }

    private static LedgeBearingSetbacks? FitSetbacks(GeometryState geometry, LedgeBearingSetbacks? setbacks)
    {
        if (geometry is not InvertedTGeometryState ledged || setbacks is null) return null;

        // Each side is clamped to 0 through its projection, so 250 on a 200 ledge becomes 200. A
        // side without a projection is dropped, and null is returned when both sides are empty.
        var left = Fit(setbacks.Left_mm, ledged.LeftLedge);
        var right = Fit(setbacks.Right_mm, ledged.RightLedge);
        return left.HasValue || right.HasValue ? new LedgeBearingSetbacks(left, right) : null;

        static double? Fit(double? value, double projection) =>
            value is { } v && projection > 0d ? Math.Clamp(v, 0d, projection) : null;
    }

    /// <summary>
    /// Rebuilt whenever the listing, the highlight, the exposure or design code, or the collapsed
    /// groups change.
    /// </summary>
    private IObservable<ImmutableList<SectionRailItem>> RailItemsFor(IObservable<SectionPickerListing> listing) =>
        listing.CombineLatest(
            this.WhenAnyValue(x => x.Highlighted),
            this.WhenAnyValue(x => x.SectionExposure, x => x.SectionDesignCode),
            this.WhenAnyValue(x => x.CollapsedGroups),
            (l, highlighted, premises, collapsed) =>
                l.Rail(highlighted?.Id, CastabilityPremises.For(premises.Item1, premises.Item2), collapsed).ToImmutableList());

    private void ToggleGroup(SectionRailHeading heading)
    {
        ArgumentNullException.ThrowIfNull(heading);
        // An expanded heading is collapsed by adding its key, and a collapsed one is expanded by
        // removing it.
        CollapsedGroups = heading.IsExpanded ? CollapsedGroups.Add(heading.Key) : CollapsedGroups.Remove(heading.Key);
    }
}
