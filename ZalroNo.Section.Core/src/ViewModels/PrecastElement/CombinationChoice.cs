/*
 * A record holding only a name, which it also exposes unchanged as its accessible name.
 */
namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed record class CombinationChoice(string Name)
{
    public string AccessibleName => Name;
}
