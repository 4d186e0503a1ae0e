using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State.EditHistory;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Holds the application model, the history of edits to it, and lets the user undo and redo those edits.
///
/// <para>
/// Edits come from an editor (something that changes part of the model) by calling
/// <see cref="Dispatch"/>. The store publishes the model on <see cref="State"/> and
/// <see cref="StateChanges"/>, the committed edits on <see cref="Edits"/>, the presentation on
/// <see cref="UiState"/> and whether there is unsaved work on <see cref="IsDirty"/>.
/// </para>
/// </summary>
public sealed class StateStore : IEditableState, IDisposable
{
    /// <summary>
    /// Every edit passes through the gate. More than one thread may try to
    /// change the model, so <see cref="_lock"/> stops two edits from writing at the same time.
    /// </summary>
    private readonly EditGate _gate;
    private readonly object _lock;
    private readonly EditHistory<ApplicationState> _history;

    /// <summary>Every model broadcast, with the cause that produced it.</summary>
    private readonly BehaviorSubject<StateEmission> _emissions;

    /// <summary>
    /// A plain Subject, so a late subscriber misses edits committed before it subscribed.
    /// </summary>
    private readonly Subject<EditDescriptor> _edits = new();

    private readonly BehaviorSubject<UiState> _currentUiState = new(ZalroNo.Section.Core.State.UiState.Empty);
    private readonly BehaviorSubject<bool> _isDirty = new(false);
    private readonly CompositeDisposable _disposables = new();

    /// <summary>
    /// The geometry each designed section kept, so switching away and back restores the
    /// numbers the engineer had rather than a default.
    /// </summary>
    private readonly Dictionary<SectionIdentity, GeometryState> _geometryCache = new();

    /// <summary>
    /// The layout last captured for each section, restored when the engineer switches back to it.
    /// </summary>
    private readonly Dictionary<SectionIdentity, RememberedLayout> _layoutCache = new();

    /// <summary>
    /// The model held once, under its own name, rather than read through <c>.Value</c> and
    /// copied into every edit. A transform works off this field and an emission carries the
    /// result. Assigned in the constructor and thereafter under
    /// <see cref="_lock"/>, so the readers that hold no lock see the model that applied last.
    /// </summary>
    private volatile ApplicationState _state;

    /// <summary>
    /// The <see cref="ApplicationState.ComputeStateHash"/> of the state last saved or loaded.
    /// Save and programmatic (non-edit) loads both update it so the dot only lights for edits
    /// made after that point.
    /// </summary>
    private int _savedStateHash;

    /// <param name="gate">Decides whether an <see cref="EditDescriptor"/> may be applied.</param>
    public StateStore(EditGate gate, IScheduler? scheduler = null)
    {
        _gate = gate;
        var defaultState = ApplicationState.CreateDefault();
        // This must be assigned before the history is built, because the history reads the model
        // through the () => _state getter. Assigned any later, that getter could see null.
        _state = defaultState;
        // Subscribers get the default model at once, tagged ProgrammaticEdit. ProjectReplaced
        // filters out that cause, so it replays nothing until a load or new project.
        _emissions = new BehaviorSubject<StateEmission>(new StateEmission(defaultState, EditCause.ProgrammaticEdit));
        // Hashing the default model makes a fresh store start clean, and getting back to the
        // default reads clean again.
        _savedStateHash = defaultState.ComputeStateHash();
        _history = new EditHistory<ApplicationState>(
            new SessionOrigin.NewProject(), () => _state, scheduler,
            PerformanceLogger.LogEdit, UpdateIsDirty);
        // The store locks on the history's own SyncRoot, so store writes and the history's
        // bookkeeping are serialised by one lock. A second lock here would allow the two to
        // interleave.
        _lock = _history.SyncRoot;
    }

    /// <summary>The model, read by every editor and publicly. The emission stream flattened.</summary>
    public IObservable<ApplicationState> State => _emissions.Select(static e => e.State);

    /// <summary>Every model broadcast together with the gesture that produced it.</summary>
    public IObservable<StateEmission> StateChanges => _emissions.AsObservable();

