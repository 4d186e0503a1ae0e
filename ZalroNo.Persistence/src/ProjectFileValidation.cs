namespace ZalroNo.Persistence;

/// <summary>
/// Result of validating a project file without loading it.
/// </summary>
public record ProjectFileValidation(
    bool IsValid,
    int FileVersion,
    int TargetVersion,
    string? ErrorMessage);
