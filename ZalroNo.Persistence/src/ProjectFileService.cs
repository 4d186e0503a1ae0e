/*
 * Saves and loads one project type as JSON files, passing text conversion and version upgrades to
 * JsonMigrator and disk access to File. Both constructors store the extension, the filter and the
 * serializer options, and those options are used on every save and load. SaveAsync and LoadAsync
 * report I/O, access and JSON failures as ProjectFileException, keeping the original exception as
 * the inner one. ValidateAsync returns read and content failures in a ProjectFileValidation
 * result.
 */
using System.IO;
using System.Text.Json;

namespace ZalroNo.Persistence;

/// <summary>
/// Implementation of project file serialization with migration support.
/// </summary>
public sealed class ProjectFileService<TProject> : IProjectFileService<TProject> where TProject : class
{
    /// <summary>
    /// These options go to both Serialize and Deserialize, so the property names written are the
    /// names read back. A null value here makes JsonMigrator fall back to DefaultOptions.
    /// </summary>
    private readonly JsonSerializerOptions _options;

    /// <summary>
    /// Creates a new project file service.
    /// </summary>
    /// <param name="fileExtension">File extension including dot (e.g., ".acproj")</param>
    /// <param name="fileFilter">File dialog filter (e.g., "AutoCAD Project|*.acproj")</param>
    public ProjectFileService(string fileExtension, string fileFilter)
        : this(fileExtension, fileFilter, JsonMigrator.DefaultOptions)
    {
    }

    /// <summary>
    /// Creates a new project file service with custom JSON options.
    /// </summary>
    public ProjectFileService(string fileExtension, string fileFilter, JsonSerializerOptions options)
    {
        // The extension and filter are only stored and exposed. This class never uses them to pick
        // or check file paths.
        ArgumentException.ThrowIfNullOrWhiteSpace(fileExtension);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileFilter);

        FileExtension = fileExtension;
        FileFilter = fileFilter;
        _options = options;
    }

    public string FileExtension { get; }
    public string FileFilter { get; }

    public async Task SaveAsync(TProject projectFile, string filePath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(projectFile);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // Only I/O, access and JSON errors are wrapped. Others, such as the missing-attribute
        // InvalidOperationException or cancellation, pass out unchanged.
        try
        {
            var json = JsonMigrator.Serialize(projectFile, _options);
            // Overwrites any existing file at the path. The token only affects the write, because
            // serialization has already finished.
            await File.WriteAllTextAsync(filePath, json, cancellationToken);
        }
        catch (IOException ex)
        {
            throw new ProjectFileException($"Failed to save project file: {ex.Message}", ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ProjectFileException($"Access denied when saving project file: {ex.Message}", ex);
        }
        catch (JsonException ex)
        {
            throw new ProjectFileException($"Failed to serialize project file: {ex.Message}", ex);
        }
    }

    public async Task<TProject> LoadAsync(string filePath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // A missing file is reported as a ProjectFileException with no inner exception, before any
        // read is attempted.
        if (!File.Exists(filePath))
        {
            throw new ProjectFileException($"Project file not found: {filePath}");
        }

        try
        {
            var json = await File.ReadAllTextAsync(filePath, cancellationToken);
            if (string.IsNullOrWhiteSpace(json))
            {
                // This ProjectFileException is not one of the types caught below, so it leaves the
                // method unchanged.
                throw new ProjectFileException("Project file is empty");
            }

            return JsonMigrator.Deserialize<TProject>(json, _options);
        }
        catch (IOException ex)
        {
            throw new ProjectFileException($"Failed to read project file: {ex.Message}", ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ProjectFileException($"Access denied when reading project file: {ex.Message}", ex);
        }
        catch (JsonException ex)
        {
            // This also catches the newer-file-version error from JsonMigrator, so that case
            // surfaces with the invalid-format prefix.
            throw new ProjectFileException($"Invalid project file format: {ex.Message}", ex);
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("Migratable"))
        {
            // The filter only takes messages containing "Migratable", such as the
            // missing-attribute error. Other InvalidOperationExceptions propagate unwrapped.
            throw new ProjectFileException($"Project file migration failed: {ex.Message}", ex);
        }
    }

    public async Task<ProjectFileValidation> ValidateAsync(string filePath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        if (!File.Exists(filePath))
        {
            // Failures detected in this method report file version 0 and target version 1, not the
            // type's real current version.
            return new ProjectFileValidation(false, 0, 1, $"File not found: {filePath}");
        }

        try
        {
            var json = await File.ReadAllTextAsync(filePath, cancellationToken);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new ProjectFileValidation(false, 0, 1, "File is empty");
            }

            // The versions and message come from JsonMigrator, whose own failures report 0 for
            // both versions.
            var compatibility = JsonMigrator.CheckCompatibility<TProject>(json);
            return new ProjectFileValidation(
                compatibility.IsCompatible,
                compatibility.FileVersion,
                compatibility.TargetVersion,
                compatibility.ErrorMessage);
        }
        catch (IOException ex)
        {
            return new ProjectFileValidation(false, 0, 1, $"Failed to read file: {ex.Message}");
        }
        catch (Exception ex)
        {
            // This catches everything else, cancellation included, so only the argument check
            // makes this method throw.
            return new ProjectFileValidation(false, 0, 1, $"Validation failed: {ex.Message}");
        }
    }
}