    /// <summary>
    /// The stream of whole-project replacements, each carrying the project that took over.
    /// </summary>
    public IObservable<ApplicationState> ProjectReplaced =>
        _emissions.Where(e => e.Cause is EditCause.ProjectNew or EditCause.FileLoad)
            .Select(e => e.State);

    /// <summary>Every edit committed to the model.</summary>
    public IObservable<EditDescriptor> Edits => _edits.AsObservable();

    /// <summary>The UI presentation state, everything that is not the loadable model.</summary>
    public IObservable<UiState> UiState => _currentUiState.AsObservable();

    /// <summary>The UI presentation state, read synchronously.</summary>
    public UiState CurrentUiState => _currentUiState.Value;

    /// <summary>
    /// Whether there is an edit to step back over. After an undo, <see cref="CurrentState"/>
    /// is earlier in time than it was before it.
    /// </summary>
    public IObservable<bool> CanUndo => _history.CanUndo;

    /// <summary>Whether there is an undone edit to step forward to.</summary>
    public IObservable<bool> CanRedo => _history.CanRedo;

    /// <summary>True while edits have been made since the project was last saved or loaded.</summary>
    public IObservable<bool> IsDirty => _isDirty.AsObservable();

    /// <summary>Every step in the history, oldest first, current position included.</summary>
    public IObservable<Timeline> Timeline => _history.Timeline;

    /// <summary>The history timeline, read synchronously.</summary>
    public Timeline CurrentTimeline => _history.CurrentTimeline;

    /// <summary>The current model, read synchronously. Every edit's transform gets this.</summary>
    public ApplicationState CurrentState => _state;
    public string SettingScope => "Applies across the whole project, not only here.";
    
    /// <summary>
    /// When non-null, the reason the gate rejected the most recent edit.
    /// </summary>
    public IObservable<string?> EditRefusal => _gate.RefusalReasons;

    /// <summary>
    /// The refusals, the name of the edit and why it was rejected, as the gate rejects them.
    /// </summary>
    public IObservable<RefusedEdit> Refusals => _gate.Refusals;

    /// <summary>Path of the current project file.</summary>
    public string? CurrentFilePath { get; set; }

    /// <summary>
    /// Applies a named edit to the model.
    /// The gate runs first. All subscribers see the new value, the descriptor is published on <see cref="Edits"/>.
    /// </summary>
    /// <param name="edit">What the edit is, which module it belongs to, and its name for the history.</param>
    /// <param name="transform">Takes the current model and returns the next one.</param>
    /// <returns>
    /// False when the gate refused the edit, in which case <paramref name="transform"/> does
    /// not run; otherwise true.
    /// </returns>
    public bool Dispatch(EditDescriptor edit, Func<ApplicationState, ApplicationState> transform)
    {
        // On refusal, nothing is logged, transformed or published here. The reason reaches
        // subscribers through the gate's own streams.
        if (!_gate.Admits(edit))
        {
            return false;
        }

        PerformanceLogger.LogEdit(edit.Name, edit.Cause.ToString());
        UpdateState(transform, edit);
        // Published after the lock is released, even when UpdateState found the transform left the
        // model unchanged.
        _edits.OnNext(edit);
        return true;
    }

    /// <summary>
    /// As <see cref="Dispatch"/>, but the edit becomes its own history step regardless of what
    /// was done immediately before it. Use for discrete events that should not merge into a
    /// preceding drag, or any edit that must never share a step with a gesture already in
    /// progress; a merge there would, when undone, take earlier work with it.
    /// </summary>
    public bool DispatchImmediate(EditDescriptor edit, Func<ApplicationState, ApplicationState> transform)
    {
        if (!_gate.Admits(edit))
            return false;

        PerformanceLogger.LogEdit(edit.Name, edit.Cause.ToString());
        UpdateStateImmediate(transform, edit);
        _edits.OnNext(edit);
        return true;
    }

