using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

// FileName is the bare file name the section was read from.

/// <summary>A file the library export read: the section traced from it and
/// the bare name of the file.</summary>
public sealed record ImportedSection(
    TracedSection Section,
    string FileName);
