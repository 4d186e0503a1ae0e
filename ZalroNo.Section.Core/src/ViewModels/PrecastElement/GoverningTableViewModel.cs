using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Every row of the governing table, as it is alive at the moment: the legible head of the panel —
/// the rows that govern, the checks that were covered and pass, the covered work shown once as the
/// reasons — and the inspector, which is only ever opened among the governing rows. Built once per
/// run (the winner for each cell, and thereby the drill file, are fixed at that point); a clause pick
/// only moves one row, one count and the inspector. The rows below the line are not passes — they
/// are work the program listed but did not do — so they carry no count, no mark and no supplement:
/// a panel that calls "not checked" an unverified number would be calling itself short.
///</summary>
public sealed partial class GoverningTableViewModel : ReactiveObject, IDisposable
{
    private readonly System.Action<GoverningRowViewModel> _pick;
    private readonly ObservableCollection<InspectorCheck> _shown = [];
    private readonly ObservableCollection<InspectorCheck> _information = [];
    private readonly Dictionary<InspectorCheck, IDisposable> _held = [];
    private MemberReading? _reading;
    private PrecastBasis? _basis;
    /// <summary>
    /// Starts true because nothing is pending before the first Show.
    /// </summary>
    private bool _attached = true;
    private bool _inspects;
    private System.Collections.Immutable.ImmutableArray<(GoverningRowViewModel Row, bool Information, string? Group)> _inspectorOrder = System.Collections.Immutable.ImmutableArray<(GoverningRowViewModel Row, bool Information, string? Group)>.Empty;

    [Reactive]
    private System.Collections.Immutable.ImmutableArray<GoverningRowViewModel> _rows = System.Collections.Immutable.ImmutableArray<GoverningRowViewModel>.Empty;

    [Reactive]
    private bool _hasRows;

    [Reactive]
    private string _count = "";

    [Reactive]
    private string? _ulsLine;

    [Reactive]
    private GoverningRowViewModel? _lead;

    [Reactive]
    private string _clause = "";

    [Reactive]
    private System.Collections.Immutable.ImmutableArray<GoverningRowViewModel> _failures = System.Collections.Immutable.ImmutableArray<GoverningRowViewModel>.Empty;

    [Reactive]
    private bool _hasFailures;

    [Reactive]
    private string _failureStep = "";

    [Reactive]
    private string? _notSolved;

    [Reactive]
    private System.Collections.Immutable.ImmutableArray<string> _notCovered = System.Collections.Immutable.ImmutableArray<string>.Empty;

    [Reactive]
    private bool _hasNotCovered;

    [Reactive]
    private System.Collections.Immutable.ImmutableArray<NotCheckedGroupViewModel> _notChecked = System.Collections.Immutable.ImmutableArray<NotCheckedGroupViewModel>.Empty;

    [Reactive]
    private bool _hasNotChecked;

    [Reactive]
    private string _notCheckedHeading = "";

    [Reactive]
    private NotCheckedGroup? _byTest;

    [Reactive]
    private bool _hasByTest;

    [Reactive]
    private string _byTestHeading = "";

    [Reactive]
    private bool _isByTestOpen;

    [Reactive]
    private System.Collections.Immutable.ImmutableArray<WaitingCheckViewModel> _waiting = System.Collections.Immutable.ImmutableArray<WaitingCheckViewModel>.Empty;

    [Reactive]
    private bool _hasWaiting;

    [Reactive]
    private bool _stepsFailures;

    [Reactive]
    private bool _isNotCheckedOpen;

    [Reactive]
    private string? _placeholder;

    [Reactive]
    private bool _isStale;

    [Reactive]
    private GoverningRowViewModel? _picked;

    public GoverningTableViewModel(System.Action<GoverningRowViewModel> pick)
    {
        _pick = pick ?? throw new System.ArgumentNullException(nameof(pick));
        ShownRows = new ReadOnlyObservableCollection<InspectorCheck>(_shown);
        InformationRows = new ReadOnlyObservableCollection<InspectorCheck>(_information);
    }

    /// <summary>
    /// The case's bundle, shared rather than carried in the reading: opening a row's calculation walks
    /// the same checks this throws away.
    /// </summary>
    internal MemberAssumptions? Assumptions { get; set; }