    /// <summary>
    /// Applies <paramref name="edit"/> as part of the history step of the edit that produced
    /// <paramref name="ledTo"/>: while the model is still <paramref name="ledTo"/>, no scope is
    /// open, there is a step to undo and nothing to redo, the open burst is closed and the result
    /// is broadcast without a history step of its own. In every other case this behaves as
    /// <see cref="DispatchImmediate"/>.
    /// </summary>
    public bool DispatchImmediateJoiningTheEditThatLedTo(
        ApplicationState ledTo, EditDescriptor edit, Func<ApplicationState, ApplicationState> transform)
    {
        lock (_lock)
        {
            // Monitor locks are reentrant, so falling back to DispatchImmediate while holding
            // _lock re-enters the same lock on this thread rather than deadlocking. The gate runs
            // only once on either path: here, or inside the fallback.
            if (!ReferenceEquals(_state, ledTo) || _history.InScope || !_history.HasUndo || _history.HasRedo)
                return DispatchImmediate(edit, transform);
            if (!_gate.Admits(edit))
                return false;

            PerformanceLogger.LogEdit(edit.Name, edit.Cause.ToString());
            // This closes the burst but registers no change, so the result rides on the step that
            // produced ledTo. Undoing that step goes back past this change as well.
            _history.CloseOpenBurst();
            ApplicationState current = _state;
            ApplicationState next = PatternLayoutProjection.FollowingGeometry(current, transform(current));
            // An unchanged model still reports success, but returns before anything is published
            // on Edits.
            if (ReferenceEquals(next, current) || next == current)
                return true;
            Broadcast(next, edit.Cause);
            UpdateIsDirty();
        }

        // Published outside the lock, whereas State and StateChanges subscribers are called from
        // Broadcast while _lock is held.
        _edits.OnNext(edit);
        return true;
    }

    /// <summary>
    /// Merges every edit dispatched until the returned scope is disposed into one undo step
    /// described by <paramref name="descriptor"/>. Changes nothing about what is dispatched,
    /// only how the model is written down when it is undone.
    /// </summary>
    public IDisposable BeginScope(EditDescriptor descriptor)
    {
        IDisposable historyScope;
        lock (_lock)
            historyScope = _history.BeginScope(descriptor);

        return Disposable.Create(() =>
        {
            lock (_lock)
            {
                historyScope.Dispose();
                // Inside a scope, edits only move _state. This is the single broadcast for the
                // outermost scope, and only when _state differs from the last emitted model. A
                // nested dispose or a scope that changed nothing emits nothing.
                if (_history.InScope || ReferenceEquals(_state, _emissions.Value.State))
                    return;
                Broadcast(_state, descriptor.Cause);
            }
        });
    }

    // ───────────────────────────────────── state update ─────────────────────────────────────

    /// <summary>
    /// Applies a transform to the current state.
    /// </summary>
    private void UpdateState(Func<ApplicationState, ApplicationState> transform, EditDescriptor edit)
    {
        using var _ = PerformanceLogger.Time("StateStore.UpdateState");
        lock (_lock)
        {
            var cause = edit.Cause;
            var current = _state;
            var result = PatternLayoutProjection.FollowingGeometry(current, transform(current));
            if (ReferenceEquals(result, current) || result == current)
                return;

            // A throttled change may merge into an open burst. The descriptor is named against the
            // state that burst started from, or against current when this edit opens a new one.
            _history.RegisterThrottledChange(
                current,
                PatternLayoutProjection.NamingADetach(edit, _history.StartOfTheBurstJoinedBy(edit) ?? current, result));
            BroadcastUnlessInScope(result, cause);
        }
    }

    /// <summary>
    /// Update state for user interface immediately, decoupled from model state.
    /// </summary>
    public void UpdateUi(Func<UiState, UiState> transform)
    {
        // This shares _lock with model edits but never touches history or dirtiness.
        lock (_lock)
        {
            var current = _currentUiState.Value;
            var next = transform(current);
            if (ReferenceEquals(next, current) || next == current)
                return;
            _currentUiState.OnNext(next);
        }
    }

