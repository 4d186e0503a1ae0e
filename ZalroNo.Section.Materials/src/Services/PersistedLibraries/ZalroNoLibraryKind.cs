namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The ZalroNo library kinds the product reads and writes.
/// </summary>
public enum ZalroNoLibraryKind
{
    /// <summary>
    /// Zero is also an unset field's default, so unset reads as StrandPatterns.
    /// </summary>
    StrandPatterns = 0,
}
