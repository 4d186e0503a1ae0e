namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A human-readable explanation of tendons that a container could not be applied to the section,
/// in the same terms the container states them — tendons are tendons, not strands.
/// </summary>
public sealed record StrandConfigurationNote(string Label, string Where, string Reason);
