/*
 * Builds the Remove caption; a count of one or less shows no number.
 */
namespace ZalroNo.Section.Core.Projections;

public static class SelectionToolbarCopy
{
    public static string Remove(int selectedCount)
    {
        return selectedCount <= 1 ? "Remove" : $"Remove ({selectedCount})";
    }
}
