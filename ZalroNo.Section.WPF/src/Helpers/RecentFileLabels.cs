/*
 * Maps each distinct path, compared case-insensitively, to a display label. A file name shared by
 * no other path is shown alone. Same-named files get the fewest trailing parent folders that tell
 * them apart, in parentheses.
 */
using System.IO;

namespace ZalroNo.Section.WPF.Helpers;

public static class RecentFileLabels
{
    public static IReadOnlyDictionary<string, string> Of(IEnumerable<string> paths)
    {
        // Paths differing only in case collapse to the first one seen.
        List<string> unique = [.. paths.Distinct(StringComparer.OrdinalIgnoreCase)];
        Dictionary<string, string> labels = new(StringComparer.OrdinalIgnoreCase);

        foreach (IGrouping<string, string> collision in unique.GroupBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase))
        {
            List<string> files = [.. collision];

            if (files.Count == 1)
            {
                labels[files[0]] = collision.Key ?? files[0];
                continue;
            }

            Dictionary<string, string[]> folders = files.ToDictionary(p => p, FoldersOf, StringComparer.OrdinalIgnoreCase);
            // For C:\a\x\f.txt and C:\b\x\f.txt, depth 1 gives "x" twice, and depth 2 gives "a/x"
            // and "b/x", so the labels are "f.txt (a\x)" and "f.txt (b\x)".
            int depth = DepthThatTellsThemApart([.. folders.Values]);

            foreach (string path in files)
                labels[path] = $"{collision.Key} ({string.Join(Path.DirectorySeparatorChar, folders[path].TakeLast(depth))})";
        }

        return labels;
    }

    private static string[] FoldersOf(string path) =>
        (Path.GetDirectoryName(path) ?? "").Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

    // The nearest context, shown only as deep as it tells two same-named files apart.
    private static int DepthThatTellsThemApart(IReadOnlyList<string[]> folders)
    {
        // The group holds at least two files here, so Max never sees an empty sequence.
        int deepest = folders.Max(f => f.Length);

        for (int depth = 1; depth < deepest; depth++)
            if (folders.Select(f => string.Join('/', f.TakeLast(depth))).Distinct(StringComparer.OrdinalIgnoreCase).Count() == folders.Count)
                return depth;

        // When no shorter depth separates them, the full folder list is shown.
        return deepest;
    }
}
