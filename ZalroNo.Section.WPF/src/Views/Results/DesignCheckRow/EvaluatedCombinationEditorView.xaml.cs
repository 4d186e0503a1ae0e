using System.Reactive.Disposables;
using ReactiveUI;

using ZalroNo.Section.Core.ViewModels.Results;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

/// <summary>The evaluated combination of a design check row: the limit state it is checked under.</summary>
public partial class EvaluatedCombinationEditorView : ReactiveUserControl<EvaluatedCombinationEditorViewModel>
{
    public EvaluatedCombinationEditorView()
    {
        InitializeComponent();

        // The markup binds against DataContext, so it follows the view model.
        this.WhenActivated(d =>
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d));
    }
}