    /// <summary>
    /// The supplement is DEFINED from the panel: opening a row's calculation walks the whole reading, and
    /// a panel that is not open walks none of it. Attaching can only run once — translating every check
    /// of a case up front did it for a table that is a test. Earlier set than <see cref="Show"/>,
    /// because a panel opened over a reading already on hand — the case was run while it was closed — has to bind what it shows.
    /// </summary>
    public bool Inspects
    {
        get => _inspects;
        set
        {
            _inspects = value;
            // Attaches only on opening with a rebind pending; closing, or opening again after an
            // attach, does nothing.
            if (value && !_attached)
            {
                Attach();
            }
        }
    }

    /// <summary>
    /// What the panel draws of it — each member the holder built once for the reading already on screen,
    /// so a run that has nothing to say about a check keeps on saying what it was already saying. Opening
    /// supplements what is shown rather than refilling the list, so the scroll survives arriving only once
    /// the panel is.
    /// </summary>
    public ReadOnlyObservableCollection<InspectorCheck> ShownRows { get; }

    /// <summary>
    /// What was run but neither passes nor fails: assembled but never compared, cover not recorded,
    /// checked over the space above the upper cloud used for the cloud ends. The head still says
    /// what the run did not give an account of.
    /// </summary>
    public ReadOnlyObservableCollection<InspectorCheck> InformationRows { get; }

    /// <summary>The work the list folds away rather than deletes — so an empty list that still folds means checks she will see.</summary>
    public bool HasFolded => HasNotChecked || HasByTest;

