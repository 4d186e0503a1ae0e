using System.IO;
using ZalroNo.Section.Core.PrecastElement;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The project loaded when the window first appears.</summary>
public abstract record PrecastWindowOpening
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so these two cases are the
    /// whole set.
    /// </summary>
    private PrecastWindowOpening()
    {
    }

    /// <summary>Starts empty when requested or when an example is unavailable.</summary>
    public static PrecastWindowOpening First(
        string examplePath,
        bool starterLeft)
    {
        // A set starter flag wins, and the example file is not read.
        if (starterLeft)
        {
            return new NewProject();
        }

        try
        {
            var read = PrecastProjectFile.Read(File.ReadAllText(examplePath), null);
            return read switch
            {
                PrecastProjectRead.Opened opened
                    => new Example(opened.Project, examplePath),
                PrecastProjectRead.Refused => new NewProject(),
            };
        }
        catch (
            Exception exception
        ) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only read and access failures fall back to an empty project; any other exception
            // reaches the caller.
            return new NewProject();
        }
    }

    /// <summary>Starts with an empty project.</summary>
    public sealed record NewProject : PrecastWindowOpening;

    /// <summary>Starts with a project opened from a file.</summary>
    /// <param name="Project">Edited project.</param>
    /// <param name="Path">Source project file.</param>
    public sealed record Example(
        PrecastProject Project,
        string Path) : PrecastWindowOpening;
}
