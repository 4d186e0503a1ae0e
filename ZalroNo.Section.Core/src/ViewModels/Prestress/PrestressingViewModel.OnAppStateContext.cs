/*
 * Presents the prestressing section of the shared app state as bindable rows, options and
 * warnings, and turns strand edits into state updates. The constructor subscribes to the state
 * stream to keep strand and load-case rows, command availability, the bundling warning and the
 * hollow-core flag in step with each new state. Edit methods never change rows directly: each
 * sends a labelled transform of the whole state through the context, and the rows change only when
 * the resulting state comes back through the stream. LegalXColumnsFor scans the section for x
 * positions where a strand of a given footprint could sit, mirrored about an axis.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Linq;
using System.Windows.Input;

using ZalroNo.Desktop.Reactive;
using ZalroNo.Desktop.ViewModels;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Core.Validation;
using ZalroNo.UI.Models;

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public partial class PrestressingViewModel : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost, IDisposable
{
    public PrestressingViewModel(AppStateContext context, IDialogService? dialogService = null)
    {
        _context = context;
        _dialogService = dialogService;

        BuildUiSessionCommands();

        RelaxationOptions = new[] { RelaxationClass.Class1, RelaxationClass.Class2, RelaxationClass.Class3 };
        StrandReleaseOptions = new[] { StrandRelease.GradualRelease, StrandRelease.FlameCutting };

        // Rows are matched to strands by Id, so an existing row is updated in place and only new
        // Ids get a new row; each new row gets this view model as its edit host.
        this.RegisterSerialDisposable(
            StrandRows.SyncFrom(
                _stateSubject.Select(s => DiscreteStrandsOf(s.Prestressing)),
                state => state.Id,
                (row, state) => row.UpdateFrom(state),
                () => new StrandRowViewModel(this, _tightenOnWorkspaceSettle, RemoveStrandAsync)));

        // Each collection change rebuilds one merged stream of every current row's
        // ShowCoverViolationChip, and Switch drops the previous merge so removed rows stop
        // triggering. StartWith covers the rows present before any change. The 100 ms throttle
        // turns a burst of chip changes into a single UpdatePlacementDots call.
        this.RegisterSerialDisposable(
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => ((INotifyCollectionChanged)StrandRows).CollectionChanged += h,
                    h => ((INotifyCollectionChanged)StrandRows).CollectionChanged -= h)
                .Select(_ => 0)
                .StartWith(0)
                .Select(_ => StrandRows.ToList()
                    .Select(row => row.WhenAnyValue(r => r.ShowCoverViolationChip))
                    .Merge())
                .Switch()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .Subscribe(_ => UpdatePlacementDots()));

        LoadCaseRows.SyncFrom(
            _stateSubject.Select(s => s.LoadCombinations),
            lc => lc.Id,
            (vm, lc) => vm.UpdateFrom(lc),
            lc => new LoadCaseItemViewModel(lc));

        // DistinctUntilChanged limits requery to the moments when the section gains its first
        // strand or loses its last one, not every strand edit.
        this.RegisterSerialDisposable(
            _stateSubject
                .Select(s => DiscreteStrandsOf(s.Prestressing).Count > 0)
                .DistinctUntilChanged()
                .Subscribe(_ => CommandManager.InvalidateRequerySuggested()));

        this.RegisterSerialDisposable(
            _stateSubject
                .Select(s => s.Prestressing.IsPrestressed)
                .DistinctUntilChanged()
                .Subscribe(_ => CommandManager.InvalidateRequerySuggested()));

        // The warning applies only to a pre-tensioned system with at least one strand whose
        // StrandCount exceeds 1; any other state clears the text to an empty string.
        this.RegisterSerialDisposable(
            _stateSubject
                .Select(s => (
                    Kind: DecomposeSystem(s.Prestressing.System).Item1,
                    Bundled: DiscreteStrandsOf(s.Prestressing).Any(st => st.StrandCount > 1)))
                .Select(t => t.Kind == TendonSystemKind.PreTensioned && t.Bundled
                    ? "A pre-tensioned tendon holds a single strand. To bundle more than one strand in a duct, choose a post-tensioned system."
                    : string.Empty)
                .Subscribe(text => PrestressingConfigurationWarningText = text));

        SyncPrestressPanel();

        // The initial value is read from Selected so the property holds a value before the stream
        // emits.
        _isHollowCore = _stateSubject
            .Select(s => s.IsSlab)
            .DistinctUntilChanged()
            .ToProperty(this, vm => vm.IsHollowCore, initialValue: Selected.IsSlab);
    }

    public PrestressingViewModel()
        : this(AppStateContext.Current)
    {
    }

    public ReadOnlyObservableCollection<StrandRowViewModel> StrandRows => _strandRows;

    public ReadOnlyObservableCollection<LoadCaseItemViewModel> LoadCaseRows => _loadCaseRows;

    public IReadOnlyList<RelaxationClass> RelaxationOptions { get; }

    public IReadOnlyList<StrandRelease> StrandReleaseOptions { get; }

    public bool IsHollowCore => _isHollowCore.Value;

    public void ReleaseStrand(StrandRowViewModel row)
    {
        _context.Dispatch(
            AppEvents.PrestressingEdited.Instance,
            $"Release {row.Id}",
            state => state with
            {
                Prestressing = WithDiscreteStrands(
                    state.Prestressing,
                    strands => strands.RemoveAll(st => st.Id == row.Id)),
            });
    }

    /// <summary>
    /// A null or empty list returns without sending anything, so no empty step is recorded. The Ids
    /// go into a set for lookup; duplicates collapse there but still count in the label.
    /// </summary>
    public void RemoveSelectedStrands(IReadOnlyList<Guid> ids)
    {
        if (ids is null || ids.Count == 0)
        {
            return;
        }

        var idSet = new HashSet<Guid>(ids);

        _context.Dispatch(
            AppEvents.PrestressingEdited.Instance,
            $"Remove {ids.Count} strands",
            state => state with
            {
                Prestressing = WithDiscreteStrands(
                    state.Prestressing,
                    strands => strands.RemoveAll(st => idSet.Contains(st.Id))),
            });
    }

    /// <summary>
    /// Opens a moment group on the context, which EndStrandEdit closes.
    /// </summary>
    public void BeginStrandEdit() => _context.BeginMomentGroup();

    public void EndStrandEdit() => _context.EndMomentGroup();

    public void AddStrandAtColumns(IReadOnlyList<double> columnsX, double y)
    {
        if (columnsX is null || columnsX.Count == 0)
        {
            return;
        }

        // Every column is seeded at the same y, and the seeding reads state.Prestressing inside
        // the transform, so the new strands are based on the state the edit is applied to.
        _context.Dispatch(
            AppEvents.PrestressingEdited.Instance,
            $"Add {columnsX.Count} strand(s)",
            state =>
            {
                return state with
                {
                    Prestressing = WithDiscreteStrands(
                        state.Prestressing,
                        strands => strands.AddRange(columnsX.Select(x => SeedStrandAt(state.Prestressing, x, y)))),
                };
            });
    }

    /// <summary>
    /// The usable area is the section bounds shrunk by half the footprint on each side, and by
    /// cover plus half the footprint top and bottom. For example, cover 40 and footprint 20 give
    /// yMin 50, and a height of 500 gives yMax 450. A negative footprint throws.
    /// </summary>
    public IReadOnlyList<double> LegalXColumnsFor(double axisX, double footprint)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(footprint);

        var c = Selected.Geometry.CoverSameMaterial;

        double[] PairedColumn(double x)
        {
            const double tolerance = 1;
            return Math.Abs(x - axisX) < tolerance ? [axisX] : [x, 2 * axisX - x];
        }

        Func<double, bool> isRightColumn = x => x <= axisX + 1;
        Func<double, double> mirrored = x => 2 * axisX - x;

        var bounds = Selected.Geometry;
        var height = bounds.OverallHeight;
        var xMin = Math.Min(bounds.XMinimum, bounds.XMaximum) + footprint / 2;
        var xMax = Math.Max(bounds.XMinimum, bounds.XMaximum) - footprint / 2;
        var yMin = c + footprint / 2;
        var yMax = height - yMin;

        var environment = _designInputs.Exposure;
        var occupied = OccupancyCollisionObstacles.FromState(Selected);
        // When strands are discrete, obstacles that the grouping excludes as a substitution pair
        // are removed, so those strands do not block their own candidate slots.
        if (Selected.Prestressing.Layout is DiscreteStrands discrete)
        {
            var grouping = ZalroNo.Section.DesignCodes.Eurocode2.TendonReinforcementGrouping
                .FromTransferredSystem(Selected.Prestressing.System);
            occupied = occupied.RemoveResident(candidate => grouping.ExcludesSubstitutionPair(
                Selected.Prestressing.System,
                candidate.Px,
                candidate.Py,
                discrete.Grade));
        }

        var obstacles = occupied.ForSafaSmeared(footprint, environment);
        var kind = Selected.MemberType == ZalroNo.Section.DesignCodes.Loads.MemberType.PostTensionedBeam
            ? ElementKind.PostTensioned
            : ElementKind.Reinforcement;

        var rule = ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.TeNumRule(_designInputs);
        // A strand diameter enters the spacing limit only for pre-tensioned systems; other systems
        // use 0.
        var d_g = Selected.Prestressing.System is TendonSystem.PreTensioned p
            ? rule.NominalStrandDiameter_mm(p)
            : 0;
        // Rounds footprint plus the code spacing limit up to a multiple of 5. For example, 15.2 +
        // 20 = 35.2 gives a row pitch of 40.
        double verticalDirection(ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.SpacingDirection direction) =>
            Math.Ceiling((footprint + direction.Limit_mm(rule, footprint, d_g)) / 5d) * 5d;

        var minY = yMin;
        var rowPitch = verticalDirection(
            Selected.MemberType == ZalroNo.Section.DesignCodes.Loads.MemberType.PostTensionedBeam
                ? ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.SpacingDirection.Vertical
                : ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.SpacingDirection.PairVertical);
        var maxY = yMax;

        Func<double, double, bool> isClear = ClearOfTheSection;

        const double xStepWide = 100;
        var xs = new SortedSet<double>();
        // Candidate columns are tried every 100 units from xMin; the 1e-6 margin keeps a column
        // that lands exactly on xMax after floating-point steps.
        for (var x = xMin; x <= xMax + 1e-6; x += xStepWide)
        {
            A(x);
        }

        // If the step never fits, only the midpoint is tried. When xMin exceeds xMax, that
        // midpoint fails the bounds check and the result is empty.
        if (xs.Count == 0)
        {
            A((xMin + xMax) / 2);
        }

        return xs.ToList();

        // A column is kept if it is clear at any anchor row. Off-axis columns are tested with
        // their mirror partner, and the SortedSet removes duplicates and returns them in ascending
        // order.
        void A(double x)
        {
            foreach (var y in AnchorRows())
            {
                foreach (var near in PairedColumn(x).Where(candidate => isClear(candidate, y)))
                {
                    xs.Add(near);
                }
            }
        }

        IEnumerable<double> AnchorRows()
        {
            for (var slotY = minY; slotY <= maxY + 1e-6; slotY += rowPitch)
            {
                yield return slotY;
            }
        }

        // Builds a throwaway disk with a fresh Id; the slot is legal only if the validator reports
        // no issues against the smeared obstacles.
        bool SlotNearPointLegal(double x, double y) =>
            ReinforcementPlacementValidator.ValidateCandidate(
                new OccupancyDisk(Guid.NewGuid(), x, y, footprint, kind),
                obstacles,
                environment).Count == 0;

        bool ClearOfTheSection(double x, double y)
        {
            if (!(xMin - 1e-6 <= x && x <= xMax + 1e-6 && yMin - 1e-6 <= y && y <= yMax + 1e-6))
            {
                return false;
            }

            // Points with x no greater than axisX + 1 are checked at their mirror image. With axis
            // 0, x = -100 is checked at 100, so both partners of a pair get the same verdict.
            var slotX = isRightColumn(x) ? mirrored(x) : x;
            return SlotNearPointLegal(slotX, y);
        }
    }

    private string? _prestressingConfigurationWarningText;

    public string? PrestressingConfigurationWarningText { get => _prestressingConfigurationWarningText; private set => SetField(ref _prestressingConfigurationWarningText, value); }

    private LoadCaseItemViewModel? _selectedCaseCombination;

    /// <summary>
    /// The setter does not store the value itself; it passes it to HandleSelectedCombo.
    /// </summary>
    public LoadCaseItemViewModel? SelectedCaseCombination
    {
        get => _selectedCaseCombination;
        set => HandleSelectedCombo(value);
    }

    private void SetStrandPatternPick(StrandPatternPick pick)
    {
        ArgumentNullException.ThrowIfNull(pick);

        // The label records how many vertices the pick has; the pick itself produces the new
        // prestressing state.
        _context.Apply(
            AppEvents.PrestressingEdited.Instance,
            $"Set polygon ({pick.Vertices.Length})",
            state => state with { Prestressing = pick.ApplyTo(state.Prestressing) });
    }

    private void DispatchSubset(StrandPatternSubset subset)
    {
        ArgumentNullException.ThrowIfNull(subset);

        // The saved pattern is applied with the subset's units, placement and anchor, and the
        // pattern name goes into the step label.
        _context.Dispatch(
            AppEvents.PrestressingEdited.Instance,
            $"Saved pattern \"{subset.Pattern.Name}\"",
            state => state with
            {
                Prestressing = ZalroNo.Section.Core.StrandPatterns.SavedStrandPatternApply.ApplyTo(
                    subset.Pattern,
                    state.Prestressing,
                    subset.Units,
                    subset.Placement,
                    subset.Anchor),
            });
    }

    /// <summary>
    /// Empties the discrete strand list and also sets StrandPattern to null, so no pattern stays
    /// attached to the cleared section.
    /// </summary>
    public void RemoveAllStrands() => _context.Dispatch(
        AppEvents.PrestressingEdited.Instance,
        "Clear pattern",
        state => state with
        {
            Prestressing = WithDiscreteStrands(state.Prestressing, _ => ImmutableList<StrandState>.Empty)
                with
                {
                    StrandPattern = null,
                },
        });
}
