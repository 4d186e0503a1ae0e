// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
namespace ReactiveMarbles.Extensions.Hosting.Wpf;

/// <summary>Marks the window that the host shows, as the application's main window, when it starts.</summary>
public interface IWpfShell;
