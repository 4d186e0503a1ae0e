namespace ZalroNo.Persistence;

/// <summary>
/// Service for serializing and deserializing project files.
/// </summary>
public interface IProjectFileService<TProject> where TProject : class
{
    /// <summary>
    /// The file extension for this project type (e.g., ".acproj").
    /// </summary>
    string FileExtension { get; }

    /// <summary>
    /// The file dialog filter string (e.g., "AutoCAD Project|*.acproj").
    /// </summary>
    string FileFilter { get; }

    /// <summary>
    /// Saves a project to a file.
    /// </summary>
    /// <param name="projectFile">The project to save</param>
    /// <param name="filePath">The target file path</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task SaveAsync(TProject projectFile, string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads a project from a file.
    /// </summary>
    /// <param name="filePath">The path to the project file</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The loaded project</returns>
    /// <exception cref="ProjectFileException">Thrown if the file cannot be loaded or is invalid</exception>
    Task<TProject> LoadAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates whether a file can be loaded without actually loading it.
    /// </summary>
    Task<ProjectFileValidation> ValidateAsync(string filePath, CancellationToken cancellationToken = default);
}
