namespace ZalroNo.Section.Core.State;

/// <summary>
/// A state an editor reads and proposes edits to: the project's <see cref="StateStore"/>, or a
/// member's own <see cref="AssumptionsState"/>.
/// </summary>
public interface IEditableState
{
    ApplicationState CurrentState { get; }

    /// <summary>What an edit made here applies to, in the engineer's words.</summary>
    string SettingScope { get; }

    IObservable<ApplicationState> State { get; }

    /// <summary>Proposes an edit; returns whether it was taken.</summary>
    bool Dispatch(EditDescriptor edit, Func<ApplicationState, ApplicationState> transform);

    /// <summary>Proposes an edit that applies at once; returns whether it was taken.</summary>
    bool DispatchImmediate(EditDescriptor edit, Func<ApplicationState, ApplicationState> transform);
}