    /// <summary>
    /// Records on the model which fixed setup its result sections were solved under, without
    /// adding a history step. Called from the reading path once a solve's rows have arrived.
    /// No-ops when that fact is already recorded.
    /// </summary>
    public void NoteResultsRead(ResultsReadSet read)
    {
        lock (_lock)
        {
            var current = _state;
            // Already recorded means no emission. The broadcast below adds no history step and
            // does not recompute IsDirty.
            if (Equals(current.LastReadResults, read))
                return;

            PerformanceLogger.LogEdit(nameof(NoteResultsRead), EditCause.PageRead.ToString());
            Broadcast(current with { LastReadResults = read }, EditCause.PageRead);
        }
    }

    /// <summary>
    /// Applies a transform and adds an immediate undo step.
    /// </summary>
    private void UpdateStateImmediate(Func<ApplicationState, ApplicationState> transform, EditDescriptor edit)
    {
        using var _ = PerformanceLogger.Time("StateStore.UpdateStateImmediate");
        lock (_lock)
        {
            var cause = edit.Cause;
            // Outside a scope, a pending drag burst is closed first so this edit cannot merge into
            // it. Inside a scope, the burst is left for the scope to settle.
            if (!_history.InScope)
                _history.CloseOpenBurst();
            var current = _state;
            var result = PatternLayoutProjection.FollowingGeometry(current, transform(current));
            if (ReferenceEquals(result, current) || result == current)
                return;

            _history.RegisterImmediateChange(current, PatternLayoutProjection.NamingADetach(edit, current, result));
            BroadcastUnlessInScope(result, cause);
            UpdateIsDirty();
        }
    }

    /// <summary>
    /// Broadcast a result unless we are inside a scope. Called by methods that are already holding a lock.
    /// </summary>
    private void BroadcastUnlessInScope(ApplicationState newState, EditCause cause)
    {
        // Inside a scope, CurrentState moves ahead while State and StateChanges stay on the last
        // emission until the scope closes.
        if (_history.InScope)
            _state = newState;
        else
            Broadcast(newState, cause);
    }

    // ───────────────────────────────────── Broadcast ─────────────────────────────────────

    private void Broadcast(ApplicationState state, EditCause cause)
    {
        _state = state;
        PerformanceLogger.LogInfo("StateStore: about to broadcast state");
        _emissions.OnNext(new StateEmission(state, cause));
        PerformanceLogger.LogInfo("StateStore: broadcast complete");
    }

    /// <summary>
    /// Go back one step in the history.
    /// </summary>
    public void Undo()
    {
        lock (_lock)
        {
            // The open burst becomes a step before HasUndo is checked, so an undo right after a
            // drag steps back over that drag.
            _history.CloseOpenBurst();
            if (!_history.HasUndo)
                return;
            PerformanceLogger.LogEdit(nameof(Undo), EditCause.Undo.ToString());
            Land(_history.StepBack(_state), EditCause.Undo);
        }
    }

    /// <summary>
    /// Go forward one step in the history.
    /// </summary>
    public void Redo()
    {
        lock (_lock)
        {
            // As in Undo: any open burst is closed before HasRedo is read.
            _history.CloseOpenBurst();
            if (!_history.HasRedo)
                return;

            PerformanceLogger.LogEdit(nameof(Redo), EditCause.Redo.ToString());
            Land(_history.StepForward(_state), EditCause.Redo);
        }
    }

    /// <summary>
    /// Moves to the state at <paramref name="position"/> in <see cref="Timeline"/> in one move,
    /// however many steps that is. Does nothing when the history has nowhere to move.
    /// </summary>
    public void JumpTo(int position)
    {
        lock (_lock)
        {
            if (_history.Jump(position, _state) is not { } jump)
                return;
            var (state, cause) = jump;
            PerformanceLogger.LogEdit(
                cause == EditCause.Undo ? nameof(Undo) : nameof(Redo), cause.ToString());
            Land(state, cause);
        }
    }

