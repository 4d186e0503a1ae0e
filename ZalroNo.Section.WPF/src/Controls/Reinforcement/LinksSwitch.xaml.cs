using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Controls.Reinforcement;

/// <summary>
/// The reinforcement page's "With links / Concrete only" choice for the selected
/// element. Concrete only runs <see cref="ShearReinforcementViewModel.DisableStirrupsCommand"/>;
/// with links runs <see cref="ShearReinforcementViewModel.EnableStirrupsCommand"/>.
/// <see cref="ShearReinforcementViewModel.IsEnabled"/> drives the switch, and when the
/// element hosts no stirrup cage the note explains why and the switch is disabled.
/// </summary>
public partial class LinksSwitch : ReactiveUserControl<ShearReinforcementViewModel>
{
    /// <summary>
    /// Set while the view model's value is written into the switch, so the write-back subscription
    /// below ignores that change instead of running a command.
    /// </summary>
    private bool _isUpdatingToggle;

    public LinksSwitch()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Project -> Segmented
            this.WhenAnyValue(x => x.ViewModel!.IsEnabled)
                .Subscribe(isEnabled =>
                {
                    _isUpdatingToggle = true;
                    EnableToggle.SelectedValue = isEnabled ? "WithStirrups" : "ConcreteOnly";
                    _isUpdatingToggle = false;
                })
                .DisposeWith(disposables);

            // Segmented -> Project
            this.WhenAnyValue(x => x.EnableToggle.SelectedValue)
                .Skip(1)
                .Where(v => v is not null)
                .DistinctUntilChanged()
                .Subscribe(val =>
                {
                    if (_isUpdatingToggle)
                    {
                        return;
                    }

                    // Any non-null value other than "ConcreteOnly" enables links.
                    if (val == "ConcreteOnly")
                    {
                        ViewModel!.DisableStirrupsCommand.Execute().Subscribe();
                    }
                    else
                    {
                        ViewModel!.EnableStirrupsCommand.Execute().Subscribe();
                    }
                })
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.CageNotHostedMessage, v => v.CageNotHostedText.Text)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel!.HostsStirrupCage)
                .Subscribe(hosts =>
                {
                    // The note shows and the switch is disabled together, only while no stirrup
                    // cage is hosted.
                    CageNotHostedText.Visibility = (!hosts).ToVisibility();
                    EnableToggle.IsEnabled = hosts;
                })
                .DisposeWith(disposables);
        });
    }
}
