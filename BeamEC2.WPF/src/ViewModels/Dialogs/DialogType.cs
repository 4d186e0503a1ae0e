namespace BeamEC2.WPF.ViewModels.Dialogs;

/// <summary>
/// The kinds of message the root dialog shows.
/// </summary>
public enum DialogType
{
    Message,
    Warning,
    Error,
    YesNoCancel
}
