
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// <see cref="LoadFamily"/>'s identity: whether the family chip is on.
/// </summary>
public sealed record LoadFamilyOption(LoadFamily Family, bool IsSelected)
    : IChoiceOption
{
    /// <summary><see cref="LoadFamily.Label"/>, via the seam every choice row shows.</summary>
    public string Label => this.Family.Label;
}

/// <summary>
/// A <see cref="LoadCategoryChoice"/>'s identity: whether the subcategory chip is
/// on.
/// </summary>
public sealed record LoadSubcategoryOption(LoadCategoryChoice Choice, bool IsSelected)
    : IChoiceOption
{
    /// <summary>
    /// <see cref="LoadCategoryChoice.SubLabel"/> — deliberately not
    /// <see cref="LoadCategoryChoice.Label"/>, which repeats the family symbol.
    /// </summary>
    public string Label => this.Choice.SubLabel;
}
