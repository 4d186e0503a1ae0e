using System.Windows;

using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Views.Visualization;

using ZalroNo.Section.Core.ViewModels.PrecastElement;

using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.PrecastElement;

using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Windows;

// The strain and stress state on the section plane, popped out of a section panel into its own window.
// It is a view over the panel's view model, never a copy; its legend and accent are dressed from the panel
// (`SectionPanelView.Dress`).
public partial class StressPlaneWindow : ShellWindow
{
    private readonly CompositeDisposable _bindings = new();

    private readonly StrainForceDiagramViewModel _diagram = new(new DrawnStateViewModel(), SectionPanelView.Of(null));

    public StressPlaneWindow(SectionPanelViewModel panel)
    {
        ArgumentNullException.ThrowIfNull(panel);

        InitializeComponent();

        DataContext = panel;
        // The window's size is fitted to the screen's work area.
        Width = Math.Min(Width, SystemParameters.WorkArea.Width - 48);
        // The 48 leaves a margin; a 1280 by 720 work area gives 1000 by 672.
        Height = Math.Min(Height, SystemParameters.WorkArea.Height - 48);

        // The surface, dressed before its first draw.
        StressPlaneView.ViewModel = _diagram;
        SectionPanelView.Dress(StressPlaneView);
        StressPlaneView.Bind(_bindings);

        // A further pop-out request brings this window to the front rather than opening another one.
        _diagram.PopOutRequested.Subscribe(_ => Activate()).DisposeWith(_bindings);

        // The title and the drawn plane follow the panel.
        panel.WhenAnyValue(x => x.Title, x => x.StressPlaneHeading, SectionPanelCopy.StressPlaneWindow)
            .Subscribe(title => Title = title)
            .DisposeWith(_bindings);
        // WhenAnyValue emits the current plane at once, so the first draw happens inside this
        // constructor, after the view is dressed and bound.
        panel.WhenAnyValue(x => x.StressPlane).Subscribe(plane => SectionPanelView.Draw(StressPlaneView, _diagram, plane)).DisposeWith(_bindings);

        // The window closes when the panel closes; the initial value is skipped.
        panel.WhenAnyValue(x => x.IsOpen).Skip(1).Where(open => !open).Subscribe(_ => Close()).DisposeWith(_bindings);
    }

    // Every binding this window opened, and the diagram, go with the window.
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // The panel outlives this window; disposing these subscriptions drops the panel's hold on
        // the window and stops a later IsOpen change from calling Close on a closed window.
        _bindings.Dispose();
        _diagram.Dispose();
    }
}
