using System.Windows;

namespace BeamEC2.WPF.ViewModels;

/// <summary>
/// Decides whether closing the main window may go ahead, asking to save unsaved changes first.
/// </summary>
public static class TerminationViewModel
{
    /// <summary>
    /// True when the close has to wait for the user, which is when the project holds unsaved
    /// changes.
    /// </summary>
    public static bool OnClosingWindow(bool isFileDirty) => isFileDirty;

    /// <summary>
    /// Asks whether to save: Cancel (null) keeps the window open, No closes without saving and Yes
    /// closes only when the save went through.
    /// </summary>
    public static async Task<bool> OnClosingWindow(Func<Task<bool?>> askToSave, Func<Task<bool>> saveFileIfRequired)
    {
        bool? answer = await askToSave();
        if (answer is null)
            return false;

        return answer.Value ? await saveFileIfRequired() : true;
    }

    public static void ApplicationExit() => Application.Current.Shutdown();
}
