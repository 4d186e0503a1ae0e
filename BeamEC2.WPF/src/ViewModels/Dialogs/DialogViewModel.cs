/*
 * Holds a dialog's title, message and kind, and derives from the kind its icon name, accent colour
 * and whether Yes/No/Cancel buttons appear.
 */
using System;

using BeamEC2.Model.Service;

using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.ViewModels.Dialogs;

public class DialogViewModel : ViewModelBase
{
    [Reactive]
    public string Title { get; init; }
    [Reactive]
    public string Message { get; init; }
    [Reactive]
    public DialogType DialogType { get; init; }

    /// <summary>
    /// The derived properties are plain getters with no change notification of their own. This is
    /// workable because DialogType is init-only and fixed once the object is built. A DialogType
    /// outside the four handled cases makes any of them throw NotImplementedException.
    /// </summary>
    public string IconKind => this.DialogType switch
    {
        DialogType.Message => "Info",
        DialogType.Warning => "Warning",
        DialogType.Error => "Error",
        DialogType.YesNoCancel => "QuestionMarkCircle",
        _ => throw new NotImplementedException()
    };

    public string Color => this.DialogType switch
    {
        DialogType.Message => "#1976d2",
        DialogType.Warning => "#DB660C",
        DialogType.Error => "#FFDB000C",
        DialogType.YesNoCancel => "#1976d2",
        _ => throw new NotImplementedException()
    };

    /// <summary>
    /// Only YesNoCancel shows the three buttons.
    /// </summary>
    public bool ShowYesNoCancelButtons => this.DialogType switch
    {
        DialogType.Message => false,
        DialogType.Warning => false,
        DialogType.Error => false,
        DialogType.YesNoCancel => true,
        _ => throw new NotImplementedException()
    };

    public DialogViewModel() : base("") { }
}
