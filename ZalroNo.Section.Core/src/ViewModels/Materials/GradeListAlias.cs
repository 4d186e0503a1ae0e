using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
///     Grade list entry carrying the alias the selected grade was previously identified by.
/// </summary>
/// <param name="Alias">Earlier designation of the selected grade.</param>
public sealed record GradeListAlias(GradeAlias Alias) : GradeListItem
{
    /// <summary>
    ///     Section label displayed in the dropdown view.
    /// </summary>
    public string Heading => "Earlier designation";
}