    /// <summary>
    /// Broadcasts a state reached by moving through the history.
    /// </summary>
    private void Land(ApplicationState state, EditCause cause)
    {
        Broadcast(state, cause);
        // The history republishes only after the landed model has been broadcast, so CanUndo,
        // CanRedo and Timeline follow a model that is already current.
        _history.RepublishAfterLanding();
        UpdateIsDirty();
    }

    /// <summary>
    /// Recompute the current state hash and updates IsDirty state.
    /// </summary>
    private void UpdateIsDirty()
    {
        // Dirtiness is a hash comparison, not an edit count. Undoing back to the saved model reads
        // clean again, and any model with an equal hash also reads clean.
        var isDirty = _state.ComputeStateHash() != _savedStateHash;
        _isDirty.OnNext(isDirty);
    }

    /// <summary>
    /// Mark the current state as saved and updates IsDirty state.
    /// </summary>
    public void MarkAsSaved() => MarkAsSaved(CurrentState);

    /// <summary>
    /// Marks the written state as saved. The history marks its saved position only when
    /// the written state is still the current one.
    /// </summary>
    public void MarkAsSaved(ApplicationState written)
    {
        lock (_lock)
        {
            // The saved position in the history moves only when nothing was applied since written
            // was taken. The hash below is always written's, so later edits keep the project
            // dirty.
            if (ReferenceEquals(written, _state))
                _history.MarkSaved();

            _savedStateHash = written.ComputeStateHash();
            UpdateIsDirty();
        }
    }

    /// <summary>
    /// Replace the entire current state with a given state (loaded from a save file).
    /// </summary>
    public void LoadState(ApplicationState state, SessionOrigin origin)
    {
        lock (_lock)
        {
            PerformanceLogger.LogEdit(nameof(LoadState), EditCause.FileLoad.ToString());
            // Resetting the history here means undo cannot step back past the load.
            _history.Reset(origin);
            ClearSessionCaches();
            Broadcast(state, EditCause.FileLoad);
            _currentUiState.OnNext(ZalroNo.Section.Core.State.UiState.Empty);
            
            // This is set after the broadcast, and dirty is pushed false directly rather than
            // recomputed.
            _savedStateHash = state.ComputeStateHash();
            _isDirty.OnNext(false);
        }
    }

    /// <summary>
    /// The project as it stands at this moment: its model, flattened of any open burst, the
    /// hash it was last saved at, and what this session came from.
    /// </summary>
    public HeldProject Hold()
    {
        lock (_lock)
        {
            // Closing the burst first means the held model matches a finished history step.
            _history.CloseOpenBurst();
            return new HeldProject(_state, _savedStateHash, _history.Origin);
        }
    }

    /// <summary>
    /// Brings back a project taken by <see cref="Hold"/>: its model, its origin and the hash it
    /// was last saved at, so the dirty state is as it was. The history starts afresh from the
    /// held origin and the session caches are emptied.
    /// </summary>
    public void Restore(HeldProject held)
    {
        lock (_lock)
        {
            PerformanceLogger.LogEdit(nameof(Restore), EditCause.FileLoad.ToString());
            _history.Reset(held.Origin);
            ClearSessionCaches();
            Broadcast(held.State, EditCause.FileLoad);
            _currentUiState.OnNext(ZalroNo.Section.Core.State.UiState.Empty);
            // The held saved hash is restored before UpdateIsDirty recomputes, so work that was
            // unsaved when held comes back dirty.
            _savedStateHash = held.SavedStateHash;
            UpdateIsDirty();
        }
    }

    /// <summary>Installs a recovered model as ordinary unsaved work and marks it dirty.</summary>
    public void LoadStateAsRecovered(ApplicationState state)
    {
        lock (_lock)
        {
            PerformanceLogger.LogEdit(nameof(LoadStateAsRecovered), EditCause.CrashRecover.ToString());
            _history.Reset(new SessionOrigin.RecoveredSession());
            ClearSessionCaches();
            Broadcast(state, EditCause.CrashRecover);
            _currentUiState.OnNext(ZalroNo.Section.Core.State.UiState.Empty);
            // Dirty is forced true without touching _savedStateHash. The next recompute compares
            // against whatever hash was stored before the recovery.
            _isDirty.OnNext(true);
        }
    }

