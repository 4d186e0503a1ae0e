namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// The trial-started welcome's body — an opening line and what follows after the trial.
/// </summary>
public partial class TrialStartedDialogContent
{
    /// <summary>
    /// Both texts come from the caller and are shown as given. Nothing changes them later.
    /// </summary>
    public TrialStartedDialogContent(string opening, string afterTheTrial)
    {
        InitializeComponent();
        OpeningText.Text = opening;
        AfterTheTrialText.Text = afterTheTrial;
    }
}