    /// <summary>
    /// Builds the rows for one run. The checks the reading, the run state and the inspector binding are
    /// fixed at that point; picking them afterwards only selects.
    /// </summary>
    public void Show(MemberReading? reading, PrecastBasis basis, bool isStale, MemberVerdict verdict)
    {
        System.ArgumentNullException.ThrowIfNull(basis);
        System.ArgumentNullException.ThrowIfNull(verdict);
        // A finished run shows what it decided, state and all; a running or freshly opened panel shows
        // the governing clause alone, which is its identity — pass or fail has no meaning until the run
        // has handed back its sections.
        IsStale = isStale && reading is not null;
        Placeholder = reading is not null
            ? null
            : isStale ? "The checks appear when the run finishes." : "The checks appear once the member runs.";
        // The same reading and an equal basis leave the rows and the inspector as they are; only
        // the stale flag and placeholder above are refreshed.
        if (ReferenceEquals(reading, _reading) && Equals(basis, _basis))
        {
            return;
        }

        _reading = reading;
        _basis = basis;
        if (reading is null)
        {
            Rows = System.Collections.Immutable.ImmutableArray<GoverningRowViewModel>.Empty;
            _inspectorOrder = System.Collections.Immutable.ImmutableArray<(GoverningRowViewModel, bool, string?)>.Empty;
            _attached = true;
            // A stale panel keeps its inspector lists, so whatever was open stays until a new
            // reading replaces it.
            if (!isStale)
            {
                // A member that did not run holds no checks; a finished run's checks are gone with it
                // (a stale panel is deliberately told nothing provisional).
                var gone = _shown.Concat(_information).ToList();
                _shown.Clear();
                _information.Clear();
                Retire(gone);
            }
            HasRows = false;
            Count = "";
            UlsLine = null;
            Lead = null;
            Clause = "";
            Failures = System.Collections.Immutable.ImmutableArray<GoverningRowViewModel>.Empty;
            HasFailures = false;
            FailureStep = "";
            NotSolved = null;
            NotChecked = System.Collections.Immutable.ImmutableArray<NotCheckedGroupViewModel>.Empty;
            HasNotChecked = false;
            NotCheckedHeading = "";
            ByTest = null;
            HasByTest = false;
            ByTestHeading = "";
            // HasFolded is computed from two other properties, so its change has to be raised by
            // hand.
            this.RaisePropertyChanged(nameof(HasFolded));
            Waiting = System.Collections.Immutable.ImmutableArray<WaitingCheckViewModel>.Empty;
            HasWaiting = false;
            StepsFailures = false;
            NotCovered = System.Collections.Immutable.ImmutableArray<string>.Empty;
            HasNotCovered = false;
            Picked = null;
            return;
        }

        var safetyClass = basis.DesignCode.SafetyClassCode;
        var gammaD = PrecastElementCopy.GammaD(basis);
        var table = GoverningTable.Of(reading);
        var notRun = table.Where(row => row.CanApply && NotCheckedPanelProjection.GroupOf(row.Check) == NotCheckedGroupKind.ByTest).ToImmutableArray();
        var information = table.Where(row => row.CanApply && NotCheckedPanelProjection.GroupOf(row.Check) != NotCheckedGroupKind.ByTest).ToImmutableArray();
        // The pick is read before Rows is replaced and matched again below by check type and
        // display name, because the old row objects do not survive the rebuild.
        var pickedCheck = Picked?.Check;
        // Rows is built from information in the same order, so the zip below pairs each table row
        // with its own view model.
        Rows = ImmutableCollectionsMarshal.AsImmutableArray(information.Select(row => new GoverningRowViewModel(row, safetyClass, gammaD, this)).ToArray());
        // A cell the check covers but could not state: folded under one reason, not printed once per
        // location — the full prose is one click away, and stays there (see NotCheckedProjection).
        // What the check does not cover at all stays wherever it was thought of: it is a statement
        // the program had to make, not work it shrugged off.
        var folded = table.Where(row => !row.CanApply && row.Absent is not Absence.NotStated).ToImmutableArray();
        Waiting = WaitingCheckViewModel.Of(GoverningTable.Placed(reading));
        HasWaiting = !Waiting.IsEmpty;
        NotChecked = NotCheckedGroupViewModel.Of(folded);
        HasNotChecked = !folded.IsEmpty;
        NotCheckedHeading = GoverningTableCopy.NotCheckedGroup(folded);
        // The ByTest entries fold before any row becomes observable, exactly as the trailing groups
        // above do: a row that leaves re-seats every row below it, so they never enter the governing
        // rows at all.
        ByTest = NotCheckedPanelProjection.ByTestGroup(notRun.Select(row => row.Check));
        HasByTest = ByTest is not null;
        ByTestHeading = ByTest is null ? "" : $"{ByTest.Heading}, {ByTest.CountLabel}";
        // Raised here too, after both of its inputs have been set.
        this.RaisePropertyChanged(nameof(HasFolded));
        HasRows = !Rows.IsEmpty;
        // Order owns the inspector; governing status is a property of the row, so the
        // section after the line is placed without some second zip of the two rows. Within a group
        // the governing row comes first, then the rest by descending utilization.
        var grouped = information.Zip(Rows)
            .OrderBy(pair => CheckGroups.Of(pair.First))
            .ThenBy(pair => pair.Second == Rows[0] ? 0 : 1)
            .ThenByDescending(pair => GoverningTable.Utilization(pair.First))
            .ToList();
        string notRunHeading = CheckGroups.NotRunHeading(
            grouped.Count(pair => CheckGroups.Of(pair.First) == CheckGroups.Failing),
            grouped.Count(pair => CheckGroups.Of(pair.First) == CheckGroups.NotRun),
            CheckGroups.NoFigure(information));
        // When no pair is in group 1, FirstOrDefault returns a default tuple whose Second is null,
        // so no row gets the not-run heading.
        GoverningRowViewModel? firstNotRun = grouped.FirstOrDefault(pair => CheckGroups.Of(pair.First) == CheckGroups.NotRun).Second;
        // Each entry holds the row, whether it goes to the information list (group 3), and a
        // heading that only the first group-1 row carries.
        _inspectorOrder = ImmutableCollectionsMarshal.AsImmutableArray(grouped.Select(pair => (pair.Second, CheckGroups.Of(pair.First) == CheckGroups.Information, pair.Second == firstNotRun ? notRunHeading : null)).ToArray());
        // Marks the inspector as pending, so the next Attach rebinds it, either from the end of
        // this method or from Inspects once the panel opens.
        _attached = false;
        // The total includes the checks folded under ByTest, but only the information rows count
        // toward the failing figure.
        Count = GoverningTableCopy.Count(information.Length + notRun.Length, information.Count(row => row.FailsOrCouldNotBeChecked));

        var uls = GoverningTable.GoverningUls(information);
        UlsLine = uls is null
            ? null
            : GoverningTableCopy.UlsLine(uls.Equation, safetyClass, gammaD, PrecastElementCopy.PermanentBasis(basis.PermanentFactors));
        Lead = Rows.IsEmpty ? null : Rows[0];
        Clause = Lead is null ? "" : ResultText.Clause(Lead.Check.Ec2Paragraph);
        Failures = ImmutableCollectionsMarshal.AsImmutableArray(Rows.Where(row => row.Fails).ToArray());
        HasFailures = !Failures.IsEmpty;
        StepsFailures = Failures.Length > 1;
        // Before any pick the step shows the failure total without a position.
        FailureStep = StepOf(null);
        var notSolvedRuns = NotSolvedRuns(reading);
        NotSolved = notSolvedRuns.IsEmpty
            ? null
            : GoverningTableCopy.NotSolved(notSolvedRuns.Sum(run => run.Sections), ImmutableCollectionsMarshal.AsImmutableArray(notSolvedRuns.Select(run => (run.FromX, run.ToX, run.Stage)).ToArray()));
        NotCovered = reading.NotCovered;
        HasNotCovered = !reading.NotCovered.IsEmpty;

        // Cleared first, so a pick with no matching row in the new table ends with nothing picked.
        Picked = null;
        if (pickedCheck is not null)
        {
            Mark(Rows.FirstOrDefault(row => row.Check.CheckType == pickedCheck.CheckType && row.Check.DisplayName == pickedCheck.DisplayName));
        }

        if (_inspects)
        {
            Attach();
        }
    }

