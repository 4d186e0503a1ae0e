namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>The main window's title: the project's file name, or "Untitled" before the first save, marked with
/// "*" while it holds unsaved edits.</summary>
public static class ProjectLifecycleCopy
{
    public static string WindowTitle(string? filePath, bool unsaved)
    {
        var name = string.IsNullOrEmpty(filePath) ? "Untitled" : System.IO.Path.GetFileNameWithoutExtension(filePath);
        return (unsaved ? name + " *" : name) + " - ZalroNo Section";
    }
}
