using System.Reactive.Disposables;
using ReactiveUI;

using ZalroNo.Section.Core.ViewModels.Results;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

/// <summary>The fix levers of a failing design check row: the proposals that would make it pass.</summary>
public partial class FixLeversGutterView : ReactiveUserControl<FixLeversViewModel>
{
    public FixLeversGutterView()
    {
        InitializeComponent();

        // The markup binds against DataContext, so it follows the view model.
        this.WhenActivated(d =>
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d));
    }
}
