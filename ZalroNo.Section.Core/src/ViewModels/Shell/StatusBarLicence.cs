namespace ZalroNo.Section.Core.ViewModels.Shell;

/// <summary>
/// The right-hand half of the status bar's first segment: the words it shows and the key of the
/// brush they are drawn with.
/// </summary>
public sealed record StatusBarLicence(string Text, string BrushKey);
