/*
 * Gathers the model, result, load, settings and visualization services used by the chart views and
 * offers a command that copies a given user control to the clipboard. A toast reports the outcome
 * of each copy. Every service is resolved once in the constructor and exposed through a get-only
 * property.
 */
using System.Windows.Controls;

using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;

using ReactiveUI;

using Splat;

namespace BeamEC2.WPF.ViewModels.Charts;

public class ChartsViewModel : ViewModelBase
{
    public ModelService ModelService { get; }

    public ResultService ResultService { get; }

    public LoadService LoadService { get; }

    public SettingsService SettingsService { get; }

    public VisualizationService VisualizationService { get; }

    public ReactiveCommand<System.Windows.Controls.UserControl, System.Reactive.Unit> CopyToClipboardCommand { get; }

    public ChartsViewModel(
        ModelService modelService = null,
        ResultService resultService = null,
        LoadService loadCombinationEngine = null,
        SettingsService settingsService = null,
        VisualizationService visualizationService = null
    ) : base("")
    {
        // Each argument left null is resolved from the Splat locator instead; the
        // loadCombinationEngine argument supplies LoadService.
        this.ModelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();
        this.ResultService = resultService ?? Splat.Locator.Current.GetService<ResultService>();
        this.LoadService = loadCombinationEngine ?? Splat.Locator.Current.GetService<LoadService>();
        this.SettingsService = settingsService ?? Splat.Locator.Current.GetService<SettingsService>();
        this.VisualizationService = visualizationService ?? Splat.Locator.Current.GetService<VisualizationService>();

        #region Commands

        // Unlike the control bar's command, this copies the passed control as it is, without
        // looking for a UniformGrid inside it. A null control only shows a toast.
        this.CopyToClipboardCommand = this.CreateObservableCommand<UserControl>(canvas =>
        {
            if (canvas == null)
            {
                MainViewModel.ShowInformationToast("No chart content to copy.");
                return;
            }

            ClipboardService.CopyElementToClipboard(canvas);
            MainViewModel.ShowInformationToast("Copied to clipboard.");
        }, nameof(this.CopyToClipboardCommand));

        #endregion
    }
}
