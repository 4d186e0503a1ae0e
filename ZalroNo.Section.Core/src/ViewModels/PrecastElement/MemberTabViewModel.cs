/*
 * Edits one precast member on a tab, showing its section, topping, end bars, fire exposure and own
 * strand layout, and writing each change back through EditMember as a record update labelled by an
 * edit descriptor. Section pages come from a factory, are created once, and are reloaded only when
 * the member's section instance or basis changes. User edits, undo and redo on those pages flow
 * back through TakeFromThePages into the member. End-bar editors open on first access and are
 * re-shown whenever the pages reload, and Dispose releases the pages, editors, topping editor,
 * picker handler, table and assumptions.
 */
using System;
using System.Windows.Input;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    private const double BeamStrandGridStep_mm = 50;

    private const double StatedStrengthBeforeAnyIsTyped_MPa = 30;

    private readonly PrecastProjectStore _store;
    private readonly ConcreteGradeCatalog _grades;

    private MemberEndBarsEditor? _leftEndBars;
    private MemberEndBarsEditor? _rightEndBars;
    private BeamFireExposure? _fireExposure;
    /// <summary>
    /// Factory for section pages. When it is null, ShowSectionPages does nothing and
    /// OpenEndBarEditor returns null, so neither the pages nor the end-bar editors ever appear.
    /// </summary>
    private readonly Func<MemberSectionPages>? _sectionPagesFor;
    /// <summary>
    /// The section instance and basis last loaded into SectionPages. ShowSectionPages compares
    /// against them to skip a reload when nothing has changed.
    /// </summary>
    private PrecastSection? _sectionOnThePages;
    private PrecastBasis? _basisOnThePages;

    [Reactive] private MemberSectionPages? _sectionPages;
    [Reactive] private bool _isBeam;
    [Reactive] private bool _takesBars;
    [Reactive] private bool _isSlabStrip;
    [Reactive] private ZalroNo.Section.Core.MemberEngine.SectionDrawing? _toppedSection;
    [Reactive] private string? _toppingTimeline;
    [Reactive] private string? _toppingFinalShortMoved;
    [Reactive] private string? _toppingRefusal;

    private OwnStrandSizeOption? _ownStrandSize;
    /// <summary>
    /// Set while OwnStrandSize is assigned from code. This stops the setter from re-placing the
    /// current rows at the new size.
    /// </summary>
    private bool _showingOwnStrands;
    string? _ownStrandsProfile;

    [Reactive] private string? _ownStrandsRefusal;
    [Reactive] private bool _offersOwnStrands;
    [Reactive] private bool _showsOwnStrandDebonding;
    [Reactive] private bool _hasOwnStrandRows;
    [Reactive] private GeometryState? _ownStrandsSection;
    [Reactive] private StrandRowViewModel? _selectedOwnStrand;

    private double? _lengthValue;
    private double? _maxCrackWidthValue;
    private double? _transferAgeValue;
    private double? _transferStrengthValue;
    private double? _releaseTensileStrengthValue;
    private double? _heatCuringRiseValue;
    private bool _isProducersOwnPattern;
    private double? _initialStressValue;
    private bool _initialStressPerStrand;
    [Reactive] private string? _initialStressHint;
    private bool _allowsTransferCompressionIncrease;
    private SectionMemberResult? _result;
    private MemberReading? _openedAtTheGoverning;
    private bool _followingTheGoverning;
    private bool _choseStage;
    private double? _appPlacedX;
    [Reactive] private bool _showsStageInputs;
    [Reactive] private bool _showsComputed;
    [Reactive] private bool _needsInputs;
    private bool _needsInputsNow;
    private bool _drawable;
    private bool _editsInputsCard;
    [Reactive] private bool _readsReleaseTensileStrength;
    [Reactive] private bool _needsHumidity;
    [Reactive] private bool _needsCementClass;
    [Reactive] private bool _needsFreeEdges;
    [Reactive] private string? _humidityFigure;
    [Reactive] private string? _humidityTag;
    [Reactive] private string? _humidityByStage;
    [Reactive] private bool _humidityNotStated;
    [Reactive] private StagesLead? _stagesLead;
    [Reactive] private bool _canMoveUp;
    [Reactive] private bool _canMoveDown;
    [Reactive] private MemberReading? _reading;
    [Reactive] private bool _showsCard;
    [Reactive] private bool _cardCoversTheDrawing;
    private bool _placing;
    [Reactive] private PrecastMember? _member;
    [Reactive] private MemberRunState? _run;
    [Reactive] private bool _isRunning;
    [Reactive] private PrecastBasis? _basis;
    [Reactive] private string? _nameRefusal;
    [Reactive] private bool _isLengthOpen;
    [Reactive] private string? _lengthRefusal;
    [Reactive] private bool _selectsLength;
    [Reactive] private string? _profileSource;
    [Reactive] private bool _hasNoStrands;
    [Reactive] private string? _initialStressOffer;
    [Reactive] private string? _initialStressNote;
    [Reactive] private bool _initialStressNotStated;
    [Reactive] private string? _strandGradeSource;
    [Reactive] private string? _transferStrengthSource;
    [Reactive] private string? _transferAgeSource;
    [Reactive] private bool _offersProducersOwnPattern;
    [Reactive] private bool _concreteGradeNotStated;
    [Reactive] private MemberVerdictSurface? _standing;
    [Reactive] private bool _cementClassNotStated;
    [Reactive] private string? _freeEdgesNote;
    [Reactive] private bool _freeEdgesNotStated;
    [Reactive] private bool _isFireCode;
    private bool _isFireOn;
    private bool _isFireOnWithoutClass;
    private PrecastFire.Classed? _fireKeptWhileOff;
    [Reactive] private string? _maxCrackWidthNote;
    [Reactive] private bool _isTransferByStrength;
    [Reactive] private string? _transferAgeRefusal;
    [Reactive] private bool _isRefused;
    [Reactive] private string? _profileRefusal;
    [Reactive] private string? _refusalMessage;
    private double? _selfWeightFactorAtReleaseValue;
    private MemberVerdictSurface? _settled;

    /// <summary>
    /// If OpenEndBarEditor returns null, the field stays null and ??= tries again on the next read,
    /// so the editor appears once a member and basis exist.
    /// </summary>
    public MemberEndBarsEditor? LeftEndBars => _leftEndBars ??= OpenEndBarEditor(true);

    public MemberEndBarsEditor? RightEndBars => _rightEndBars ??= OpenEndBarEditor(false);

    private MemberEndBarsEditor? OpenEndBarEditor(bool left)
    {
        if (_sectionPagesFor is null || Member is not { } member || Basis is not { } basis) return null;

        // Each end-bar editor gets its own pages instance from the factory, separate from
        // SectionPages.
        var editor = new MemberEndBarsEditor(_sectionPagesFor(), left);
        // An edit replaces only the chosen end's bars and keeps the other end as it was. It
        // carries the label of the latest page edit held in _lastPageEdit.
        editor.Edited.Subscribe(endBars =>
            EditMember(EditDescriptors.EditPrecastMemberReinforcement(_lastPageEdit),
                m => m with
                {
                    Section = left
                        ? m.Section with { LeftEndBars = endBars }
                        : m.Section with { RightEndBars = endBars }
                }));
        // Shown before it is returned, so the first reader sees the current member rather than an
        // empty editor.
        editor.Show(member, basis);
        return editor;
    }

    public BeamFireExposure? FireExposure
    {
        get => _fireExposure;
        set
        {
            // Null and unchanged values are ignored, so choosing the same exposure again issues no
            // edit.
            if (value is not { } exposure || value == _fireExposure) return;
            // Only members with a classed fire take an exposure. Otherwise the field is not set
            // and the getter keeps its old value.
            if (Member is not { Fire: PrecastFire.Classed } member) return;

            _ = this.RaiseAndSetIfChanged(ref _fireExposure, value);
            // The lambda checks for a classed fire again because it runs on the member as it
            // stands when the edit applies. A member without one is returned unchanged.
            EditMember(EditDescriptors.SetPrecastMemberFireExposure(member.Name, FireCheckCopy.ExposureName(exposure)),
                m => m.Fire is PrecastFire.Classed classed ? m with { Fire = classed with { Exposure = exposure } } : m);
        }
    }

    private void ShowSection(PrecastMember member)
    {
        IsBeam = member.Section.IsParametricBeam;
        TakesBars = member.Section.TakesBars || member.Section.Kind.TakesBarLayers;
        IsSlabStrip = member.Section.IsSlabStrip;
        Kind = member.Section.Kind;
        // OwnStrandsMenuWidth is computed from IsSlabStrip and has no backing field, so it is
        // raised by hand after IsSlabStrip changes.
        this.RaisePropertyChanged(nameof(OwnStrandsMenuWidth));
        // Writes the backing field directly instead of going through FireExposure, so showing a
        // member never issues an edit. A fire that is not classed shows as null.
        _ = this.RaiseAndSetIfChanged(ref _fireExposure, (member.Fire as PrecastFire.Classed)?.Exposure, nameof(FireExposure));
        FireMenuClause = PrecastElementCopy.FireClauseFor(Kind);
        FireMenuExplained = PrecastElementCopy.FireExplainedFor(Kind);
        var leftEnd = member.Section.LeftEndBars?.Reinforcement ?? ReinforcementState.Empty;
        var rightEnd = member.Section.RightEndBars?.Reinforcement ?? ReinforcementState.Empty;
        BarsChip = member.Section.Kind.TakesBarLayers
            ? PrecastElementCopy.BarLayersChip(member.Section.BarLayers)
            : PrecastElementCopy.BarsChip(member.Section.Reinforcement);
        LeftEndBarsChip = PrecastElementCopy.BarsChip(leftEnd);
        RightEndBarsChip = PrecastElementCopy.BarsChip(rightEnd);
        // Kinds that take bar layers count as having bars when any layer exists. Other kinds count
        // plain reinforcement bars.
        HasNoBars = !(member.Section.Kind.TakesBarLayers
            ? member.Section.BarLayers is { Layers.Count: > 0 }
            : member.Section.Reinforcement.Bars.Count > 0);
        HasNoLeftEndBars = leftEnd.Bars.Count == 0;
        HasNoRightEndBars = rightEnd.Bars.Count == 0;
        HasNoEndBars = HasNoLeftEndBars && HasNoRightEndBars;
        // Links count as absent only when stirrups are disabled and there are no link zones.
        HasNoLinks = member.Section.Stirrups.IsEnabled == false && member.LinkZones.Count == 0;
        LinksChip = LinkZonesCopy.Chip(PrecastElementCopy.LinksChip(member.Section.Stirrups), member.LinkZones.Count);
    }

    private void ShowSectionPages(PrecastMember member, PrecastBasis basis)
    {
        // Parsed as (!TakesBars && !IsSlabStrip) || no factory. Members that take neither bars nor
        // a slab-strip layout show no pages.
        if (!TakesBars && !IsSlabStrip || _sectionPagesFor is null) return;
        // The section is compared by reference, so a new section record reloads the pages even
        // when it is equal in value. The basis is compared by value.
        if (ReferenceEquals(member.Section, _sectionOnThePages) && Equals(basis, _basisOnThePages)) return;

        if (SectionPages is null)
        {
            // Created once. Its subscriptions live as long as the pages and are not renewed when
            // later members are shown.
            var pages = _sectionPagesFor();
            // Keeps the label of the latest page edit, so the matching member edit carries the
            // same label.
            pages.Store.Edits.Subscribe(edit => _lastPageEdit = edit.Label);
            // Only changes caused by a user edit, undo or redo are copied into the member.
            pages.Store.StateChanges
                .Where(emission => emission.Cause is EditCause.UserEdit or EditCause.Undo or EditCause.Redo)
                .Subscribe(emission => TakeFromThePages(
                    emission.State.Reinforcement,
                    emission.State.Stirrups,
                    emission.State.Prestressing.Layout,
                    emission.State.SlabReinforcement));
            SectionPages = pages;
        }

        // Set before LoadState, so the bars grid fills bottom layers for parametric beams when the
        // state arrives.
        SectionPages.Bars.BarsGrid.FillsBeamBottomLayers = IsBeam;
        _sectionOnThePages = member.Section;
        _basisOnThePages = basis;
        SectionPages.Store.LoadState(member.Profile(basis), new SessionOrigin.NewProject());
        // Editors are re-shown only if they were already opened. Unopened ones pick up the member
        // when they are first read.
        _leftEndBars?.Show(member, basis);
        _rightEndBars?.Show(member, basis);
    }

    private void TakeFromThePages(ReinforcementState reinforcement, StirrupState stirrups, PrestressLayout layout, SlabReinforcementState barLayers)
    {
        if (Member is not { } member) return;

        // Slab strips take the prestress layout and bar layers from the pages. Other members take
        // reinforcement and stirrups.
        if (member.Section.IsSlabStrip)
        {
            // An empty layer set is stored as null, so it compares equal to a member that has no
            // bar layers and no edit is issued.
            var layers = barLayers.Layers.IsEmpty ? null : barLayers;
            // Unchanged values return early, so echoes from the pages do not add empty edits to
            // the history.
            if (Equals(member.Section.Prestressing.Layout, layout) && Equals(member.Section.BarLayers, layers)) return;
            EditMember(EditDescriptors.EditPrecastMemberReinforcement(_lastPageEdit),
                m => m with
                {
                    Section = m.Section with
                    {
                        Prestressing = m.Section.Prestressing with { Layout = layout },
                        BarLayers = layers
                    }
                });
            return;
        }

        // Skips the edit when both reinforcement and stirrups already equal the member's values.
        if (Equals(member.Section.Reinforcement, reinforcement) && Equals(member.Section.Stirrups, stirrups)) return;
        EditMember(EditDescriptors.EditPrecastMemberReinforcement(_lastPageEdit),
            m => m with { Section = m.Section with { Reinforcement = reinforcement, Stirrups = stirrups } });
    }

    public MemberToppingEditor ToppingEditor { get; }

    public void Dispose()
    {
        // Withdraws any link-zone design this tab offered to the drawing.
        Drawing.LinkZones.OfferDesign(null);
        SectionPages?.Dispose();
        _leftEndBars?.Dispose();
        _rightEndBars?.Dispose();
        ToppingEditor.Dispose();
        // The handler is detached before the picker is disposed.
        ConcreteGradePicker.GradeSelected -= PickConcreteGrade;
        ConcreteGradePicker.Dispose();
        Table.Dispose();
        Assumptions?.Dispose();
    }

    private void ShowTopping(PrecastMember member)
    {
        var topping = member.Topping;
        HasNoTopping = topping is null;
        Topping = topping is null ? "none" : PrecastToppingCopy.ChipValue(topping);
        ToppingEditor.Show(topping, member.DaysBeforeTheToppingActsWithTheSlab);
        var geometry = member.Section.Geometry;
        ToppedSection = new ZalroNo.Section.Core.MemberEngine.SectionDrawing.Whole(
            StructuralToppingOf.With(geometry, topping?.ToSectionState()),
            SectionPreviewOf.Strands(member.Section.Prestressing.Layout, geometry.OverallWidth));
        ToppedSectionBars = SectionPreviewOf.Bars(member.Section.Reinforcement);
        // The topping is cast when Erection starts and acts with the slab when FinalShort starts.
        double castAt = member.Stages.StartAge_days(Stage.Erection);
        double compositeAt = member.Stages.StartAge_days(Stage.FinalShort);
        ToppingTimeline = topping is null ? null : PrecastToppingCopy.Timeline(castAt, compositeAt);
        // Notes a moved final-short stage only when it now starts later than the topping's
        // recorded start. For example, moved from 28 with compositeAt 35 gives a note, while
        // compositeAt 28 gives null.
        ToppingFinalShortMoved = topping?.MovedFinalShortFrom_days is { } movedFrom && compositeAt > movedFrom
            ? PrecastToppingCopy.FinalShortMoved(movedFrom, compositeAt, castAt)
            : null;
        // A mesh fault takes precedence. Otherwise a topping with no hardening time is refused,
        // for example castAt 40 and compositeAt 40.
        ToppingRefusal = topping?.MeshFault(member.Section.Geometry.OverallWidth)
            ?? (topping is not null && compositeAt <= castAt ? PrecastToppingCopy.NoTimeToHarden(castAt) : null);
    }

    public ZalroNo.Section.Core.ViewModels.Strands.StrandPatternLibraryViewModel OwnStrandPatterns { get; }

    /// <summary>
    /// Emits a fresh pattern section each time Member or OwnStrandSize changes.
    /// </summary>
    System.IObservable<StrandPatternSection?> IStrandPatternHost.Section =>
        this.WhenAnyValue(x => x.Member, x => x.OwnStrandSize)
            .Select(next => OwnPatternSection(next.Item1, next.Item2));

    StrandPatternSection? IStrandPatternHost.CurrentSection => OwnPatternSection(Member, OwnStrandSize);

    /// <summary>
    /// Returns null when there is no member or its geometry gives no own-strand frame.
    /// </summary>
    private static StrandPatternSection? OwnPatternSection(PrecastMember? member, OwnStrandSizeOption? size)
    {
        if (member?.Section is not { } section || OwnStrandLayout.FrameOf(section.Geometry) is null) return null;

        // Uses the chosen size first, then the discrete layout's strand diameter, then 15.7 mm.
        double diameter_mm = size?.Diameter_mm
            ?? (section.Prestressing.Layout as DiscreteStrands)?.IndividualStrandDiameter_mm
            ?? 15.7;
        return new StrandPatternSection(section.Geometry, section.Prestressing, null, diameter_mm);
    }

    void IStrandPatternHost.ApplySavedPattern(StrandPatternSubset subset)
    {
        if (Member is not { } member || OwnStrandLayout.FrameOf(member.Section.Geometry) is null) return;

        // Applies the saved pattern to the member's current prestressing using the subset's units,
        // placement and anchor.
        var patterned = SavedStrandPatternApply.ApplyTo(subset.Pattern, member.Section.Prestressing, subset.Units, subset.Placement, subset.Anchor);
        // Own layouts place single strands. An empty result, a non-discrete layout or any strand
        // count other than 1 is refused.
        if (patterned.Layout is not DiscreteStrands { IsEmpty: false } strands ||
            strands.Strands.Any(strand => strand.StrandCount != 1))
        {
            OwnStrandsRefusal = "The pattern was not applied: it bundles strands in ducts, and an own layout places single strands. Apply a pattern of single strands.";
            return;
        }

        // The diameter must match a listed size, and every strand's area must lie within 0.5 mm²
        // of that size's catalog area, so mixed sizes are refused.
        if (OwnStrandSizeOption.Of(strands.IndividualStrandDiameter_mm) is not { } size ||
            strands.Strands.Any(strand => Math.Abs(strand.A_p_strand_mm2 - StrandSizeCatalog.AreaOf(size.Diameter_mm).Value) > 0.5))
        {
            OwnStrandsRefusal = "The pattern was not applied: an own layout holds one strand size, and this pattern's strands are of another or of several. Apply a pattern of one strand size.";
            return;
        }

        // The flag stops the setter from re-placing the old rows at the new size. The finally
        // block resets it even if the assignment throws.
        _showingOwnStrands = true;
        try { OwnStrandSize = size; }
        finally { _showingOwnStrands = false; }
        // Only the pattern's X and Y positions are kept. The third field is left at its default.
        PlaceOwnStrands(strands.Strands.Select(strand => new OwnStrandEdit(strand.X, strand.Y, default)).ToImmutableArray(), null);
    }

    /// <summary>
    /// A slab strip gives 760; otherwise 500 when debonding is shown, else 340.
    /// </summary>
    public double OwnStrandsMenuWidth => IsSlabStrip ? 760 : ShowsOwnStrandDebonding ? 500 : 340;

    public ImmutableArray<OwnStrandSizeOption> OwnStrandSizes => OwnStrandSizeOption.All;

    public OwnStrandSizeOption? OwnStrandSize
    {
        get => _ownStrandSize;
        set
        {
            if (Equals(_ownStrandSize, value)) return;
            _ = this.RaiseAndSetIfChanged(ref _ownStrandSize, value);
            // Changing the size re-places the existing rows at the new diameter. This is skipped
            // during pattern application or when there are no rows.
            if (!_showingOwnStrands && OwnStrandRows.Count > 0) PlaceOwnStrands(Positions(), null);
        }
    }

    public System.Windows.Input.ICommand FixStrandCoverViolationCommand => null!;
    public System.Windows.Input.ICommand IgnoreStrandCoverViolationCommand => null!;
}
