namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
///     One button in the grade item row, naming the library a revision came from and, where it is
///     for the library the selector has against it, marking it as such.
/// </summary>
/// <param name="LibraryId">Library's identifier, written to the clipboard when this tag is copied.</param>
/// <param name="Label">Button text, which is the library's name.</param>
/// <param name="IsSelected">
///     True where this revision is for the library the selector has against it.
/// </param>
public sealed record GradeSourceTag(string LibraryId, string Label, bool IsSelected);
