using System.Windows.Input;
using ReactiveUI;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// ViewModel definition of the literal <see cref="CommandPaletteCommands"/> item
/// </summary>
/// <param name="Name">Name to access this item, or its group items, if there is no such command.</param>
/// <param name="Group">Group the command belongs to.</param>
/// <param name="IconKey">Key to a theme icon to render in palette, with possible tint through Foreground settings</param>
/// <param name="Command">Required ICommand to target; see <see cref="Execute"/></param>
/// <param name="CommandParameter">Parameter of the command given <see cref="Execute"/></param>
public sealed class CommandPaletteItem : ReactiveObject, IDisposable
{
    /// <summary>
    /// Kept in a field so Dispose removes the same delegate; a new lambda would not unsubscribe.
    /// </summary>
    private readonly EventHandler _onCanExecuteChanged;
    private bool _isEnabled;

    public CommandPaletteItem(string name, string group, string iconKey, ICommand command, object? commandParameter)
    {
        Name = name;
        Group = group;
        IconKey = iconKey;
        Command = command;
        CommandParameter = commandParameter;

        // Initialised directly before subscribing, so IsEnabled is correct from construction
        // without waiting for a CanExecuteChanged event.
        _isEnabled = command.CanExecute(commandParameter);

        _onCanExecuteChanged = (_, _) => IsEnabled = Command.CanExecute(CommandParameter);
        command.CanExecuteChanged += _onCanExecuteChanged;
    }

    public string Name { get; }
    public string Group { get; }
    public string IconKey { get; }
    public ICommand Command { get; }
    public object? CommandParameter { get; }

    public bool IsEnabled
    {
        get => _isEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    /// <summary>
    /// CanExecute is checked again because IsEnabled may lag the command; a disabled command is
    /// silently skipped.
    /// </summary>
    public void Execute()
    {
        if (Command.CanExecute(CommandParameter))
        {
            Command.Execute(CommandParameter);
        }
    }

    /// <summary>
    /// The item owns its subscription: dispose it when the item is dropped, or the command keeps
    /// calling the handler.
    /// </summary>
    public void Dispose() => Command.CanExecuteChanged -= _onCanExecuteChanged;
}

/// <summary>
/// All commands available through top-level Command Palette
/// Might be implemented ad-hoc, however it becomes complex as some of these commands are not initialized at the same time.
/// </summary>
/// <param name="Navigate">Navigate to a view</param>
/// <param name="NewProject">Interactively Create a new empty project</param>
/// <param name="OpenProject">Interactively Choose an existing project file to open</param>
/// <param name="SaveProject">Save currently open project</param>
/// <param name="Undo">Undo last command</param>
/// <param name="Redo">Redo last command</param>
/// <param name="OpenEditHistory">Open previously seen edits view</param>
public sealed record CommandPaletteCommands
{
    /// <summary>
    /// Every command must be supplied when the record is created.
    /// </summary>
    public required ICommand Navigate { get; init; }
    public required ICommand NewProject { get; init; }
    public required ICommand OpenProject { get; init; }
    public required ICommand SaveProject { get; init; }
    public required ICommand Undo { get; init; }
    public required ICommand Redo { get; init; }
    public required ICommand OpenEditHistory { get; init; }
}