    // Every row leaves wearing its supplement: the per-check bundles come off
    // each row's provider, the comparison loads off the holder. A member that survives
    // rebinding keeps any tab it already showed.
    private void Attach()
    {
        // Every check now listed can be claimed again; whatever is left unclaimed after the loop
        // is retired below.
        var free = _shown.Concat(_information).ToList();
        foreach (var row in Rows)
        {
            row.Attach(Claim(free, row.Check));
        }

        // Group headings are reapplied on every attach, since a reused row may have carried
        // another heading before.
        foreach (var (row, _, group) in _inspectorOrder)
        {
            row.Inspected.GroupHeading = group;
        }

        // Shown first, as the legible list is built — the supplements below extend it rather than
        // establish it, and the scroll holds either way; a row already showing keeps its scroll.
        HoldInOrder(_shown, _inspectorOrder.Where(order => !order.Information).Select(order => order.Row.Inspected).ToList());
        HoldInOrder(_information, _inspectorOrder.Where(order => order.Information).Select(order => order.Row.Inspected).ToList());
        Retire(free);
        _attached = true;
    }

    public void Dispose()
    {
        _shown.Clear();
        _information.Clear();
        // Retire also disposes each check's row, not only its details handle.
        Retire([.. _held.Keys]);
    }

    /// <summary>
    /// The same row, updated, when the held one still makes that claim or one indistinguishable from it;
    /// an open or pinned row also gets its details refreshed. A new check the holder has not seen is
    /// built here, with its details loaded only when it is opened.
    /// </summary>
    private InspectorCheck Claim(List<InspectorCheck> free, DesignCheckResult check)
    {
        // The first held check that takes this result in place is reused and removed from the
        // pool, so two rows never share one InspectorCheck.
        int held = free.FindIndex(held => InspectorCheck.TakesInPlace(held.Row, check));
        if (held < 0)
        {
            var row = Assumptions?.RowOf(check) ?? new DesignCheckRowViewModel(check);
            var made = new InspectorCheck(row);
            // The handle for loading details on open is kept so Retire and Dispose can release it
            // with the check.
            _held[made] = InspectorCheck.LoadsDetailsWhenOpened(row);
            return made;
        }

        var answer = free[held];
        free.RemoveAt(held);
        answer.Row.UpdateFromResult(check);
        // Only an open or pinned row reloads its details now; the rest load them when opened.
        if (answer.Row.IsAnyPopupOpen || answer.Row.IsPinned)
        {
            answer.Row.UpdateDetails(MemberDerivations.Check(check));
        }

        return answer;
    }

