using System.Windows;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Windows;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Manages the lifecycle of the Reinforcement Editor window.
/// Ensures only one editor instance is open at a time and provides
/// a single point of access for opening the editor from anywhere in the application.
/// </summary>
public class ReinforcementEditorService
{
    private readonly Func<Window?> _mainWindowProvider;
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    
    /// <summary>
    /// Null whenever no editor is open; it is set only by OpenEditor and cleared only when that
    /// window closes.
    /// </summary>
    private ReinforcementEditorWindow? _window;
    
    public ReinforcementEditorService(
        Func<Window?> mainWindowProvider,
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService)
    {
        _mainWindowProvider = mainWindowProvider;
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
    }
    
    /// <summary>
    /// Opens the Reinforcement Editor window.
    /// If an editor is already open, it brings it to the front instead of creating a new instance.
    /// </summary>
    public void OpenEditor()
    {
        // A reference to a window that is not loaded is replaced with a new window rather than
        // activated.
        if (_window != null && _window.IsLoaded)
        {
            // Window already exists and is loaded - just activate it
            _window.Activate();
            return;
        }
        
        // Create new window
        _window = new ReinforcementEditorWindow(
            _stateStore,
            _coverAdequacyService)
        {
            Owner = _mainWindowProvider()
        };
        
        // Subscribe to cleanup event to null-out reference when window closes
        _window.WindowClosed += OnWindowClosed;
        
        // Show the window
        _window.Show();
    }
    
    /// <summary>
    /// Called when the reinforcement editor window is closed by the user.
    /// Cleans up event subscriptions and nulls out the window reference.
    /// </summary>
    private void OnWindowClosed(object? sender, EventArgs e)
    {
        if (_window != null)
        {
            // Unsubscribing before clearing drops the service's hold on the closed window, and the
            // null check makes a repeated close a no-op.
            _window.WindowClosed -= OnWindowClosed;
            _window = null;
        }
    }
}
