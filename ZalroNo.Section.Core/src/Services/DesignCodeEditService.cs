using System.Collections.Immutable;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Applies an edit to the project's <see cref="DesignCodeState"/> in one immediate dispatch. The
/// incoming state is the current one with the change applied. Once the change has landed, it is
/// remembered as the default for new projects. Any combination equations the new set excludes
/// are reported in a warning.
/// </summary>
public sealed class DesignCodeEditService : IDesignCodeEditService
{
    private readonly StateStore _stateStore;
    private readonly IDesignCodeDefaults _newProjectDefault;
    private readonly IToastService _toasts;

    public DesignCodeEditService(StateStore stateStore, IDesignCodeDefaults newProjectDefault, IToastService toasts)
    {
        _stateStore = stateStore;
        _newProjectDefault = newProjectDefault;
        _toasts = toasts;
    }

    public void Apply(EditDescriptor edit, Func<DesignCodeState, DesignCodeState> transform)
    {
        var before = _stateStore.CurrentState;
        var designCode = transform(before.DesignCode);
        // Dropped keys are worked out against the state before dispatch, because afterwards the
        // current set no longer holds the equations they name.
        var droppedKeys = before.EquationsDroppedBy(designCode);

        // The transform result is captured once and reused, so the dispatched state, the default
        // check and the warning all see the same instance.
        _stateStore.DispatchImmediate(edit, s => s.WithDesignCode(designCode));

        // A preference is remembered only once the change has actually landed on the state - it
        // records what was last applied and kept, never a draft.
        if (_stateStore.CurrentState.DesignCode != designCode)
            return;

        _newProjectDefault.Remember(_stateStore.CurrentState.DesignCode);

        if (!droppedKeys.IsEmpty)
            _toasts.Show(EquationsRemovedNotice(droppedKeys, before.DesignCode, designCode), ToastType.Warning);
    }

    private static string EquationsRemovedNotice(
        ImmutableArray<CombinationEquationKey> droppedKeys,
        DesignCodeState before,
        DesignCodeState after)
    {
        // Dropped keys are resolved against the old set, since the new set no longer contains
        // them.
        var beforeSet = CombinationEquationSets.For(before);
        var afterSet = CombinationEquationSets.For(after);
        var names = droppedKeys.Select(key => CombinationEquations.Resolve(key, beforeSet).Citation).ToList();
        return LoadCombinationCopy.CombinationsRemoved(JoinNames(names), CombinationEquations.SetName(afterSet));
    }

    /// <summary>
    /// Callers only pass a non-empty list. One name is returned as is, two give "A and B", and
    /// three give "A, B and C".
    /// </summary>
    private static string JoinNames(IReadOnlyList<string> names) =>
        names.Count == 1
            ? names[0]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
}