    /// <summary>
    /// The members the attach no longer holds, disposed — the holder's single-assignment property,
    /// which the next rebind's fresh member will assign again; each row's diagram, when it carried
    /// one, goes with them.
    /// </summary>
    private void Retire(System.Collections.Generic.List<InspectorCheck> gone)
    {
        foreach (InspectorCheck core in gone)
        {
            if (_held.Remove(core, out IDisposable? details))
            {
                details.Dispose();
            }

            core.Row.Dispose();
        }
    }

    private static void HoldInOrder(ObservableCollection<InspectorCheck> shown, System.Collections.Generic.List<InspectorCheck> next)
    {
        // Removing from the end keeps the indices that have not been visited yet valid.
        for (int index = shown.Count - 1; index >= 0; index--)
        {
            if (!next.Contains(shown[index]))
            {
                shown.RemoveAt(index);
            }
        }

        // Every position before index already holds the right item, so each step needs at most one
        // Insert or Move. Example: [A, B, C] to [C, A] drops B, giving [A, C], then moves C from 1
        // to 0.
        for (int index = 0; index < next.Count; index++)
        {
            int current = shown.IndexOf(next[index]);
            if (current != index)
            {
                if (current < 0)
                {
                    shown.Insert(index, next[index]);
                }
                else
                {
                    shown.Move(current, index);
                }
            }
        }
    }

    internal void Pick(GoverningRowViewModel row)
    {
        Mark(row);
        // The mark is set before the callback, so the caller already sees the new Picked and step.
        _pick(row);
    }

    public void ClearPick() => Mark(null);

    public void PickNextFailure()
    {
        if (Failures.IsEmpty)
        {
            return;
        }

        // A pick that is missing or not among the failures gives -1, so stepping starts at the
        // first failure; the modulo wraps from the last back to the first, e.g. index 2 of 3 gives
        // 0.
        int current = Picked is null ? -1 : Failures.IndexOf(Picked);
        Pick(Failures[(current + 1) % Failures.Length]);
    }

    private void Mark(GoverningRowViewModel? row)
    {
        Picked = row;
        FailureStep = StepOf(row);
    }

    // The count belongs to the failing checks of this case as a whole, not to one location's
    // column, and so is kept here rather than declared once at bind time.
    private string StepOf(GoverningRowViewModel? row)
    {
        if (Failures.IsEmpty)
        {
            return "";
        }

        int index = row is null ? -1 : Failures.IndexOf(row);
        // The step is one-based, and null when the row is not a failure.
        return GoverningTableCopy.Step(index >= 0 ? index + 1 : null, Failures.Length);
    }

    /// <summary>
    /// The sections the run could not solve, listed once: consecutive sections that stopped at one
    /// stage collapse into one run, and the count says how much did not get checked, rather than
    /// printing a row apiece.
    /// </summary>
    private static System.Collections.Immutable.ImmutableArray<(double FromX, double ToX, Member.Stage Stage, int Sections)> NotSolvedRuns(MemberReading reading)
    {
        var runs = System.Collections.Immutable.ImmutableArray.CreateBuilder<(double FromX, double ToX, Member.Stage Stage, int Sections)>();
        (double FromX, double ToX, Member.Stage Stage, int Sections)? run = null;
        // Sorting by position makes "consecutive" mean neighbouring along the member. Example:
        // stops at 0, 1 and 2 m with stages A, A, B give (0, 1, A, 2) and (2, 2, B, 1).
        foreach (SectionReading section in reading.Sections.OrderBy(section => section.X_m))
        {
            if (SectionCells.NotSolvedFrom(section, Member.Stage.FinalLong) is Member.Stage stage)
            {
                // A run grows only while consecutive sections stopped at the same stage; a solved
                // section or another stage closes it.
                if (run is { } current && current.Stage == stage)
                {
                    run = current with { ToX = section.X_m, Sections = current.Sections + 1 };
                    continue;
                }

                if (run is not null)
                {
                    runs.Add(run.Value);
                }

                run = (section.X_m, section.X_m, stage, 1);
                continue;
            }

            if (run is not null)
            {
                runs.Add(run.Value);
            }

            run = null;
        }

        // The last open run is flushed here, since the loop only closes a run when a later section
        // ends it.
        if (run is not null)
        {
            runs.Add(run.Value);
        }

        return runs.ToImmutable();
    }
}
