using ZalroNo.Section.Cad;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// What a drawing read as, for the diagnostics popup: the layers nothing was read from, and what
/// was passed over. A null list means that heading has nothing to report.
/// </summary>
public sealed record ImportDiagnostics(string? EmptyLayerList, string? PassedList)
{
    /// <summary>Before any drawing is read.</summary>
    public static ImportDiagnostics Nothing { get; } = new(null, null);

    public static ImportDiagnostics Of(CadDrawing drawing)
    {
        // A layer counts as read from when a region or a placed symbol came from it.
        var readFrom = drawing.Regions.SelectMany(region => region.Layers)
            .Concat(drawing.Symbols.Select(symbol => symbol.Layer))
            .ToHashSet(StringComparer.Ordinal);
        var empty = drawing.Layers.Where(layer => !readFrom.Contains(layer)).ToList();

        var passed = new List<string>();
        if (drawing.EntitiesDrawnDashed > 0)
        {
            passed.Add(SectionImportCopy.EntitiesDrawnDashed(drawing.EntitiesDrawnDashed));
        }

        if (!drawing.BoundariesCutShort.IsDefaultOrEmpty)
        {
            passed.Add(SectionImportCopy.BoundariesCutShort(drawing.BoundariesCutShort.Length));
        }

        return new ImportDiagnostics(
            empty.Count == 0 ? null : string.Join(", ", empty),
            passed.Count == 0 ? null : string.Join(Environment.NewLine, passed));
    }
}
