/*
 * Shared static ReactiveUI interactions let code ask the user questions, show messages or pick a
 * save path without referencing a window. The handlers for most of them are registered by the main
 * window, and a Handle call with no handler registered fails. The two helpers route an exception's
 * message, or a standard "could not open" text built from the file's name, through ShowError.
 */
using System.IO;
using System.Reactive;
using ReactiveUI;

namespace BeamEC2.WPF;

public static class CommonInteractions
{
    public static Interaction<(string, string), bool?> ShowYesNoCancel { get; } = new Interaction<(string, string), bool?>();
    public static Interaction<(string, string), Unit> ShowMessage { get; } = new Interaction<(string, string), Unit>();
    public static Interaction<(string, string), Unit> ShowWarning { get; } = new Interaction<(string, string), Unit>();
    public static Interaction<(string, string), Unit> ShowError { get; } = new Interaction<(string, string), Unit>();

    public static Interaction<Unit, string> FileSaveAs { get; } = new Interaction<Unit, string>();

    public static IObservable<Unit> HandleErrorAsync(Exception ex) =>
        ShowError.Handle(("Error", ex.Message));

    public static IObservable<Unit> ShowFileNotOpened(string fileName) =>
        ShowError.Handle(("Unable to open file", $"The file \"{Path.GetFileName(fileName)}\" could not be opened. It may be corrupt or not a recognized project file."));

}