    /// <summary>
    /// Changes the section type. Routed through <see cref="DispatchImmediate"/>
    /// so a section change cannot merge into a preceding drag and be undone with it. The current
    /// geometry and layout are remembered under their own identity and the target type's are
    /// restored - see <see cref="RememberedLayout"/>. Typed dimensions replace the remembered
    /// ones outright. A section with nothing remembered against it seeds from the current
    /// geometry or starts at its defaults.
    /// </summary>
    public void SwitchSectionType(
        string newSectionType, EditDescriptor? descriptor = null, GeometryState? dimensions = null) =>
        DispatchImmediate(
            descriptor ?? EditDescriptors.SetSectionType(newSectionType),
            current =>
            {
                SectionShape shape = SectionShapes.Parse(newSectionType);
                if (dimensions is not null && dimensions.Shape != shape)
                    throw new ArgumentException(
                        "The dimensions must describe the chosen section shape.", nameof(dimensions));

                // Validation above runs before this, so a mismatched shape throws before either
                // cache is touched. The transform runs under _lock and only once the gate has
                // admitted the edit, so a refused edit leaves both caches as they were.
                Remember(current);
                MemberType member = MemberTypeForShape.Of(shape);
                SectionIdentity target = SectionIdentity.ForShape(shape);
                // Precedence runs from typed dimensions, to the geometry remembered for the
                // target, to a seed from the current geometry or the shape's defaults.
                GeometryState geometry =
                    dimensions ??
                    (_geometryCache.TryGetValue(target, out GeometryState? remembered)
                        ? remembered
                        : ExplicitOutlineSeed.OrDefaultFor(shape, current.Geometry));
                return Recall(
                    target,
                    MemberTypeTransition.To(current.WithGeometry(geometry), member));
            });

    /// <summary>
    /// Switches the model to the given hollow-core profile from the catalog, as its own history
    /// step. Where the profile names a concrete grade it is assigned when it differs from the
    /// model's. A chosen strand pattern is applied to the prestressing with it; pass null to
    /// leave the prestressing as it is.
    /// </summary>
    public void SwitchToPrefabProfile(string profileId, StrandPatternRef? strandPattern = null)
    {
        // These values are worked out against CurrentState outside the lock. The descriptor names
        // the grade only if it differed at this moment. The transform checks the grade again
        // against the model it is actually given.
        HollowCoreProfile profile = HollowCoreProfileCatalog.Find(profileId);
        ConcreteGrade? grade = profile.ConcreteGrade is { } concreteGrade
            ? StandardMaterials.Concrete.Named(concreteGrade)
            : null;
        bool assignsStrength = grade is not null && CurrentState.Concrete.Grade != grade;
        StrandPatternPick? pick = strandPattern is null
            ? null
            : StrandPatternPick.Resolve(profile, strandPattern);
        DispatchImmediate(
            EditDescriptors.SetHollowCoreProfile(
                profile.Designation, assignsStrength ? grade!.Name : null, pick?.Pattern.Name),
            current =>
            {
                HollowCoreGeometryState geometry = StructuralToppingOf.CarriedOnto(
                    current.Geometry, HollowCoreProfileResolver.Resolve(profileId));
                // Parking the current section comes before caching the target. Where both share an
                // identity, the resolved profile geometry overwrites what was parked rather than
                // the other way round.
                Remember(current);
                SectionIdentity target = SectionIdentity.Of(geometry);
                _geometryCache[target] = geometry;
                MemberType member = MemberTypeForShape.Of(geometry.Shape);
                ApplicationState next = Recall(
                    target,
                    MemberTypeTransition.To(current.WithGeometry(geometry), member));
                if (grade is not null && next.Concrete.Grade != grade)
                    next = next with { Concrete = next.Concrete with { Grade = grade } };
                return pick is null
                    ? next
                    : next with { Prestressing = pick.ApplyTo(next.Prestressing) };
            });
    }

