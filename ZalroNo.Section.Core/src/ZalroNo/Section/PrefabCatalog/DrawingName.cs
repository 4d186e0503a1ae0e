namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// A Melnolin A1 drawing's file name: the sheet number (EN 1168:2025 §2.1), an underscore and the
/// nominal size.
///
/// <para><c>A.5.11.1_HD150</c> is sheet <c>A.5.11.1</c>, which is the <i>number under
/// EN 1168:2025 3.40 and 3.54</i>; Melnolin prints the same number as <c>A.5.11:1</c>, the older
/// convention, on the drawing itself.</para>
/// </summary>
internal static class DrawingName
{
    internal static string SheetNumber(string drawing) => drawing[..Separator(drawing)];

    internal static string Size(string drawing) => drawing[(Separator(drawing) + 1)..];

    private static int Separator(string drawing)
    {
        ArgumentNullException.ThrowIfNull(drawing);
        // The name is split at the first underscore: "A.5.11.1_HD150" gives sheet "A.5.11.1" and
        // size "HD150". Any later underscore stays in the size.
        int separator = drawing.IndexOf('_', StringComparison.Ordinal);
        // This rejects a missing underscore (-1) and an empty sheet number (0). A trailing
        // underscore still passes, with an empty size.
        if (separator <= 0)
        {
            throw new ArgumentException($"'{drawing}' is not a drawing name: a sheet number, an underscore and a size.", nameof(drawing));
        }

        return separator;
    }
}
