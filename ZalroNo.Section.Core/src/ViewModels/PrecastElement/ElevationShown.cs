namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>How the viewer shows a member's elevation: whether the cells colour as utilisation.</summary>
public sealed record ElevationShown(bool Utilisation);
