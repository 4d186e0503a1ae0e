using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Abstract base for component tab view models in the precast workflow.
/// </summary>
public abstract partial class PrecastTabViewModel : ReactiveObject
{
	[Reactive] private string _header = "";

	[Reactive] private string _status = "";

	/// <summary>
	/// Defaults to false until a subclass sets it.
	/// </summary>
	[Reactive] private bool _statusFails;

	/// <summary>
	/// Private protected limits subclasses to this assembly.
	/// </summary>
	private protected PrecastTabViewModel() { }
}
