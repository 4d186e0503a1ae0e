using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.State.EditHistory;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One Precast Element project's state cell: the single writer, the observable
/// truth of the project, its undo/redo history and its save-state flag.
/// </summary>
public sealed class PrecastProjectStore : IDisposable
{
    private readonly EditHistory<PrecastProject> _history;
    private readonly EditGate _gate;
    private readonly BehaviorSubject<PrecastProject> _project;
    private readonly Subject<EditDescriptor> _refused = new();
    private readonly BehaviorSubject<bool> _hasUnsavedChanges = new(false);
    /// <summary>
    /// The project last loaded or marked saved. Unsaved means the current project is not this same
    /// instance: an edit that yields an equal but new record still counts as unsaved.
    /// </summary>
    private PrecastProject _baseline;

    /// <summary>Creates a store holding the supplied project as its current truth, with an empty history of the given origin.</summary>
    /// <param name="project">the project the session starts from; never null.</param>
    /// <param name="origin">the origin the session's history starts from.</param>
    /// <param name="gate">the gate this document's every edit passes; never null.</param>
    public PrecastProjectStore(
        PrecastProject project,
        SessionOrigin origin,
        EditGate gate)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(gate);
        _gate = gate;
        // The baseline is the starting project itself, which agrees with the flag's initial false.
        _baseline = project;
        _project = new BehaviorSubject<PrecastProject>(project);
        // The history reads the current project through this callback on each call, not from a
        // copy taken now.
        _history = new EditHistory<PrecastProject>(origin, () => _project.Value);
    }

    /// <summary>Always the latest applied project truth, readable without subscribing.</summary>
    public PrecastProject Current => _project.Value;

    /// <summary>The current project, then each applied one in turn.</summary>
    public IObservable<PrecastProject> Project => _project.AsObservable();

    /// <summary>Always the latest unsaved-changes flag, readable without subscribing.</summary>
    public bool HasUnsavedChanges => _hasUnsavedChanges.Value;

    /// <summary>Moves whenever the current project stops or starts being the last one known to have been saved; distinct until changed.</summary>
    public IObservable<bool> UnsavedChanges => _hasUnsavedChanges.DistinctUntilChanged();

    /// <summary>Whether a step back is available; distinct until changed.</summary>
    public IObservable<bool> CanUndo => _history.CanUndo.DistinctUntilChanged();

    /// <summary>Whether a reapplication is available; distinct until changed.</summary>
    public IObservable<bool> CanRedo => _history.CanRedo.DistinctUntilChanged();

    /// <summary>The history's timeline, as the history publishes it.</summary>
    public IObservable<Timeline> Timeline => _history.Timeline;

    /// <summary>Fires once per edit the <see cref="EditGate"/> refused, with the descriptor of that edit; never fires on an admitted edit.</summary>
    public IObservable<EditDescriptor> Refused => _refused.AsObservable();

    /// <summary>The one named command path between a view and this state: transforms the current truth, registers the change and publishes the result. An edit the gate does not admit changes nothing and is reported on <see cref="Refused"/>.</summary>
    /// <param name="edit">what the edit is, for the gate and for the gate's refusals; never null.</param>
    /// <param name="transform">a pure function from the current project to the new project; returning the project unchanged registers nothing.</param>
    /// <exception cref="ArgumentNullException">when edit or transform is null.</exception>
    public void Edit(EditDescriptor edit, Func<PrecastProject, PrecastProject> transform)
    {
        ArgumentNullException.ThrowIfNull(edit);
        ArgumentNullException.ThrowIfNull(transform);
        // Every mutation runs under the history's lock, so Edit, Undo, Redo, Load and MarkSaved
        // apply one at a time. Each transform sees the result of the one before.
        lock (_history.SyncRoot)
        {
            _history.CloseOpenBurst();
            var current = _project.Value;
            // The transform runs before the gate is asked, so it runs even for an edit that is
            // then refused; it must have no side effects.
            var changed = transform(current);
            // A transform that returns the same instance is a no-op. It is not reported on Refused
            // even if the gate would not admit the edit.
            if (ReferenceEquals(changed, current))
            {
                return;
            }

            if (!_gate.Admits(edit))
            {
                _refused.OnNext(edit);
                return;
            }

            // The pre-edit project goes into the history, then the new one is published. Project
            // subscribers are called while the lock is still held.
            _history.RegisterImmediateChange(current, edit);
            Publish(changed);
        }
    }

    /// <summary>Restores the earlier project if there is one; a no-op once the history is at its oldest end.</summary>
    public void Undo()
    {
        lock (_history.SyncRoot)
        {
            if (!_history.HasUndo)
            {
                return;
            }

            _history.CloseOpenBurst();
            var restored = _history.StepBack(_project.Value);
            _history.RepublishAfterLanding();
            Publish(restored);
        }
    }

    /// <summary>Reapplies the next project if there is one; a no-op once the history is at its newest end.</summary>
    public void Redo()
    {
        lock (_history.SyncRoot)
        {
            if (!_history.HasRedo)
            {
                return;
            }

            _history.CloseOpenBurst();
            var reapplied = _history.StepForward(_project.Value);
            _history.RepublishAfterLanding();
            Publish(reapplied);
        }
    }

    /// <summary>Loads a project as the new current truth and as the next save-state baseline, with an empty history under the supplied origin.</summary>
    /// <param name="project">the project the session is being opened to; never null.</param>
    /// <param name="origin">the origin the loaded session's history starts from; never null.</param>
    /// <exception cref="ArgumentNullException">when project or origin is null.</exception>
    public void Load(PrecastProject project, SessionOrigin origin)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(origin);
        lock (_history.SyncRoot)
        {
            _history.Reset(origin);
            // The baseline is set before Publish, so the flag published with the loaded project is
            // false.
            _baseline = project;
            Publish(project);
        }
    }

    /// <summary>Records the supplied written project as the next save-state baseline without resetting the history; the unsaved-changes flag re-derives against the new baseline.</summary>
    /// <param name="written">the project as the file now holds it; never null.</param>
    /// <exception cref="ArgumentNullException">when written is null.</exception>
    public void MarkSaved(PrecastProject written)
    {
        ArgumentNullException.ThrowIfNull(written);
        lock (_history.SyncRoot)
        {
            _history.MarkSaved();
            _baseline = written;
            // Not routed through Publish, because the project itself does not change, only the
            // flag. If an edit landed after the written project was taken, the flag stays true.
            _hasUnsavedChanges.OnNext(!ReferenceEquals(_project.Value, _baseline));
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The subjects are disposed without OnCompleted, so subscribers get no completion. After
        // this, Edit, Undo or Redo reading _project.Value throws ObjectDisposedException.
        _history.Dispose();
        _project.Dispose();
        _hasUnsavedChanges.Dispose();
        _refused.Dispose();
    }

    private void Publish(PrecastProject project)
    {
        // The flag is pushed before the project, so a Project subscriber that reads
        // HasUnsavedChanges sees the value for the new project.
        _hasUnsavedChanges.OnNext(!ReferenceEquals(project, _baseline));
        _project.OnNext(project);
    }
}