    /// <summary>
    /// Takes the correction the current section offers: re-reads it from the standard profile
    /// it cites, under the offer's action label. No-ops when no correction is offered or the
    /// section cites no profile.
    /// </summary>
    public void TakeProfileCorrection()
    {
        string? actionLabel =
            SectionPicker.ProfileCorrectionOffer.ForCurrentSection(CurrentState.Geometry)?.ActionLabel;
        if (actionLabel is null)
            return;
        var profile = GeometryOriginStandings.CitedProfile(CurrentState.Geometry);
        if (profile is null)
            return;
        TakeProfileCorrection(profile, actionLabel);
    }

    /// <summary>
    /// Re-reads the section from the given standard profile, carrying the structural topping
    /// over from the geometry the section holds now, as one history step. No-ops where the
    /// profile cannot be resolved.
    /// </summary>
    public void TakeProfileCorrection(HollowCoreProfile profile, string actionLabel)
    {
        ArgumentNullException.ThrowIfNull(profile);

        // The cut the section was read with, where its citation records one.
        SlabCut? cut = GeometryOriginStandings.CitationOf(CurrentState.Geometry)?.Cut;
        HollowCoreGeometryState? corrected = HollowCoreProfileResolver.TryResolve(profile, cut);
        if (corrected is null)
            return;

        DispatchImmediate(
            EditDescriptors.TakeProfileCorrection(actionLabel, profile.Designation),
            current => current.WithGeometry(
                StructuralToppingOf.CarriedOnto(current.Geometry, corrected)));
    }

    /// <summary>
    /// Saws the section to width at the given cut, as one history step. Only a section that
    /// cites a standard profile can be sawn. Returns the pieces taken away, or none where the
    /// section cannot be sawn or the gate refuses the edit.
    /// </summary>
    public ImmutableArray<SawnPiece> SawToWidth(SlabCut cut)
    {
        HollowCoreProfile? standard = GeometryOriginStandings.CitedProfile(CurrentState.Geometry);
        // Removed is taken from this pre-dispatch saw of CurrentState. The transform saws again
        // against the model it receives and leaves it unchanged where that saw yields null.
        SawnSection? sawn = standard is null ? null : SlabSawing.Saw(CurrentState, cut);
        if (sawn is null)
            return ImmutableArray<SawnPiece>.Empty;
        if (!DispatchImmediate(
                EditDescriptors.SawToWidth(standard!.Designation, cut),
                current => SlabSawing.Saw(current, cut)?.State ?? current))
            return ImmutableArray<SawnPiece>.Empty;
        return sawn.Removed;
    }

    /// <summary>
    /// Swaps the current model to the outline traced from <paramref name="section"/>, named
    /// after the given file so the history carries it. The section is cached under its own
    /// identity the way the designed sections are held, and the bars and strands the import
    /// declared are laid onto the model's steel.
    /// </summary>
    public void SwitchToImportedSection(TracedSection section, string fileName)
    {
        ArgumentNullException.ThrowIfNull(section);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        Seat(EditDescriptors.ImportDrawingAsSection(fileName), section.Geometry, DeclaredSteel(section));
    }

    /// <summary>
    /// What the import declared, laid onto the steel's layers, or <see langword="null"/> where
    /// it declared neither bars nor strands.
    /// </summary>
    private static Func<ApplicationState, ApplicationState>? DeclaredSteel(TracedSection section)
    {
        // Null rather than an identity function, so Seat skips the extra step entirely.
        if (section.Bars.IsEmpty && section.Strands.IsEmpty)
            return null;
        return state =>
        {
            return state with
            {
                Reinforcement = section.Bars.IsEmpty ? state.Reinforcement : state.Reinforcement with
                {
                    Bars = section.Bars.ToImmutableList(),
                },
                Prestressing = section.Strands.IsEmpty ? state.Prestressing : state.Prestressing with
                {
                    Layout = section.Strands,
                    // A strand grade the file states replaces the model's; otherwise the model's stays.
                    StrandGrade = section.StrandGrade ?? state.Prestressing.StrandGrade,
                },
            };
        };
    }

