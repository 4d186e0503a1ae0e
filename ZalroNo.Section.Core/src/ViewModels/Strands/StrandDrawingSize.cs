using System.Collections.Immutable;
using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A strand size that an unlabelled circle in a drawing can be read as —
/// one the size catalog offers.
/// </summary>
public sealed record StrandDrawingSize(double Diameter_mm, string Label)
{
    /// <summary>
    /// The size for a diameter, or the nearest catalog size when none lies
    /// within 0.05 mm of it.
    /// </summary>
    public static StrandDrawingSize Of(double diameter_mm) =>
        All.FirstOrDefault(s => Math.Abs(s.Diameter_mm - diameter_mm) < StrandSizeCatalog.EquallyNear_mm)
        ?? All.MinBy(s => Math.Abs(s.Diameter_mm - diameter_mm))!;

    /// <summary>The catalog's sizes, in order.</summary>
    public static ImmutableArray<StrandDrawingSize> All { get; } =
        [.. StrandSizeCatalog.Strands.Select(s => new StrandDrawingSize(s.Diameter_mm, StrandConfigurationCopy.SizeOption(s.Diameter_mm)))];
}
