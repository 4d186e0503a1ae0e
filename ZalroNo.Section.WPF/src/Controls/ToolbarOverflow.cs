namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A toolbar group, its priority for staying on the toolbar and the width its full layout needs.
/// </summary>
public readonly record struct ToolbarGroupWidth(string Name, int Priority, double Width);

/// <summary>
/// The adaptive toolbar's overflow rule, kept free of WPF so the rule is verifiable without a UI.
/// </summary>
public static class ToolbarOverflow
{
    /// <summary>
    /// The names of the groups that overflow, in their original order. When all groups fit together (the
    /// callback asked with <c>false</c>), none overflow. Otherwise groups are admitted one at a time by
    /// descending priority, ties in their original order (the callback asked with <c>true</c>); the first group
    /// that doesn't fit and every group after it overflow.
    /// </summary>
    public static IReadOnlyList<string> Overflowed(
        IReadOnlyList<ToolbarGroupWidth> groups,
        Func<IReadOnlySet<string>, bool, bool> fits)
    {
        // An empty list returns at once, without calling fits.
        if (groups.Count == 0)
            return [];
        HashSet<string> commands = [.. groups.Select(group => group.Name)];
        if (fits(commands, false))
            return [];
        HashSet<string> documents = new(StringComparer.Ordinal);
        bool reached = false;
        List<string> overflowed = [];
        // Example: priorities A 3, B 1, C 2 are tried as A, C, B. If C does not fit, C and B
        // overflow and come back as [B, C].
        foreach (ToolbarGroupWidth group in groups
                     .Select((group, index) => (group, index))
                     .OrderByDescending(entry => entry.group.Priority)
                     .ThenBy(entry => entry.index)
                     .Select(entry => entry.group))
        {
            // Once one group fails, later groups are not tried, even narrower ones.
            if (reached)
                overflowed.Add(group.Name);
            else
            {
                documents.Add(group.Name);
                // The same set instance is passed on every call and changed afterwards, so a
                // callback that keeps it must copy it.
                if (!fits(documents, true))
                {
                    documents.Remove(group.Name);
                    reached = true;
                    overflowed.Add(group.Name);
                }
            }
        }
        return [.. groups.Select(group => group.Name).Where(overflowed.Contains)];
    }
}