    /// <summary>
    /// Swaps the current model to an externally stated outline, under its shape's name.
    /// </summary>
    public void SwitchToStatedOutline(CustomOutlineGeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        Seat(EditDescriptors.SetSectionType(SectionShapes.DisplayName(geometry.Shape)), geometry);
    }

    /// <summary>
    /// Swaps to an outline, restoring the geometry remembered for it where one is held.
    /// </summary>
    public void SwitchToSeededOutline(CustomOutlineGeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // A geometry remembered under the same identity wins over the one passed in.
        GeometryState seed = _geometryCache.TryGetValue(SectionIdentity.Of(geometry), out GeometryState? held)
            ? held : geometry;
        Seat(EditDescriptors.SetSectionType(SectionShapes.DisplayName(geometry.Shape)), seed);
    }

    /// <summary>
    /// Seats the geometry under its own identity as one history step: remembers what was
    /// seated, caches the new geometry, moves the model to the member type of its shape,
    /// recalls the layout held for that identity and finally applies <paramref name="declared"/>
    /// where one is given.
    /// </summary>
    private void Seat(
        EditDescriptor edit, GeometryState geometry,
        Func<ApplicationState, ApplicationState>? declared = null) =>
        DispatchImmediate(edit, current =>
        {
            // The same order as in SwitchToPrefabProfile: park first, then cache the target. Where
            // both share an identity, the incoming geometry wins.
            Remember(current);
            SectionIdentity target = SectionIdentity.Of(geometry);
            _geometryCache[target] = geometry;
            ApplicationState next = Recall(
                target, MemberTypeTransition.To(current.WithGeometry(geometry), MemberTypeForShape.Of(geometry.Shape)));
            return declared is null ? next : declared(next);
        });

    /// <summary>
    /// Parks what the current geometry and its setup are, under the shape they carry.
    /// </summary>
    private void Remember(ApplicationState current)
    {
        SectionIdentity held = SectionIdentity.Of(current.Geometry);
        _geometryCache[held] = current.Geometry;
        _layoutCache[held] = RememberedLayout.Capture(current);
    }

    /// <summary>
    /// Applies the layout remembered for <paramref name="target"/>, or a seeded one where none is held.
    /// </summary>
    private ApplicationState Recall(SectionIdentity target, ApplicationState transitioned) =>
        (_layoutCache.TryGetValue(target, out RememberedLayout? held)
            ? held : RememberedLayoutSeeder.SeedFor(transitioned)).ApplyTo(transitioned);

    /// <summary>
    /// Empties both session caches - a fresh project forgets the sections the last one held.
    /// </summary>
    private void ClearSessionCaches()
    {
        // Called by LoadState, Restore and LoadStateAsRecovered, so geometry and layout never
        // carry over between projects.
        _geometryCache.Clear();
        _layoutCache.Clear();
    }

    public void Dispose()
    {
        // The history is disposed before the rest. The subjects are not completed here.
        _history.Dispose();
        _disposables.Dispose();
    }
}

/// <summary>
/// The reinforcing steel the model uses: its grade and whether the capacity allows for
/// strain hardening.
/// </summary>
public sealed record SteelState
{
        /// <summary>
        /// Defaults to the standard reinforcing grade.
        /// </summary>
        public ReinforcementGrade Grade { get; init; } = StandardMaterials.Reinforcement.Default;
    
    /// <summary>
    /// Whether the capacity should be evaluated at steel that has hardened past its nominal grade's
    /// minimum. Off is the bare provision. Not a property of the grade.
    /// </summary>
    public bool IncludeHardening { get; init; }

    public static SteelState Empty => new();

    /// <summary>
    /// Both fields take part, so toggling hardening alone changes the hash.
    /// </summary>
    public int ComputeHash() =>
        HashCode.Combine(IncludeHardening, Grade);
}
